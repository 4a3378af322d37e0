/*
 * Dialog holding the options that MainWindow reads and writes: set background, save new pictures
 * and their folder, and automatic update. The folder box and its Browse and View buttons follow
 * the save checkbox, first from its starting state in the constructor and then through the Checked
 * and Unchecked handlers. OK only hides the window, so one instance keeps its values across
 * repeated ShowDialog calls.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Ralvalin.Picturethrill
{
  public partial class AdvancedWindow : Window
  {
    public AdvancedWindow()
    {
      this.InitializeComponent();

      // Syncs the controls with the checkbox's starting state before the handlers are attached,
      // since the handlers fire only on later changes.
      this.imageDirectoryTextBox.IsEnabled = this.saveNewPicturesCheckBox.IsChecked.Value;
      this.browseButton.IsEnabled = this.saveNewPicturesCheckBox.IsChecked.Value;
      this.viewFolderButton.IsEnabled = this.saveNewPicturesCheckBox.IsChecked.Value;

      this.saveNewPicturesCheckBox.Checked += OnSaveNewPicturesCheckBox_Checked;
      this.saveNewPicturesCheckBox.Unchecked += OnSaveNewPicturesCheckBox_Unchecked;
    }

    private void OnSaveNewPicturesCheckBox_Checked(object sender, RoutedEventArgs e)
    {
      this.imageDirectoryTextBox.IsEnabled = true;
      this.browseButton.IsEnabled = true;
      this.viewFolderButton.IsEnabled = true;
    }

    private void OnSaveNewPicturesCheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
      this.imageDirectoryTextBox.IsEnabled = false;
      this.browseButton.IsEnabled = false;
      this.viewFolderButton.IsEnabled = false;
    }

    public bool UpdateDesktopBackground
    {
      // IsChecked.Value throws if a checkbox is ever indeterminate (null), so these properties
      // assume two-state boxes.
      get { return this.setBackgroundCheckBox.IsChecked.Value; }
      set { this.setBackgroundCheckBox.IsChecked = value; }
    }

    public bool SaveNewPictures
    {
      get { return this.saveNewPicturesCheckBox.IsChecked.Value; }
      set { this.saveNewPicturesCheckBox.IsChecked = value; }
    }

    public string ImageDirectory
    {
      get { return this.imageDirectoryTextBox.Text; }
      set
      {
        // A null value is stored as an empty string, so the text box never holds null.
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
      get { return this.automaticUpdateCheckBox.IsChecked.Value; }
      set { this.automaticUpdateCheckBox.IsChecked = value; }
    }

    private void OnBrowseButton_Click(object sender, RoutedEventArgs eventArgs)
    {
      System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
      // The dialog opens at the current folder, and the text changes only when the user confirms
      // with OK.
      folderBrowserDialog.SelectedPath = this.imageDirectoryTextBox.Text;
      if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        this.imageDirectoryTextBox.Text = folderBrowserDialog.SelectedPath;
      }
    }

    private void OnOkButton_Click(object sender, RoutedEventArgs eventArgs)
    {
      this.Hide();
    }

    private void OnViewFolderButton_Click(object sender, RoutedEventArgs eventArgs)
    {
      try
      {
        // The folder is created first so that opening it in the shell does not fail on a fresh
        // setup. Any error, such as an invalid path, is logged rather than shown.
        if (!Directory.Exists(imageDirectoryTextBox.Text))
        {
          Directory.CreateDirectory(imageDirectoryTextBox.Text);
        }

        Process.Start(imageDirectoryTextBox.Text);
      }
      catch (System.Exception exception)
      {
        Log.Comment(exception.ToString());
      }
    }
  }
}
