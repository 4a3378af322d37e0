/*
 * Advanced options dialog whose properties read and write its controls directly, so a caller sets
 * them before showing the window and reads them back after it closes. The save-pictures checkbox
 * decides whether the folder box and its two buttons are enabled. The constructor copies the
 * checkbox's starting state onto them and then hooks Checked and Unchecked to keep them in step.
 * Browse fills the folder box from a folder picker, View Folder opens the folder in the shell, and
 * the about button opens the about dialog modally.
 */
namespace Velvibex.Picturethrill
{
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for AdvancedWindow.xaml
	/// </summary>
	public partial class AdvancedWindow : Window
	{
		public AdvancedWindow ()
		{
			this.InitializeComponent ();

			// This first sync runs before the handlers are attached. A later set through
			// SaveNewPictures raises Checked or Unchecked and updates the controls that way, but
			// the starting state would otherwise never be applied.
			this.imageDirectoryTextBox.IsEnabled = this.saveNewPicturesCheckBox.IsChecked.Value;
			this.browseButton.IsEnabled = this.saveNewPicturesCheckBox.IsChecked.Value;
			this.viewFolderButton.IsEnabled = this.saveNewPicturesCheckBox.IsChecked.Value;
			this.saveNewPicturesCheckBox.Checked += this.OnSaveNewPicturesCheckBox_Checked;
			this.saveNewPicturesCheckBox.Unchecked += this.OnSaveNewPicturesCheckBox_Unchecked;
		}

		private void OnSaveNewPicturesCheckBox_Checked (object sender, RoutedEventArgs e)
		{
			this.imageDirectoryTextBox.IsEnabled = true;
			this.browseButton.IsEnabled = true;
			this.viewFolderButton.IsEnabled = true;
		}

		private void OnSaveNewPicturesCheckBox_Unchecked (object sender, RoutedEventArgs e)
		{
			this.imageDirectoryTextBox.IsEnabled = false;
			this.browseButton.IsEnabled = false;
			this.viewFolderButton.IsEnabled = false;
		}


		/// <summary>
		/// Each getter reads IsChecked.Value, which relies on these checkboxes being two-state so
		/// that the nullable holds a value.
		/// </summary>
		public bool UpdateDesktopBackground
		{
			get
			{
				return this.setBackgroundCheckBox.IsChecked.Value;
			}

			set
			{
				this.setBackgroundCheckBox.IsChecked = value;
			}
		}

		public bool SaveNewPictures
		{
			get
			{
				return this.saveNewPicturesCheckBox.IsChecked.Value;
			}

			set
			{
				this.saveNewPicturesCheckBox.IsChecked = value;
			}
		}


		public string ImageDirectory
		{
			get
			{
				return this.imageDirectoryTextBox.Text;
			}

			set
			{
				// Null and empty are both stored as an empty string, so the text box never
				// receives null.
				if (string.IsNullOrEmpty(value))
				{
					this.imageDirectoryTextBox.Text = string.Empty;
				}
				else
				{
					this.imageDirectoryTextBox.Text = value;
				}
			}
		}

		public bool AutomaticUpdate
		{
			get
			{
				return this.automaticUpdateCheckBox.IsChecked.Value;
			}

			set
			{
				this.automaticUpdateCheckBox.IsChecked = value;
			}
		}

		private void OnBrowseButton_Click (object sender, RoutedEventArgs eventArgs)
		{
			using (Log.Group ())
			{
				System.Windows.Forms.FolderBrowserDialog folderBrowseDialog = new System.Windows.Forms.FolderBrowserDialog ();

				// Seeding SelectedPath with the current text opens the picker at the folder
				// already chosen. Cancelling leaves the text unchanged.
				folderBrowseDialog.SelectedPath = this.imageDirectoryTextBox.Text;

				if (folderBrowseDialog.ShowDialog () == System.Windows.Forms.DialogResult.OK)
				{
					this.imageDirectoryTextBox.Text = folderBrowseDialog.SelectedPath;
				}
			}
		}

		private void OnOkButton_Click (object sender, RoutedEventArgs eventArgs)
		{
			using (Log.Group ())
			{
				this.Close ();
			}
		}

		private void OnViewFolderButton_Click (object sender, RoutedEventArgs eventArgs)
		{
			using (Log.Group ())
			{
				// The folder is created first so the shell has a directory to open even when
				// nothing has been saved there yet. An empty or invalid path is logged.
				try
				{
					if (!System.IO.Directory.Exists(this.imageDirectoryTextBox.Text))
					{
						System.IO.Directory.CreateDirectory(this.imageDirectoryTextBox.Text);
					}

					Process.Start(this.imageDirectoryTextBox.Text);
				}
				catch (System.Exception ex)
				{
					Log.Error(ex);
				}
			}
		}

		private void OnAboutPicturethrillButton_Click (object sender, RoutedEventArgs e)
		{
			using (Log.Group())
			{
				AboutPicturethrillWindow aboutPicturethrillWindow = new AboutPicturethrillWindow ();
				aboutPicturethrillWindow.ShowDialog ();
			}
		}
	}
}
