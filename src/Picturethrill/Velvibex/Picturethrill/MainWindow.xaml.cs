/*
 * Runs the program's main window, which is also the command-line entry path for help, install,
 * uninstall, network-wait and quiet runs. The constructor turns flags into fields and loads
 * persisted settings into an AdvancedSettings copy. The Loaded handler then acts on those fields
 * in a fixed order, and any of its steps can close the window early. The full interactive path
 * fills a list box with one preview control per image provider, downloads previews on a separate
 * thread, and opens a named-pipe service. SaveImage and DownloadImages fetch images for both
 * previews and wallpaper, and several threads share them through a URL-to-file map behind a lock.
 * OnClosed writes the settings back and removes leftover wallpaper files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Velvibex.Picturethrill.OM;
using Microsoft.Win32;
using CommandLineArgumentFlag = Ralvalin.Picturethrill.CommandLineArgumentFlag;

namespace Velvibex.Picturethrill
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// All constructor work sits inside one try, so a failure while reading arguments, loading
        /// XAML or loading settings is logged and the window object is still created.
        /// </summary>
        public MainWindow()
        {
            try
            {
                using (Log.Group())
                {
                    // Subscribed before anything else, so an exception thrown later on any thread
                    // in the domain is written to the log before the process ends.
                    AppDomain.CurrentDomain.UnhandledException += OnCurrentDomain_UnhandledException;

                    var commandLineArgsList = new List<string>();
                    // Arguments arrive through the application-wide Args property; when it is
                    // absent the list stays empty and every mode flag stays false.
                    if (Application.Current.Properties["Args"] != null)
                    {
                        commandLineArgsList.AddRange((string[])Application.Current.Properties["Args"]);
                    }

                    Log.Comment("Process: " + Process.GetCurrentProcess().MainModule.FileName);

                    var commandLineArgs = string.Empty;
                    // Produces a single line for the log with a trailing space, e.g. arguments -q
                    // and -n become "-q -n ".
                    foreach (var arg in commandLineArgsList)
                    {
                        commandLineArgs += arg + " ";
                    }
                    Log.Comment("CommandLine Arguments: " + commandLineArgs);

                    var myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                    // A product version that Version cannot parse throws here and sends the
                    // constructor straight to the catch, skipping the flag parsing and window
                    // setup below.
                    var myFileVersion = new Version(myFileVersionInfo.ProductVersion);
                    Log.Comment("Picturethrill Version: " + myFileVersion);
                    Log.Comment("OS Version: " + Environment.OSVersion.Version);
                    Log.Comment("OS Name: " + Environment.OSVersion);

                    // Preset default values
                    var attachMode = false;

                    // Each entry ties a flag letter to an action: "d" receives a value, which
                    // becomes the images directory, and the others are switches that set a mode
                    // field. Both "h" and "?" turn on help.
                    var commandLineArgumentFlags = new List<CommandLineArgumentFlag>
                            {
                                { new CommandLineArgumentFlag("d", val =>  { this.directory = val; }) },
                                { new CommandLineArgumentFlag("q", () =>  { this.quietMode = true; }) },
                                { new CommandLineArgumentFlag("n", () =>  { this.networkRequiredMode = true; }) },
                                { new CommandLineArgumentFlag("i", () =>  { this.installMode = true; }) },
                                { new CommandLineArgumentFlag("u", () => { this.uninstallMode = true; }) },
                                { new CommandLineArgumentFlag("a", () => { attachMode = true; }) },
                                { new CommandLineArgumentFlag("h", () => { this.helpMode = true; }) },
                                { new CommandLineArgumentFlag("?", () => { this.helpMode = true; }) }
                            };

                    // Parsing only records modes in fields; OnMainContainer_Loaded reads them
                    // later, so the actions themselves do not run until the window has loaded.
                    CommandLineArgumentParser.Parse(commandLineArgsList, commandLineArgumentFlags);

                    // The message box blocks construction before any UI is built, which gives time
                    // to attach a debugger to the process id shown.
                    if (attachMode)
                    {
                        MessageBox.Show("Paused to allow attaching a debugger. Running process " + Process.GetCurrentProcess().ProcessName + "(" + Process.GetCurrentProcess().Id + ")");
                    }

                    // settings.Load must come before ApplySettings, which copies the loaded values
                    // into the advancedSettings object created just above it.
                    this.InitializeComponent();
                    this.Loaded += this.OnMainContainer_Loaded;
                    this.advancedSettings = new AdvancedSettings();
                    this.settings.Load();
                    this.ApplySettings();

                    // Non-interactive modes still create and load the window, because the work
                    // happens in the Loaded handler; minimizing only keeps it out of sight.
                    if (this.installMode || this.uninstallMode || this.quietMode)
                    {
                        this.WindowState = WindowState.Minimized;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Only logs; it does not stop the runtime from ending the process once the handler
        /// returns.
        /// </summary>
        private void OnCurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs eventArgs)
        {
            var appDomainException = eventArgs.ExceptionObject as Exception;

            // ExceptionObject is typed as object and need not be an Exception, so that case gets a
            // fixed message.
            if (appDomainException != null)
            {
                Log.Error("AppDomain Unhandled Exception: " + appDomainException);
            }
            else
            {
                Log.Error("AppDomain Unhandled Exception: Unknown Exception Type");
            }

            Log.Comment("Picturethrill is Terminating");
        }

        /// <summary>
        /// Uninstall step: removes each of the two scheduled tasks, and only when it currently
        /// exists.
        /// </summary>
        private static void DeleteTasks()
        {
            using (Log.Group())
            {
                var currentTask = new PicturethrillTask();
                var currentUpdateTask = new PicturethrillUpdateTask();

                if (currentTask.TaskExists)
                {
                    currentTask.DeleteTask();
                }

                if (currentUpdateTask.TaskExists)
                {
                    currentUpdateTask.DeleteTask();
                }
            }
        }

        /// <summary>
        /// Syncs the two scheduled tasks with the current advanced settings. The main task is
        /// needed when either automatic update or saving new pictures is on; the update task is
        /// needed only for automatic update. For example, saving on with updates off creates the
        /// main task and deletes the update task, and both off deletes both.
        /// </summary>
        private void CreateTasks()
        {
            var currentTask = new PicturethrillTask();
            var currentUpdateTask = new PicturethrillUpdateTask();

            // Add or Remove main Picturethrill Task from TaskScheduler

            if (this.advancedSettings.AutomaticUpdate || this.advancedSettings.SaveNewPictures)
            {
                if (!currentTask.TaskExists)
                {
                    currentTask.CreateTask();
                }
            }
            else
            {
                if (currentTask.TaskExists)
                {
                    currentTask.DeleteTask();
                }
            }

            // Add or Remove PicturethrillUpdate Task from TaskScheduler

            if (this.advancedSettings.AutomaticUpdate)
            {
                if (!currentUpdateTask.TaskExists)
                {
                    currentUpdateTask.CreateTask();
                }
            }
            else
            {
                if (currentUpdateTask.TaskExists)
                {
                    currentUpdateTask.DeleteTask();
                }
            }
        }
        /// <summary>
        /// Reverse of the copy in OnClosed: loads persisted values into the working
        /// AdvancedSettings object, which the dialog and the download methods then read and change.
        /// </summary>
        private void ApplySettings()
        {
            using (Log.Group(MethodBase.GetCurrentMethod().Name))
            {
                //
                // Apply Settings to AdvancedSettings
                //

                this.advancedSettings.SavedImagesDirectory = this.settings.ImageDirectory;
                this.advancedSettings.UpdateDesktopBackground = this.settings.UpdateDesktopBackground;
                this.advancedSettings.SaveNewPictures = this.settings.SaveNewPictures;
                this.advancedSettings.AutomaticUpdate = this.settings.AutomaticUpdate;

                //
                // Write out the Settings for Debugging
                //

                using (Log.Group("Advanced Settings"))
                {
                    Log.Comment("ImageDirectory: " + this.advancedSettings.SavedImagesDirectory);
                    Log.Comment("UpdateDesktopBackground: " + this.advancedSettings.UpdateDesktopBackground);
                    Log.Comment("SaveNewPictures: " + this.advancedSettings.SaveNewPictures);
                    Log.Comment("AutomaticUpdate: " + this.advancedSettings.AutomaticUpdate);
                }
            }
        }

        /// <summary>
        /// Shutdown order: close the pipe service, copy settings back, record the checked source,
        /// save, delete stale wallpaper files, then save and prune the preview cache. All of it
        /// runs in every mode, including modes that close from the Loaded handler.
        /// </summary>
        protected override void OnClosed(EventArgs eventArgs)
        {
            try
            {
                using (Log.Group())
                {
                    try
                    {
                        // Closing the host has its own try, so a failure here does not stop the
                        // settings from being saved.
                        if (this.picturethrillOMHost != null)
                        {
                            this.picturethrillOMHost.Close();
                            this.picturethrillOMHost = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    //
                    // Save Advanced Settings
                    //

                    this.settings.ImageDirectory = this.advancedSettings.SavedImagesDirectory;
                    this.settings.UpdateDesktopBackground = this.advancedSettings.UpdateDesktopBackground;
                    this.settings.SaveNewPictures = this.advancedSettings.SaveNewPictures;
                    this.settings.AutomaticUpdate = this.advancedSettings.AutomaticUpdate;

                    //
                    // Save the currently selected image source
                    //

                    if (this.supportedWebsitesListBox.Items.Count > 0)
                    {
                        this.settings.SelectedUrls.Clear();

                        foreach (var item in this.supportedWebsitesListBox.Items)
                        {
                            var imageSource = (ImagePreviewControl)item;

                            // Only checked controls are recorded. OnImagePreviewControl_Checked
                            // unchecks the others, so normally one URL is stored, and on the next
                            // start only the first entry is read back.
                            if (imageSource.IsChecked)
                            {
                                this.settings.SelectedUrls.Add(imageSource.Url);
                            }
                        }
                    }

                    this.settings.Save();

                    //
                    // Delete Unused wallpaper Bmps so we don't contribute to filling up the hard disk with unnecessary image files
                    //

                    using (Log.Group("Remove unused Temp Bmp files"))
                    {
                        // Every file under the wallpaper folder except the one currently in use,
                        // compared case-insensitively, is deleted. A failed delete jumps to the
                        // outer catch, so the cache steps below run only when every deletion
                        // succeeds.
                        var wallpaperBmp = DesktopBackground.GetWallpaperBmp();

                        var files = Directory.GetFiles(Settings.WallpaperBmpsPath, "*", SearchOption.AllDirectories);
                        foreach (var file in files)
                        {
                            if (!string.Equals(wallpaperBmp, file, StringComparison.OrdinalIgnoreCase))
                            {
                                Log.Comment("Deleting file: " + file);
                                File.Delete(file);
                            }
                            else
                            {
                                Log.Comment("Not Deleting file: " + file);
                            }
                        }
                    }

                    // Save cached downloaded wallpaper previews
                    cacheServiceWrapper.Save();

                    // Remove wallpaper previews that are not in cache
                    cacheServiceWrapper.RemoveNonCached();

                    // Called last, after all settings and files have been handled.
                    base.OnClosed(eventArgs);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        //
        // Event Handlers
        //

        private void OnMainContainer_Loaded(object sender, RoutedEventArgs eventArgs)
        {
            try
            {
                using (Log.Group())
                {
                    // Help is handled before any other mode, so asking for help changes no tasks
                    // or settings and only shows usage text before closing.
                    if (this.helpMode)
                    {
                        MessageBox.Show("Usage:\n" +
                                        Process.GetCurrentProcess().ProcessName + ".exe [Options]\n\nOptions:\n" +
                                        "-?\t\tDisplay this help message\n" +
                                        "-d\t\tDownload images automatically upon program start\n" +
                                        "-a\t\tPause upon program start to allow attaching a debugger\n" +
                                        "-f FolderName\tSpecify directory where to place downloaded images\n" +
                                        "-q\t\tQuiet mode, no UI\n");
                        this.Close();
                        return;
                    }

                    // The -d value replaces the saved images directory for this run. OnClosed
                    // copies advancedSettings back into settings, so the override is also
                    // persisted.
                    if (!string.IsNullOrEmpty(this.directory))
                    {
                        this.advancedSettings.SavedImagesDirectory = this.directory;
                    }

                    //
                    // Check if the program was in uninstall mode.  If so, uninstall.
                    //

                    if (this.uninstallMode)
                    {
                        // Other instances are stopped before their scheduled tasks are removed;
                        // the window then closes without loading any providers.
                        KillRogueProcesses();
                        DeleteTasks();
                        this.Close();
                        return;
                    }

                    //
                    // Add Tasks in Task Scheduler...
                    // This will create the Picturethrill TaskScheduler Task
                    // and the PicturethrillUpdate Task as long as the user
                    // has automatic updates or the saving of new images specified
                    //

                    this.CreateTasks();

                    //
                    // Check if the program was in install mode.  If so, exit.
                    // The UI should not be necessary.  The tasks have been created.
                    // This is the end of the install.
                    //

                    if (this.installMode)
                    {
                        // Install stops right after CreateTasks, so an install run only registers
                        // scheduled tasks.
                        this.Close();
                        return;
                    }

                    //
                    // Check if the network was necessary for this program instance.
                    //

                    if (this.networkRequiredMode)
                    {
                        // Polls for a connection every 10 seconds until a 120000 ms deadline. A
                        // check that fails at second 0 leads to retries at roughly 10, 20 and so
                        // on up to 110, so about twelve checks in all. The wait runs on the UI
                        // thread, so the window does not respond until it ends.
                        var networkConnected = false;
                        var processEndTime = DateTime.Now.AddMilliseconds(120000); // 2 minutes to try to connect to the network

                        do
                        {
                            if (!NetworkUtilities.InternetConnectionAvailable())
                            {
                                Log.Comment("Network connection unavailable. Retry after 10 seconds.");
                                Thread.Sleep(TimeSpan.FromSeconds(10));
                            }
                            else
                            {
                                networkConnected = true;
                                break;
                            }
                        } while (processEndTime > DateTime.Now);

                        // Only the break path sets this flag; running out of time leaves it false
                        // and ends the run.
                        if (networkConnected)
                        {
                            Log.Comment("Network connection available.");
                        }
                        else
                        {
                            Log.Comment("Network connection unavailable. Network connection timed out after 2 minutes. Stop execution.");
                            this.Close();
                            return;
                        }
                    }

                    //
                    // Initialize and Setup Variables, Hashes, Event Handlers, etc.
                    //

                    this.InitializeProviders();

                    //
                    // Check if the program should run in quiet mode.  If so, exit.
                    // The tasks have been created and the wallpaper and images have downloaded,
                    // if necessary.  This is the end of the quiet mode.
                    //

                    if (this.quietMode)
                    {
                        // Quiet mode relies on InitializeProviders having picked a source control.
                        // It downloads without preview images or the pipe service and then closes.
                        this.PerformQuietMode();
                        this.Close();
                        return;
                    }

                    //
                    // Start Pre-threading
                    //

                    this.StartWallpaperPreviewThread();

                    //
                    // Set Up OM
                    //

                    this.SetupOM();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        /// <summary>
        /// Hosts one PicturethrillOM instance over named pipes. Its endpoint name is appended to
        /// the base address, so other local processes can reach the service while the window is
        /// open; OnClosed closes it.
        /// </summary>
        private void SetupOM()
        {
            using (Log.Group())
            {
                var picturethrillOM = new PicturethrillOM(this);
                this.picturethrillOMHost = new ServiceHost(picturethrillOM, new Uri("net.pipe://localhost"));
                this.picturethrillOMHost.AddServiceEndpoint(typeof(IPicturethrillOM), new NetNamedPipeBinding(), "PicturethrillOM");
                this.picturethrillOMHost.Open();

                Log.Comment("PicturethrillOM Service is available");
            }
        }
        /// <summary>
        /// Matches processes by this process's own name, so the list always includes the current
        /// one. A length of 1 means no other instance, and a failure to stop one process is logged
        /// without stopping the loop.
        /// </summary>
        private static void KillRogueProcesses()
        {
            using (Log.Group())
            {
                var currentProcess = Process.GetCurrentProcess();
                var otherProcessInstances = Process.GetProcessesByName(currentProcess.ProcessName);

                if (otherProcessInstances.Length == 1)
                {
                    Log.Comment("No rogue Picturethrill processes detected");
                }

                foreach (var otherProcessInstance in otherProcessInstances)
                {
                    try
                    {
                        if (otherProcessInstance.Id != currentProcess.Id)
                        {
                            Log.Comment("Kill rogue Picturethrill(" + otherProcessInstance.Id + ")");
                            otherProcessInstance.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the provider list, one preview control per provider and the lookup tables keyed
        /// by SiteName. It then wires Checked handlers, restores the saved choice or falls back to
        /// the first item, and finally clears old preview and download folders.
        /// </summary>
        private void InitializeProviders()
        {
            using (Log.Group())
            {
                // Create an instance of each Image Provider and load it into the ListBox
               
                this.imageProviders.Add(new BingImageProvider());
                this.imageProviders.Add(new NasaImageProvider());
                this.imageProviders.Add(new EarthScienceImageProvider());
                this.imageProviders.Add(new NationalGeographicImageProvider());
                this.imageProviders.Add(new WikipediaImageProvider());
                this.imageProviders.Add(new NatureImageProvider());
                //
                // Load Image Provider into ListBox as a Preview by using ImagePreviewControl
                // and wire up event handlers
                //

                foreach (var imageProvider in this.imageProviders)
                {
                    // Dictionary.Add throws on a repeated key, so two providers with the same
                    // SiteName would end InitializeProviders at this point.
                    this.imageProvidersHash.Add(imageProvider.SiteName, imageProvider);

                    var imagePreviewControl = new ImagePreviewControl(
                        this,
                        imageProvider);

                    //
                    // Wire up the event handlers
                    //

                    imagePreviewControl.PreviewImageUpdated += this.OnImagePreviewControl_PreviewImageUpdated;

                    //
                    // Add it to the list
                    //

                    this.supportedWebsitesListBox.Items.Add(imagePreviewControl);

                    //
                    // Add it to the ImagePreviewControls hash so that we can retrieve it later if we need to update it
                    //

                    this.imagePreviewControlsHash.Add(imageProvider.SiteName, imagePreviewControl);
                }

                //
                // Load persisted images and their saved paths
                //

                this.cacheServiceWrapper.Load();

                //
                // Wire up Checked Event Handler for all the ImagePreviewControls
                //

                foreach (var item in this.supportedWebsitesListBox.Items)
                {
                    var imagePreviewControl = (ImagePreviewControl)item;

                    imagePreviewControl.Checked += this.OnImagePreviewControl_Checked;
                }

                //
                // Retrieve Preference
                //

                if (settings.Loaded && settings.SelectedUrls.Count > 0)
                {
                    foreach (var item in this.supportedWebsitesListBox.Items)
                    {
                        var imagePreviewControl = (ImagePreviewControl)item;

                        // Only the first saved URL is used, compared case-insensitively with each
                        // control's Url label. Setting IsChecked raises Checked, which reaches
                        // OnImagePreviewControl_Checked because the handlers were wired just
                        // above.
                        if (string.Equals(settings.SelectedUrls[0], imagePreviewControl.Url, StringComparison.OrdinalIgnoreCase))
                        {
                            imagePreviewControl.IsChecked = true;
                        }
                    }
                }

                // Still null when nothing was saved or the saved URL matched no control.
                if (this.sourceImagePreviewControlSelected == null)
                {
                    //
                    // Select the first one by default, also when the saved source matches none
                    //

                    if (this.supportedWebsitesListBox.Items.Count > 0)
                    {
                        // Setting SelectedItem raises SelectionChanged, whose handler checks the
                        // control. That fires Checked, which sets
                        // sourceImagePreviewControlSelected, the field PerformQuietMode and the
                        // wallpaper button need.
                        this.supportedWebsitesListBox.SelectedItem = this.supportedWebsitesListBox.Items[0];
                    }
                }

                //
                // Past Cleanup
                //

                var previewsPath = Settings.WallpaperPreviewsPath;
                // These folders are cleared before StartWallpaperPreviewThread or any download
                // runs, so only files from earlier runs are removed. Each delete has its own try,
                // so one failure does not block the other.
                if (Directory.Exists(previewsPath))
                {
                    try
                    {
                        Log.Comment("Delete WallpaperPreviews Directory: " + previewsPath);
                        Directory.Delete(previewsPath, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }

                var downloadsPath = Settings.WallpaperDownloadsPath;
                if (Directory.Exists(downloadsPath))
                {
                    try
                    {
                        Log.Comment("Delete WallpaperDownloads Directory: " + downloadsPath);
                        Directory.Delete(downloadsPath, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads and sets the wallpaper on the UI thread. A null selection throws
        /// NullReferenceException, which is caught and logged.
        /// </summary>
        private void OnWallpaperButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            try
            {
                using (Log.Group())
                {
                    this.SetWallpaperAndSave(this.sourceImagePreviewControlSelected.ImageProvider);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// The dialog edits copies of the values, which are written back after it closes. They
        /// reach disk only in OnClosed, and the scheduled tasks are synced from them only in a
        /// later Loaded run.
        /// </summary>
        private void OnAdvancedButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            try
            {
                using (Log.Group(MethodBase.GetCurrentMethod().Name))
                {
                    var advancedWindow = new AdvancedWindow
                    {
                        AutomaticUpdate = this.advancedSettings.AutomaticUpdate,
                        ImageDirectory = this.advancedSettings.SavedImagesDirectory,
                        SaveNewPictures = this.advancedSettings.SaveNewPictures,
                        UpdateDesktopBackground = this.advancedSettings.UpdateDesktopBackground
                    };

                    advancedWindow.ShowDialog();

                    this.advancedSettings.AutomaticUpdate = advancedWindow.AutomaticUpdate;
                    this.advancedSettings.SavedImagesDirectory = advancedWindow.ImageDirectory;
                    this.advancedSettings.SaveNewPictures = advancedWindow.SaveNewPictures;
                    this.advancedSettings.UpdateDesktopBackground = advancedWindow.UpdateDesktopBackground;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Turns a list-box click into a check. The button stays disabled until a preview path
        /// exists; if it does not yet, OnImagePreviewControl_PreviewImageUpdated enables it later.
        /// </summary>
        private void OnSupportedWebsitesListBox_SelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            try
            {
                using (Log.Group())
                {
                    if (eventArgs.AddedItems.Count > 0)
                    {
                        this.wallpaperButton.IsEnabled = false;

                        var imagePreviewControl = eventArgs.AddedItems[0] as ImagePreviewControl;
                        if (imagePreviewControl != null)
                        {
                            //
                            // Automatically set the is checked property
                            // The events in the control won't fire for the checked event
                            // because this event is being fired from the ListBox
                            //

                            imagePreviewControl.IsChecked = true;

                            // Clearing the selection raises SelectionChanged again with no added
                            // items, which the Count check ignores. The checked radio button, not
                            // the list highlight, stays the only record of the choice, and
                            // clicking the same item again raises a new selection.
                            this.supportedWebsitesListBox.SelectedItems.Clear();

                            if (!string.IsNullOrEmpty(imagePreviewControl.ImagePath))
                            {
                                this.wallpaperButton.IsEnabled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Raised from the preview download threads through the ImagePath setter, so Invoke moves
        /// to the UI thread before reading IsChecked or enabling the button.
        /// </summary>
        private void OnImagePreviewControl_PreviewImageUpdated(ImagePreviewControl imagePreviewControl)
        {
            try
            {
                using (Log.Group(MethodBase.GetCurrentMethod().Name))
                {
                    this.Dispatcher.Invoke((ThreadStart)(() =>
                    {
                        //
                        // If a new preview was found for the image source and it is the same source as the one 
                        // being displayed now, then update the wallpaper button
                        //

                        if (imagePreviewControl.IsChecked)
                        {
                            this.wallpaperButton.IsEnabled = true;
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Makes the checks exclusive by clearing every other control, so at most one source is
        /// checked after this handler runs. It also records the sender as the selected source that
        /// the wallpaper button and quiet mode use.
        /// </summary>
        private void OnImagePreviewControl_Checked(object sender, RoutedEventArgs eventArgs)
        {
            try
            {
                using (Log.Group(MethodBase.GetCurrentMethod().Name))
                {
                    var senderImagePreviewControl = sender as ImagePreviewControl;
                    if (senderImagePreviewControl != null && senderImagePreviewControl.IsChecked)
                    {
                        foreach (var item in this.supportedWebsitesListBox.Items)
                        {
                            var imagePreviewControl = (ImagePreviewControl)item;

                            if (!ReferenceEquals(senderImagePreviewControl, imagePreviewControl))
                            {
                                imagePreviewControl.IsChecked = false;
                            }
                        }

                        this.sourceImagePreviewControlSelected = senderImagePreviewControl;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Opens the page through the shell's default handler; a failure is logged.
        /// </summary>
        private void OnFacebookButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            try
            {
                using (Log.Group())
                {
                    Process.Start("https://www.facebook.com/example.page");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Opens the donation page through the shell's default handler; a failure is logged.
        /// </summary>
        private void OnDonateButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            try
            {
                using (Log.Group())
                {
                    Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=DONATE_BUTTON_ID");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        //
        // Actions
        //

        private void StartWallpaperPreviewThread()
        {
            using (Log.Group())
            {
                // A new Thread is a foreground thread by default, so the process keeps running
                // until the preview downloads finish even after the window closes.
                this.backgroundDownloadThread = new Thread(this.DownloadWallpaperPreviews);
                this.backgroundDownloadThread.Start();
            }
        }

        /// <summary>
        /// Downloads into the temporary downloads folder and sets the first result. A provider with
        /// no URLs gives an empty list and leaves the wallpaper unchanged, while a failed download
        /// throws from DownloadImages.
        /// </summary>
        public void SetWallpaper(IImageProvider imageProvider)
        {
            using (Log.Group())
            {
                var imageFilePaths = this.DownloadImages(imageProvider, Settings.WallpaperDownloadsPath);

                if (imageFilePaths.Count > 0)
                {
                    DesktopBackground.SetWallpaper(imageFilePaths[0]);
                }
            }
        }

        /// <summary>
        /// The second download targets the saved-images folder. Because SaveImage recorded the
        /// first copy, that second call fetches from the local file it just wrote instead of the
        /// network.
        /// </summary>
        public void SetWallpaperAndSave(IImageProvider imageProvider)
        {
            using (Log.Group())
            {
                this.SetWallpaper(imageProvider);

                if (this.advancedSettings.SaveNewPictures)
                {
                    this.DownloadImages(imageProvider, this.advancedSettings.SavedImagesDirectory);
                }
            }
        }

        /// <summary>
        /// Both steps use the source InitializeProviders selected; each runs only when its own
        /// setting is on.
        /// </summary>
        private void PerformQuietMode()
        {
            using (Log.Group(MethodBase.GetCurrentMethod().Name))
            {
                if (this.advancedSettings.UpdateDesktopBackground)
                {
                    this.SetWallpaper(this.sourceImagePreviewControlSelected.ImageProvider);
                }

                if (this.advancedSettings.SaveNewPictures)
                {
                    this.DownloadImages(this.sourceImagePreviewControlSelected.ImageProvider, this.advancedSettings.SavedImagesDirectory);
                }
            }
        }

        /// <summary>
        /// Downloads one image into a folder under a name built from the URL, unless a file with
        /// that name already exists. It returns the full path, or an empty string when no file ends
        /// up there.
        /// </summary>
        private string SaveImage(string directoryPath, string imageProviderName, string imageUrl)
        {
            using (Log.Group(MethodBase.GetCurrentMethod().Name + " " + directoryPath + " " + imageProviderName + " " + imageUrl))
            {
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                var imageSavedPath = string.Empty;

                // Save image into Downloads Folder		
                // Example: http://images.example/d1.img
                // Ext: .img
                // File Name: d1
                // Image Source Name: ArchitectureStudent
                // Saved: ArchitectureStudent_d1.img

                // Get the extension of the image
                var ext = Path.GetExtension(imageUrl.Split('?')[0]);
                // A URL without an extension, once the query string is removed, is saved as .jpg.
                if (string.IsNullOrEmpty(ext))
                {
                    ext = ".jpg";
                }

                // Get the original File Name
                var providerFileName = Path.GetFileNameWithoutExtension(imageUrl);

                //
                // Clean Up the filename
                //

                var badChars = new string(Path.GetInvalidFileNameChars());

                foreach (var badChar in badChars)
                {
                    providerFileName = providerFileName.Replace(badChar.ToString(), "");
                }

                //
                // Check if Image Provider's name is at the beginning
                // of the file name.  
                // If it does, don't reiterate that
                // If not, then put the Image Provider's name first
                // as this was the source of the image.
                //

                var imageProviderNameString = imageProviderName + "_";
                // The prefix test ignores case: for provider name Nasa and file name nasa_x the
                // name stays nasa_x, while file name x becomes Nasa_x.
                if (providerFileName.StartsWith(imageProviderNameString, StringComparison.OrdinalIgnoreCase))
                {
                    imageProviderNameString = string.Empty;
                }

                imageSavedPath = Path.Combine(
                    directoryPath,
                    imageProviderNameString + providerFileName + ext);

                // An existing file under the derived name is returned without downloading, so
                // repeated calls for the same URL and folder cost nothing.
                if (File.Exists(imageSavedPath))
                {
                    return imageSavedPath;
                }
                else
                {
                    try
                    {
                        // Check if this image has already been downloaded and saved in a different directory
                        var downloadImageFromUrl = imageUrl;
                        // SaveImage runs at the same time on the UI thread and on the parallel
                        // preview downloads, so the shared map is only read and written under this
                        // lock.
                        lock (this.downloadedImagesCachedLock)
                        {
                            if (this.downloadedImagesCached.ContainsKey(imageUrl))
                            {
                                // A URL already saved elsewhere is fetched from that local file
                                // instead of from the network; WebClient accepts a local path as
                                // the address.
                                downloadImageFromUrl = this.downloadedImagesCached[imageUrl];
                            }
                        }

                        using (WebClient webClient = new WebClient())
                        {
                            webClient.DownloadFile(downloadImageFromUrl, imageSavedPath);
                        }

                        // Put an entry in the hash specifying this file has been saved and its directory
                        lock (this.downloadedImagesCachedLock)
                        {
                            // The first saved location is kept, so later saves of the same URL
                            // keep copying from that first file.
                            if (!this.downloadedImagesCached.ContainsKey(imageUrl))
                            {
                                this.downloadedImagesCached[imageUrl] = imageSavedPath;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A download failure is logged and not thrown; the File.Exists check below
                        // then decides the return value.
                        Log.Error("Unable to download image from provider '" + imageProviderName + "'. Image URL: '" + imageUrl + "'. To directory '" + directoryPath + "'. ", ex);
                    }

                    if (File.Exists(imageSavedPath))
                    {
                        return imageSavedPath;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns at most one path, for the provider's first URL. The fallback order is the live
        /// URL, then the cached value, then a save of that cached value, and an exception is thrown
        /// when none produces a file.
        /// </summary>
        private IList<string> DownloadImages(IImageProvider imageProvider, string directoryPath)
        {
            IList<string> imagePaths;

            using (Log.Group())
            {
                var imageFilePaths = new List<string>();

                // A provider with no URLs yields an empty list and no exception.
                if (imageProvider.ImageUrls.Count > 0)
                {
                    // Validate url list
                    // Dont want surprises with array indexes etc
                    var imageUrl = imageProvider.ImageUrls[0];
                    if (string.IsNullOrEmpty(imageUrl))
                    {
                        // Values cached by DownloadWallpaperPreviews are local preview file paths,
                        // so this fallback copies the preview file instead of downloading.
                        imageUrl = cacheServiceWrapper.GetCached(imageProvider.Name);
                    }

                    if (string.IsNullOrEmpty(imageUrl))
                    {
                        Log.Error("Image from Provider " + imageProvider.Name + " is still not in cache");
                        throw new Exception("Image from Provider " + imageProvider.Name + " is not in cache");
                    }

                    var imagePath = this.SaveImage(directoryPath, imageProvider.Name, imageUrl);
                    if (string.IsNullOrEmpty(imagePath))
                    {
                        //
                        // image couldnt be downloaded, try cache
                        //

                        imageUrl = cacheServiceWrapper.GetCached(imageProvider.Name);
                        if (string.IsNullOrEmpty(imageUrl))
                        {
                            Log.Error("Image from Provider " + imageProvider.Name + " is not in cache");
                            throw new Exception("Image from Provider " + imageProvider.Name + " is not in cache");
                        }

                        imagePath = this.SaveImage(directoryPath, imageProvider.Name, imageUrl);
                        if (string.IsNullOrEmpty(imagePath))
                        {
                            //
                            // again if couldnt be downloaded, yell
                            //

                            Log.Error("Cached image from Provider " + imageProvider.Name + " not saved");
                            throw new Exception("Cached image from Provider " + imageProvider.Name + " not saved");
                        }
                    }

                    imageFilePaths.Add(imagePath);
                }

                imagePaths = imageFilePaths;
            }

            return imagePaths;
        }
        /// <summary>
        /// Runs on the background thread and fetches one preview per provider in parallel. Each
        /// result is pushed into that provider's control through ImagePath, which builds the
        /// thumbnail and raises PreviewImageUpdated.
        /// </summary>
        private void DownloadWallpaperPreviews()
        {
            using (Log.Group())
            {
                Parallel.ForEach(
                    this.imageProviders,
                    imageProvider =>
                    {
                        // Reading index 0 only when the list is non-empty keeps a provider with no
                        // URLs from throwing, so it falls back to the cache.
                        var imageUrl = imageProvider.ImageUrls.Count > 0 ? imageProvider.ImageUrls[0] : string.Empty;
                        if (string.IsNullOrEmpty(imageUrl))
                        {
                            Log.Comment("Provider " + imageProvider.Name + " has no url. Using Cached.");
                            imageUrl = cacheServiceWrapper.GetCached(imageProvider.Name);
                        }

                        Log.Comment("Provider " + imageProvider.Name + " image url: " + imageUrl);

                        if (!string.IsNullOrEmpty(imageUrl))
                        {
                            var imagePath = this.SaveImage(Settings.WallpaperPreviewsPath, imageProvider.Name, imageUrl);

                            if (string.IsNullOrEmpty(imagePath))
                            {
                                Log.Comment("Provider " + imageProvider.Name + " has no image at url " + imageUrl + ". Using Cached.");
                                // The cached value is used as the preview path directly, without
                                // another save.
                                imagePath = cacheServiceWrapper.GetCached(imageProvider.Name);
                            }

                            Log.Comment("Provider " + imageProvider.Name + " image file: " + imagePath);

                            if (!string.IsNullOrEmpty(imagePath))
                            {
                                // The control table was filled in InitializeProviders before this
                                // thread started, and it is only read here.
                                this.imagePreviewControlsHash[imageProvider.SiteName].ImagePath = imagePath;
                                Log.Comment("Provider " + imageProvider.Name + " updated Preview image");

                                // The path is cached after the preview is set, so the cache keeps
                                // the last preview file shown for each provider.
                                cacheServiceWrapper.Cache(imageProvider.Name, imagePath);
                                Log.Comment("Provider " + imageProvider.Name + " image cached at: " + cacheServiceWrapper.GetCached(imageProvider.Name));
                            }
                        }
                        else
                        {
                            Log.Comment("Provider " + imageProvider.Name + " imageUrl is null or empty");
                        }
                    });
            }
        }

        /// <summary>
        /// A wait cursor is left in place. Any other cursor is remembered and swapped for a hand
        /// while the pointer is over the image button.
        /// </summary>
        private void OnImageButton_MouseEnter(object sender, MouseEventArgs eventArgs)
        {
            try
            {
                if (this.Cursor != Cursors.Wait)
                {
                    this.previousCursor = this.Cursor;
                    this.Cursor = Cursors.Hand;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void OnImageButton_MouseLeave(object sender, MouseEventArgs eventArgs)
        {
            try
            {
                // The cursor is restored only if it is still the hand, so a wait cursor set while
                // hovering is not overwritten.
                if (this.Cursor == Cursors.Hand)
                {
                    this.Cursor = this.previousCursor;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        //
        // Implementation
        //

        private Thread backgroundDownloadThread;

        /// <summary>
        /// The working copy of the persisted settings: filled from settings in ApplySettings,
        /// changed by -d and the advanced dialog, and copied back in OnClosed.
        /// </summary>
        private AdvancedSettings advancedSettings;

        private bool quietMode;
        private bool networkRequiredMode;
        private bool helpMode;
        internal bool uninstallMode;
        internal bool installMode;

        /// <summary>
        /// Set by the -d flag; an empty string means no override.
        /// </summary>
        private string directory = string.Empty;

        private ServiceHost picturethrillOMHost;

        private Settings settings = new Settings();

        /// <summary>
        /// Set only in OnImagePreviewControl_Checked and null until a control is checked.
        /// </summary>
        internal ImagePreviewControl sourceImagePreviewControlSelected;

        internal List<IImageProvider> imageProviders = new List<IImageProvider>();
        private Dictionary<string, IImageProvider> imageProvidersHash = new Dictionary<string, IImageProvider>();

        /// <summary>
        /// Keyed by SiteName so the preview threads can find the control to update for each
        /// provider.
        /// </summary>
        private Dictionary<string, ImagePreviewControl> imagePreviewControlsHash = new Dictionary<string, ImagePreviewControl>();

        private CacheServiceWrapper cacheServiceWrapper = new CacheServiceWrapper();

        // This is a Hashtable of Downloaded Saved Url (string) and Where It Was Saved(string)
        private Dictionary<string, string> downloadedImagesCached = new Dictionary<string, string>();
        /// <summary>
        /// Guards downloadedImagesCached, which SaveImage touches from several threads at once.
        /// </summary>
        private object downloadedImagesCachedLock = new object();

        /// <summary>
        /// The cursor to restore when the pointer leaves the image button.
        /// </summary>
        private Cursor previousCursor = Cursors.Arrow;
    }
}
