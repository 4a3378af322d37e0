/*
 * Builds the main window's list of image providers with one preview row each, keyed by SiteName,
 * and restores the folder, options and checked rows from settings. A background thread fetches one
 * image per provider into a temp folder for the previews. Download runs a worker that saves every
 * URL of each checked provider to the chosen folder. In quiet mode it can then set the desktop
 * background from the first saved file, and it closes the window. Closing writes settings back and
 * creates or deletes the daily scheduled task.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Net;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.Diagnostics;

namespace Ralvalin.Picofday
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Marked as a background thread below, so it does not keep the process alive after the
        /// window has closed.
        /// </summary>
        Thread backgroundDownloadThread;
        Settings settings = new Settings();
        /// <summary>
        /// A single instance that is hidden, not closed, between uses. Its folder text box and
        /// check boxes hold the options that Download and OnClosing read.
        /// </summary>
        AdvancedWindow advancedWindow;
        List<IImageProvider> imageProviders = new List<IImageProvider>();
        /// <summary>
        /// Keyed by SiteName, which is also each row's Url, so SavePictures can map a checked row
        /// back to its provider. Two providers with the same SiteName would make Add throw in the
        /// constructor.
        /// </summary>
        Dictionary<string, IImageProvider> imageProvidersHash = new Dictionary<string, IImageProvider>();
        string Picofday = "Picofday";
        /// <summary>
        /// Lets DownloadBackground find the row whose preview a downloaded file belongs to.
        /// </summary>
        Dictionary<string, ImagePreviewControl> imagePreviewControlsHash = new Dictionary<string, ImagePreviewControl>();
        /// <summary>
        /// Set from -q in MainContainer_Loaded and read later on the download worker thread.
        /// </summary>
        bool quietMode;

        public MainWindow()
        {
            InitializeComponent();
            
            advancedWindow = new AdvancedWindow();
            advancedWindow.browseButton.Click += OnBrowseButton_Click;

            imageProviders.Add(new BingImageProvider());
            imageProviders.Add(new NasaImageProvider());
            imageProviders.Add(new EarthScienceImageProvider());
            imageProviders.Add(new NationalGeographicImageProvider());
            imageProviders.Add(new NatureImageProvider());

            foreach (var provider in imageProviders)
            {
                imageProvidersHash.Add(provider.SiteName, provider);                
                var imagePreviewControl = new ImagePreviewControl()
                {
                    Name = provider.Name,
                    Url = provider.SiteName,
                    
                };
                supportedWebsitesListBox.Items.Add(imagePreviewControl);
                imagePreviewControlsHash.Add(provider.SiteName, imagePreviewControl);
            }
            
            // The default folder is a Picofday subfolder of My Pictures. A non-empty saved
            // directory replaces it below, and a -d option replaces both once the window has
            // loaded.
            advancedWindow.directoryTextBox.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), Picofday);
            {
                StringBuilder sb = new StringBuilder();
                foreach (var provider in imageProviders)
                {
                    sb.AppendLine(provider.SiteName);
                }
                settings.Load();
                if (!String.IsNullOrEmpty(settings.LastDirectory))
                {
                    advancedWindow.directoryTextBox.Text = settings.LastDirectory;
                }
                advancedWindow.RunDaily = settings.DownloadDaily;
                advancedWindow.UpdateDesktopBackground = settings.UpdateDesktopBackground;
                // Saved names are matched to row Urls ignoring case, and names with no matching
                // row are ignored. If the settings report that nothing was loaded, every row is
                // checked instead.
                if (settings.Loaded)
                {
                    foreach (var url in settings.SelectedUrls)
                    {
                        foreach (ImagePreviewControl control in supportedWebsitesListBox.Items)
                        {
                            if (String.Equals(url, control.Url, StringComparison.OrdinalIgnoreCase))
                            {
                                control.IsChecked = true;
                            }
                        }
                    }
                }
                else
                {
                    foreach (ImagePreviewControl control in supportedWebsitesListBox.Items)
                    {
                        control.IsChecked = true;
                    }
                }

                Loaded += new RoutedEventHandler(MainContainer_Loaded);

                // Starts fetching previews while the window is still being built. Its
                // Dispatcher.Invoke calls wait until the UI thread processes them, which happens
                // once the window's message loop runs.
                backgroundDownloadThread = new Thread(new ThreadStart(DownloadBackground));
                backgroundDownloadThread.IsBackground = true;
                backgroundDownloadThread.Start();

                // View stays disabled until the selected row has a preview file.
                viewButton.IsEnabled = false;

                if (supportedWebsitesListBox.Items.Count > 0)
                {
                    // Selecting the first row raises SelectionChanged, which subscribes to that
                    // row's NotifyUpdated, so its preview arriving later enables View.
                    supportedWebsitesListBox.SelectedItem = supportedWebsitesListBox.Items[0];
                }
            }
        }

        void MainContainer_Loaded(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Application.Current.Properties["Args"] != null)
            {
                var args = (string[])System.Windows.Application.Current.Properties["Args"];
                var outputDirectory = string.Empty;
                var helpRequested = false;
                // Example: the arguments "-d", "C:\Pics", "-q" set outputDirectory and then
                // quietMode. A trailing "-d" with no value leaves the directory empty. Unknown
                // arguments are skipped, and matching is case-sensitive.
                for (int i = 0; i < args.Length; i++)
                {
                    var item = args[i];
                    if (string.Equals(item, "-d") || string.Equals(item, "/d"))
                    {
                        i++;
                        if (i < args.Length)
                        {
                            outputDirectory = args[i];
                        }
                    }
                    else if (string.Equals(item, "-q") || string.Equals(item, "/q"))
                    {
                        quietMode = true;
                    }
                    else if (string.Equals(item, "-?") || string.Equals(item, "/?"))
                    {
                        helpRequested = true;
                    }
                }

                // Help takes priority over the other options and closes the window without
                // downloading.
                if (helpRequested)
                {
                    System.Windows.MessageBox.Show("Usage:\n" + Process.GetCurrentProcess().ProcessName + ".exe [Options]\n\n" +
                        "Options:\n" +
                        "-?\t\tDisplay this help message\n" +
                        "-d DirectoryName\tSpecify directory where to place downloaded images\n" +
                        "-q\t\tQuiet mode, no UI\n"); 
                    Close();
                    return;
                }

                if (!String.IsNullOrEmpty(outputDirectory))
                {
                    advancedWindow.directoryTextBox.Text = outputDirectory;
                }
                // Quiet mode minimizes the window and starts the download. The worker closes the
                // window when it finishes, and that close also saves settings through OnClosing.
                if (quietMode)
                {
                    WindowState = WindowState.Minimized;
                    DownloadImages();
                }

                ShowActivated = true;
                ShowInTaskbar = true;
            }
        }
        private void OnBrowseButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            var folderDialog = new FolderBrowserDialog();
            folderDialog.SelectedPath = advancedWindow.directoryTextBox.Text;
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                advancedWindow.directoryTextBox.Text = folderDialog.SelectedPath;
            }
        }
        /// <summary>
        /// The folder is read here on the UI thread because the worker never touches the text box.
        /// Download stays disabled until the worker re-enables it through the dispatcher, so the
        /// button cannot start a second run while one is going.
        /// </summary>
        void DownloadImages()
        {
            downloadButton.IsEnabled = false;
            string outputFolder = advancedWindow.directoryTextBox.Text;
            var thread = new Thread(new ThreadStart(() =>
            {
                // Stays null if SavePictures throws, which skips the background update in quiet
                // mode.
                IList<string> picturePaths = null;
                try
                {
                    if (!Directory.Exists(outputFolder))
                    {
                        Directory.CreateDirectory(outputFolder);
                    }
                    picturePaths = SavePictures(outputFolder);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.ToString());
                }

                this.Dispatcher.Invoke(new ThreadStart(() =>
                {
                    downloadButton.IsEnabled = true;
                }));

                if (quietMode)
                {
                    bool updateDesktopBackground = false;
                    advancedWindow.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        updateDesktopBackground = advancedWindow.UpdateDesktopBackground;
                    }));
                    // picturePaths[0] is the first non-empty URL of the first checked provider, in
                    // provider list order. If the file already existed, its path is still used.
                    if (updateDesktopBackground && picturePaths != null && picturePaths.Count > 0)
                    {
                        DesktopBackground.Update(picturePaths[0]);
                    }
                    Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        Close();
                    }));
                }
            }));
            thread.Start();
        }
        string SavePicture(string directoryPath, string imageProviderName, string imageUrl)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            string outputFilePath = string.Empty;
            var extension = Path.GetExtension(imageUrl.Split('?')[0]);
            if (string.IsNullOrEmpty(extension))
            {
                extension = ".jpg";
            }

            string fileName = Path.GetFileNameWithoutExtension(imageUrl);
            string invalidFileChars = new string(Path.GetInvalidFileNameChars());
            foreach (var c in invalidFileChars)
            {
                fileName = fileName.Replace(c.ToString(), "");
            }

            outputFilePath = Path.Combine(directoryPath, imageProviderName + "_" + fileName + extension);

            // An existing file is returned without downloading, so callers treat it the same as a
            // fresh download. This also lets DownloadBackground reuse previews cached on an
            // earlier run.
            if (File.Exists(outputFilePath))
            {
                return outputFilePath;
            }
            var webClient = new WebClient();
            webClient.DownloadFile(imageUrl, outputFilePath);
            return outputFilePath;
        }

        /// <summary>
        /// Runs on the worker thread, so each row's IsChecked and Url are read through that row's
        /// dispatcher. Each call blocks until the captured local is set. Any download error stops
        /// the remaining loop and reaches the catch in DownloadImages.
        /// </summary>
        IList<string> SavePictures(string directoryPath)
        {
            var enabledImageProviders = new List<IImageProvider>();
            foreach (ImagePreviewControl imagePreviewControl in supportedWebsitesListBox.Items)
            {
                var isChecked = false;
                imagePreviewControl.Dispatcher.Invoke(new ThreadStart(() =>
                {
                    isChecked = imagePreviewControl.IsChecked;
                }));
                if (isChecked)
                {
                    string url = string.Empty;
                    imagePreviewControl.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        url = imagePreviewControl.Url;
                    }));
                    enabledImageProviders.Add(imageProvidersHash[url]);
                }
            }
            var picturePaths = new List<string>();

            foreach (var imageProvider in enabledImageProviders)
            {
                foreach (var imageUrl in imageProvider.ImageUrls)
                {
                    if (!String.IsNullOrEmpty(imageUrl))
                    {
                        var imageFile = SavePicture(directoryPath, imageProvider.Name, imageUrl);
                        picturePaths.Add(imageFile);
                    }
                }
            }
            return picturePaths;
        }

        private void OnDownloadButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            DownloadImages();
        }
        /// <summary>
        /// Sets the desktop background to the selected row's preview file in the temp folder, not
        /// to a file in the chosen output folder.
        /// </summary>
        private void OnViewButton_Click(object sender, RoutedEventArgs e)
        {        
            if (!string.IsNullOrEmpty(selectedImagePath))
            {
                DesktopBackground.Update(selectedImagePath);
            }
        }

        /// <summary>
        /// Fetches only the first URL of each provider into %TEMP%\Picofday. A failed download is
        /// swallowed and leaves filePath empty, so that row keeps no preview. Invoke is
        /// synchronous, so the lambda reads the current provider and path.
        /// </summary>
        void DownloadBackground()
        {
            foreach (var imageProvider in imageProviders)
            {
                string url = imageProvider.ImageUrls[0];
                string filePath = string.Empty;
                try
                {
                    filePath = SavePicture(Path.Combine(Path.GetTempPath(), "Picofday"), imageProvider.Name, url);
                }
                catch (Exception)
                {
                }

                if (!string.IsNullOrEmpty(filePath))
                {
                    this.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        imagePreviewControlsHash[imageProvider.SiteName].ImagePath = filePath;
                    }));
                }
            }
        }
        /// <summary>
        /// The advanced window is hidden at this point, so its own OnClosing does not cancel and
        /// this call really closes it. Its controls can still be read afterwards.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            advancedWindow.Close();
            settings.LastDirectory = advancedWindow.directoryTextBox.Text;
            settings.DownloadDaily = advancedWindow.RunDaily;
            settings.UpdateDesktopBackground = advancedWindow.UpdateDesktopBackground;
            settings.SelectedUrls.Clear();
            foreach (ImagePreviewControl control in supportedWebsitesListBox.Items)
            {
                if (control.IsChecked)
                {
                    settings.SelectedUrls.Add(control.Url);
                }
            }
            settings.Save();
            // CreateTask is called on every close while daily running is on. The task is deleted
            // only when the option is off and the task exists.
            var scheduledTask = new ScheduledTask(Picofday);
            if (settings.DownloadDaily)
            {
                scheduledTask.CreateTask();
            }
            else if (scheduledTask.TaskExists)
            {
                scheduledTask.DeleteTask();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// The same instance is shown each time. Its OK button and title-bar close only hide it, so
        /// ShowDialog can open it again.
        /// </summary>
        private void advancedButton_Click(object sender, RoutedEventArgs e)
        {
            advancedWindow.ShowDialog();
        }
        string selectedImagePath = string.Empty;
        /// <summary>
        /// Only the selected row stays subscribed to NotifyUpdated. Rows that leave the selection
        /// are unsubscribed, so a preview arriving for another row does not change
        /// selectedImagePath.
        /// </summary>
        private void supportedWebsitesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewButton.IsEnabled = false;
            selectedImagePath = string.Empty;

            foreach (ImagePreviewControl removed in e.RemovedItems)
            {
                removed.NotifyUpdated -= imagePreviewControl_NotifyUpdated;
            }

            if (e.AddedItems.Count > 0)
            {
                ImagePreviewControl imagePreviewControl = e.AddedItems[0] as ImagePreviewControl;
                if (imagePreviewControl != null)
                {
                    imagePreviewControl.NotifyUpdated += new Action<ImagePreviewControl>(imagePreviewControl_NotifyUpdated);
                    if (!string.IsNullOrEmpty(imagePreviewControl.ImagePath))
                    {
                        viewButton.IsEnabled = true;
                        selectedImagePath = imagePreviewControl.ImagePath;
                    }                
                }
            }
        }

        /// <summary>
        /// ImagePath is set through the dispatcher in DownloadBackground, so this runs on the UI
        /// thread. In that case Dispatcher.Invoke runs the delegate directly.
        /// </summary>
        void imagePreviewControl_NotifyUpdated(ImagePreviewControl imagePreviewControl)
        {
            this.Dispatcher.Invoke(new ThreadStart(() =>
            {
                selectedImagePath = imagePreviewControl.ImagePath;
                viewButton.IsEnabled = true;
            }));
        }
    }
}
