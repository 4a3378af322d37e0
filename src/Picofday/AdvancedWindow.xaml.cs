/*
 * Advanced options of the Picofday window: the picture folder, running daily and setting the
 * desktop background. OK and the title bar's close only hide the window, so MainWindow can show
 * it again; MainWindow's own Close, made while the window is hidden, closes it. MainWindow
 * attaches its own handler to the Browse button.
 */
using System.Windows;

namespace Ralvalin.Picofday
{
    public partial class AdvancedWindow : Window
    {
        public AdvancedWindow()
        {
            this.InitializeComponent();
        }

        public bool RunDaily
        {
            get { return this.runDailyCheckBox.IsChecked.Value; }
            set { this.runDailyCheckBox.IsChecked = value; }
        }

        public bool UpdateDesktopBackground
        {
            get { return this.setBackgroundCheckBox.IsChecked.Value; }
            set { this.setBackgroundCheckBox.IsChecked = value; }
        }

        private void OnOkButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            this.Hide();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs eventArgs)
        {
            if (this.IsVisible)
            {
                eventArgs.Cancel = true;
                this.Hide();
            }
            base.OnClosing(eventArgs);
        }
    }
}
