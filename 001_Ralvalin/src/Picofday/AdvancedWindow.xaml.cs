/*
 * Advanced options of the Picofday window: the picture folder, running daily and setting the
 * desktop background. OK only hides the window, so MainWindow can show it again and closes it
 * itself. MainWindow attaches its own handler to the Browse button.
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
    }
}
