/*
 * Shows the about dialog. The constructor fills the read-only credits box with fixed text and
 * labels the window with the product version read from the running assembly's file version info.
 * OK closes the window.
 */
namespace Velvibex.Picturethrill
{
	using System;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for AboutPicturethrillWindow.xaml
	/// </summary>
	public partial class AboutPicturethrillWindow : Window
	{
		public AboutPicturethrillWindow ()
		{
			this.InitializeComponent ();
			this.creditsTextBox.Text = 
							 "Developers:" + Environment.NewLine + 
							 "Alex Example" + Environment.NewLine +
							 Environment.NewLine +
							 "Editors:" + Environment.NewLine +
							 "Chris Example";

			System.Diagnostics.FileVersionInfo fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
			// Version parses a dotted string such as 1.2.3.4. A product version in any other form
			// throws here, while the window is being constructed.
			Version version = new Version(fv.ProductVersion);
			this.versionLabel.Content = "Version " + version.ToString();
		}

		private void okButton_Click (object sender, RoutedEventArgs e)
		{
			this.Close ();
		}
	}
}
