/*
 * Builds a window that lists a fixed set of image providers, one row per provider holding a check
 * box and its SiteName, and restores the last folder and the checked rows from settings. Download
 * starts a background thread that reads the checked rows back through the dispatcher, finds each
 * provider by SiteName, and saves every non-empty image URL as a file named from the provider's
 * Name and the URL's file name, skipping files that already exist. Command-line options stored by
 * App are applied after the window loads. Closing writes the folder and the checked rows back to
 * settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Net.Mail;
using Ralvalin.PicOfDay.Properties;

namespace Ralvalin.PicOfDay
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This is a separate instance rather than Settings.Default, and its Load and Save are
        /// called in the constructor and in OnClosing.
        /// </summary>
        private Settings settings = new Settings();
        private bool quiet;
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The order of this list sets both the order of rows in the list box and the order in
        /// which downloads run.
        /// </summary>
        private List<IImageProvider> imageProviders = new List<IImageProvider>();
        /// <summary>
        /// Keyed by SiteName, which is the text each row shows, so SavePictures can map a checked
        /// row back to its provider; two providers with the same SiteName would make Add throw in
        /// the constructor.
        /// </summary>
        private Dictionary<string, IImageProvider> imageProvidersHash = new Dictionary<string, IImageProvider>();
        private string PicOfDay = "PicOfDay";
        public MainWindow()
        {
            InitializeComponent();

            //supported images websites
            imageProviders.Add(new BingImageProvider());
            imageProviders.Add(new NasaImageProvider());
            imageProviders.Add(new EarthScienceImageProvider());
            imageProviders.Add(new NationalGeographicImageProvider());
            imageProviders.Add(new NatureImageProvider());

            foreach (var imageProvider in imageProviders)
            {
                // Every row keeps a fixed layout: Children[0] is the check box and Children[1] is
                // the text block. The restore loop, SavePictures, OnClosing,
                // OnViewSiteButton_Click and the select-all handlers all cast by these indexes.
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                CheckBox cb = new CheckBox();
                imageProvidersHash.Add(imageProvider.SiteName, imageProvider);
                TextBlock tb = new TextBlock();
                tb.Text = imageProvider.SiteName;
                tb.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                sp.Children.Add(cb);
                sp.Children.Add(tb);

                supportedWebsitesListBox.Items.Add(sp);
            }

            // The default folder is a PicOfDay subfolder of My Pictures; a non-empty saved
            // directory replaces it below.
            directoryTextbox.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), PicOfDay);

            // Fills the hidden text box with one SiteName per line.
            StringBuilder sb = new StringBuilder();
            foreach (var imageProvider in imageProviders)
            {
                sb.AppendLine(imageProvider.SiteName);
            }

            supportedWebsitesTextBox.Text = sb.ToString();

            settings.Load();

            if (!string.IsNullOrEmpty(settings.LastDirectory))
            {
                directoryTextbox.Text = settings.LastDirectory;
            }

            // Saved names are matched against row text with an exact, case-sensitive comparison,
            // and names with no matching row are ignored. If settings report nothing was loaded,
            // the header check box is checked instead, and its Checked handler then checks every
            // row.
            if (settings.Loaded)
            {
                foreach (var url in settings.SelectedUrls)
                {
                    foreach (StackPanel sp in supportedWebsitesListBox.Items)
                    {
                        if (String.Equals(url, ((TextBlock)sp.Children[1]).Text))
                        {
                            ((CheckBox)sp.Children[0]).IsChecked = true;
                        }
                    }
                }
            }
            else
            {
                supportedWebsitesCheckBox.IsChecked = true;
            }

            // Command-line handling runs once the window has loaded, so the options can override
            // the folder already restored from settings.
            this.Loaded += new RoutedEventHandler(MainContainer_Loaded);
        }

        void MainContainer_Loaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current.Properties["Args"] != null)
            {
                String[] args = (String[])(Application.Current.Properties["Args"]);
                String directoryName = string.Empty;
                bool help = false;

                // Example: the arguments "-d", "C:\Pics", "-q" set directoryName and then quiet. A
                // trailing "-d" with no value leaves directoryName empty. Unknown arguments are
                // skipped, and both the dash and the slash forms are matched case-sensitively.
                for (int i = 0; i < args.Length; i++)
                {
                    String arg = args[i];
                    if (String.Equals(arg, "-d") || String.Equals(arg, "/d"))
                    {
                        i++;
                        if (i < args.Length)
                        {
                            directoryName = args[i];
                        }
                    }
                    else if (String.Equals(arg, "-q") || String.Equals(arg, "/q"))
                    {
                        quiet = true;
                    }
                    else if (String.Equals(arg, "-?") || String.Equals(arg, "/?"))
                    {
                        help = true;
                    }
                }

                // Help takes priority over the other options, and the window closes without
                // downloading.
                if (help)
                {
                    MessageBox.Show("Usage:\n" + Process.GetCurrentProcess().ProcessName + ".exe [Options]\n\nOptions:\n" +
                        "-?\t\tDisplay this help message\n" +
                        "-d DirectoryName\tSpecify directory where to place downloaded images\n" +
                        "-q\t\tQuiet mode, no UI\n");
                    this.Close();
                    return;
                }

                if (!String.IsNullOrEmpty(directoryName))
                {
                    this.directoryTextbox.Text = directoryName;
                }

                // Quiet mode starts the download, and the worker closes the window once it has
                // read the rows and saved the pictures. Closing also runs OnClosing, which saves
                // settings.
                if (quiet)
                {
                    DownloadImages();
                }

                this.ShowActivated = true;
                this.ShowInTaskbar = true;
            }
        }

        private void OnBrowseButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            // A Windows Forms dialog that opens at the current text box path and changes it only
            // when the user confirms with OK.
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = directoryTextbox.Text;

            // Show folder dialog
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();

            // Process folder dialog results
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                directoryTextbox.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Download is disabled while the worker runs so the button cannot start a second thread.
        /// The path is read here on the UI thread because the worker does not touch the text box.
        /// </summary>
        private void DownloadImages()
        {
            statusLabel.Content = "Downloading...";
            downloadButton.IsEnabled = false;

            String directoryPath = directoryTextbox.Text;
            Thread thread = new Thread(() =>
                {
                    try
                    {
                        if (!Directory.Exists(directoryPath))
                        {
                            Directory.CreateDirectory(directoryPath);
                        }

                        SavePictures(directoryPath);
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.ToString());
                    }

                    // Back on the UI thread, this clears the status and re-enables Download
                    // whether saving succeeded or threw, because the catch above does not rethrow.
                    // In quiet mode it then closes the window.
                    this.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        statusLabel.Content = string.Empty;
                        downloadButton.IsEnabled = true;
                        if (quiet)
                        {
                            this.Close();
                        }
                    }), null);
                });
            thread.Start();
        }

        /// <summary>
        /// Runs on the worker thread, so every read of a list box control goes through that
        /// control's Dispatcher.Invoke. The call blocks until the UI thread has run the delegate
        /// and set the captured local.
        /// </summary>
        private void SavePictures(string directoryPath)
        {
            List<IImageProvider> images = new List<IImageProvider>();
            
            foreach (StackPanel item in supportedWebsitesListBox.Items)
            {
                CheckBox checkBox = null;
                item.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        checkBox = (CheckBox)item.Children[0];
                    }), null);

                bool isChecked = false;
                checkBox.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        isChecked = checkBox.IsChecked.Value;
                    }), null);

                if (isChecked)
                {
                    string content = string.Empty;

                    item.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        content = ((TextBlock)item.Children[1]).Text;
                    }), null);

                    // Row text is the SiteName, so this lookup returns the provider the row was
                    // created for.
                    images.Add(imageProvidersHash[content]);
                }
            }

            foreach (var provider in images)
            {
                foreach (var imageUrl in provider.ImageUrls)
                {
                    if (!string.IsNullOrEmpty(imageUrl))
                    {
                        // Path where to save picture
                        if (!Directory.Exists(directoryPath))
                        {
                            Directory.CreateDirectory(directoryPath);
                        }

                        string path = string.Empty;
                        string ext = Path.GetExtension(imageUrl.Split('?')[0]);
                        if (string.IsNullOrEmpty(ext))
                        {
                            ext = ".jpg";
                        }

                        var pictureNameInUrl = Path.GetFileNameWithoutExtension(imageUrl);

                        // Characters not allowed in file names are removed from the name part
                        // before it is combined into the path.
                        var invalid = new string(Path.GetInvalidFileNameChars());
                        foreach (char c in invalid)
                        {
                            pictureNameInUrl = pictureNameInUrl.Replace(c.ToString(), ""); // remove invalid characters for path
                        }

                        path = Path.Combine(directoryPath, provider.Name + "_" + pictureNameInUrl + ext);

                        // Check if file already exists. If yes, don't save
                        if (!File.Exists(path))
                        {
                            // A new WebClient is used for each image. DownloadFile blocks the
                            // worker until the file is written, and any error ends the remaining
                            // loop in the catch of DownloadImages.
                            using (var client = new WebClient())
                            {
                                client.DownloadFile(imageUrl, path);
                            }
                        }
                    }
                }
            }
        }

        private void OnDownloadButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            DownloadImages();
        }

        private void OnViewButton_Click(object sender, RoutedEventArgs e)
        {
            // The folder is created first so Process.Start can open it in the shell even before
            // anything has been downloaded. An empty or invalid path is reported, not thrown.
            try
            {
                if (!Directory.Exists(directoryTextbox.Text))
                {
                    Directory.CreateDirectory(directoryTextbox.Text);
                }

                Process.Start(directoryTextbox.Text);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            settings.LastDirectory = directoryTextbox.Text;

            // The list is cleared before re-adding so that sites now unchecked are not saved.
            settings.SelectedUrls.Clear();

            foreach (StackPanel item in supportedWebsitesListBox.Items)
            {
                if (((CheckBox)item.Children[0]).IsChecked.Value)
                {
                    settings.SelectedUrls.Add(((TextBlock)item.Children[1]).Text);
                }
            }
                
            settings.Save();

            base.OnClosing(e);
            
        }

        private void OnViewSiteButton_Click(object sender, RoutedEventArgs e)
        {
            // Each checked row's text is passed to the shell, with a single two-second pause after
            // the first one only.
            bool firstTime = true;
            foreach (StackPanel item in supportedWebsitesListBox.Items)
            {
                if (((CheckBox)item.Children[0]).IsChecked.Value)
                {
                    Process.Start(((TextBlock)item.Children[1]).Text);
                    if (firstTime)
                    {
                        Thread.Sleep(2000);
                        firstTime = false;
                    }
                }
            }
        }

        /// <summary>
        /// The header check box sets every row at once. Rows can still be changed one by one
        /// afterwards, and the header does not follow them.
        /// </summary>
        private void supportedWebsites_Checked(object sender, RoutedEventArgs e)
        {
            foreach (StackPanel item in supportedWebsitesListBox.Items)
            {
                ((CheckBox)item.Children[0]).IsChecked = true;
            }
        }

        private void supportedWebsites_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (StackPanel item in supportedWebsitesListBox.Items)
            {
                ((CheckBox)item.Children[0]).IsChecked = false;
            }
        }
    }
}
