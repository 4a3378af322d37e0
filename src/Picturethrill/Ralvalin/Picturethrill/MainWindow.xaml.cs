/*
 * Main window that drives a run. The constructor turns command-line arguments into mode flags and
 * copies saved settings into AdvancedWindow. The Loaded handler then shows help, removes or
 * creates the task objects, optionally waits for a network, and builds one ImagePreviewControl per
 * image provider. Quiet mode sets and saves pictures once and closes; otherwise a worker thread
 * downloads previews while the user picks a provider. Providers and controls are looked up by
 * SiteName, and closing writes settings back and deletes stale wallpaper BMPs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Ralvalin.Picturethrill
{
  public partial class MainWindow : Window
  {
    private Thread backgroundDownloadThread;
    private AdvancedWindow advancedWindow;
    private bool quietMode;
    private bool networkRequiredMode;
    private bool helpMode;
    internal bool uninstallMode;
    internal bool installMode;
    /// <summary>
    /// Set through the d flag. When non-empty, it replaces the image folder text on load.
    /// </summary>
    private string directory = string.Empty;
    private Settings settings = new Settings();
    /// <summary>
    /// The control whose radio button was last checked. OnQuietMode and the Wallpaper button use
    /// its provider, and it stays null until a check happens.
    /// </summary>
    private ImagePreviewControl sourceImagePreviewControlSelected;

    private List<IImageProvider> imageProviders = new List<IImageProvider>();
    /// <summary>
    /// Both dictionaries are keyed by provider SiteName, which ImagePreviewControl shows as Url.
    /// Add throws on a repeated SiteName.
    /// </summary>
    private Dictionary<string, IImageProvider> imageProvidersHash = new Dictionary<string, IImageProvider>();
    private Dictionary<string, ImagePreviewControl> imagePreviewControlsHash = new Dictionary<string, ImagePreviewControl>();
    private string selectedImagePath = string.Empty;
    /// <summary>
    /// Keeps a fallback value per provider Name, used when a provider yields no URL or a download
    /// fails.
    /// </summary>
    private CacheServiceWrapper cacheServiceWrapper = new CacheServiceWrapper();

    public MainWindow()
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        try
        {
          var args = new List<string>();

          // Args is read only when present, and the cast expects a string array.
          if (Application.Current.Properties["Args"] != null)
          {
            args.AddRange((string[])Application.Current.Properties["Args"]);
          }

          string commandLineLog = string.Empty;
          foreach (string arg in args)
          {
            commandLineLog += arg + " ";
          }

          Log.Comment(commandLineLog);

          bool attachMode = false; 
          // Each flag letter maps to an action that runs when the flag appears. Only d takes a
          // value, stored in directory, and a sets a local that matters only inside this
          // constructor.
          var flags = new List<CommandLineArgumentFlag>() {
            new CommandLineArgumentFlag("d", s => this.directory = s ),
            new CommandLineArgumentFlag("q", () => this.quietMode = true ),
            new CommandLineArgumentFlag("n", () => this.networkRequiredMode = true ),
            new CommandLineArgumentFlag("i", () => this.installMode = true ),
            new CommandLineArgumentFlag("u", () => this.uninstallMode = true ),
            new CommandLineArgumentFlag("a", () => attachMode = true ),
            new CommandLineArgumentFlag("h", () => this.helpMode = true ),
            new CommandLineArgumentFlag("?", () => this.helpMode = true )
          };

          CommandLineArgumentParser.Parse(args, flags);

          // The message box blocks here, before any UI is built, so a debugger can be attached
          // first.
          if (attachMode)
          {
            MessageBox.Show("Paused to allow attaching a debugger. " + 
              "Running process " + Process.GetCurrentProcess().ProcessName + "(" + Process.GetCurrentProcess().Id + ")");
          }

          this.InitializeComponent();

          this.Loaded += OnMainContainer_Loaded;

          // AdvancedWindow must exist before ApplySettings, which writes straight into its
          // controls.
          this.advancedWindow = new AdvancedWindow();

          this.settings.Load();
          this.ApplySettings();

          if (this.installMode || this.uninstallMode || this.quietMode)
          {
            this.WindowState = WindowState.Minimized;
          }
        }
        catch (Exception exception)
        {
          // Any failure is logged, and the window may be left partly set up.
          Log.Comment(exception.ToString());
        }
      }
    }

    /// <summary>
    /// Removes both task objects if present. Only uninstall mode calls this.
    /// </summary>
    private void DeleteTasks()
    {
      var task = new PicturethrillTask();
      var updateTask = new PicturethrillUpdateTask();
      if(task.TaskExists)
      {
        task.DeleteTask();
      }
      if (updateTask.TaskExists)
      {
        updateTask.DeleteTask();
      }
    }

    /// <summary>
    /// Makes the task objects match the options: the first exists when automatic update or saving
    /// is on, and the update task exists only when automatic update is on. For example, with saving
    /// on and update off, the first is created if missing and the update task is deleted.
    /// </summary>
    private void CreateTasks()
    {
      var task = new PicturethrillTask();
      var updateTask = new PicturethrillUpdateTask();
      if(this.advancedWindow.AutomaticUpdate || this.advancedWindow.SaveNewPictures)
      {
        if(!task.TaskExists)
        {
          task.CreateTask();
        }
      }
      else if(task.TaskExists)
      {
        task.DeleteTask();
      }
      if(this.advancedWindow.AutomaticUpdate)
      {
        if (!updateTask.TaskExists)
        {
          updateTask.CreateTask();
        }
      }
      else if (updateTask.TaskExists)
      {
        updateTask.DeleteTask();
      }
    }

    private void ApplySettings()
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        // An empty saved folder leaves the text box unchanged instead of blanking it.
        if (!string.IsNullOrEmpty(this.settings.LastDirectory))
        {
          this.advancedWindow.imageDirectoryTextBox.Text = this.settings.LastDirectory;
        }
        this.advancedWindow.UpdateDesktopBackground = this.settings.UpdateDesktopBackground;
        this.advancedWindow.SaveNewPictures = this.settings.SaveNewPictures;
        this.advancedWindow.AutomaticUpdate = this.settings.AutomaticUpdate;
      }
    }

    protected override void OnClosed(EventArgs e)
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        this.settings.LastDirectory = this.advancedWindow.imageDirectoryTextBox.Text;
        this.settings.UpdateDesktopBackground = this.advancedWindow.UpdateDesktopBackground;
        this.settings.SaveNewPictures = this.advancedWindow.SaveNewPictures;
        this.settings.AutomaticUpdate = this.advancedWindow.AutomaticUpdate;
        // Rebuilt from the controls checked now, although InitializeProviders later restores only
        // the first entry.
        this.settings.SelectedUrls.Clear();
        foreach (ImagePreviewControl item in this.supportedWebsitesListBox.Items)
        {
          if (item.IsChecked)
          {
            this.settings.SelectedUrls.Add(item.Url);
          }
        }
        this.settings.Save();

        this.cacheServiceWrapper.Save();

        // Every file under WallpaperBmpsPath except the one the registry names is deleted. The
        // match compares full paths, ignoring case.
        string currentWallpaperPath = DesktopBackground.GetWallpaperBmp();

        foreach (string fileToDelete in Directory.GetFiles(Settings.WallpaperBmpsPath, "*", SearchOption.AllDirectories))
        {
          if (!string.Equals(currentWallpaperPath, fileToDelete, StringComparison.OrdinalIgnoreCase))
          {
            File.Delete(fileToDelete);
          }
        }

        this.cacheServiceWrapper.RemoveNonCached();

        // AdvancedWindow's OK only hides it, so it is closed here explicitly.
        this.advancedWindow.Close();

        base.OnClosed(e);
      }
    }

    private void OnMainContainer_Loaded(object sender, RoutedEventArgs eventArgs)
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        // Help shows the usage text and closes before any task or provider work.
        if (this.helpMode)
        {
          MessageBox.Show(
"Usage:\n" +  Process.GetCurrentProcess().ProcessName + ".exe [Options]\n" +
"\n" +
"Options:\n" +
"-?\t\tDisplay this help message\n" +
"-d\t\tDownload images automatically upon program start\n" +
"-a\t\tPause upon program start to allow attaching a debugger\n" +
"-f FolderName\tSpecify directory where to place downloaded images\n" +
"-q\t\tQuiet mode, no UI\n");
          this.Close();
          return;
        }

        // This runs after ApplySettings, so a folder from the command line wins over the saved
        // one.
        if (!string.IsNullOrEmpty(this.directory))
        {
          this.advancedWindow.imageDirectoryTextBox.Text = this.directory;
        }

        // Uninstall returns before CreateTasks and install returns right after it, so neither mode
        // reaches providers or downloads.
        if(this.uninstallMode)
        {
          this.DeleteTasks();
          this.Close();
          return;
        }

        this.CreateTasks();

        if(this.installMode)
        {
          this.Close();
          return;
        }

        if (this.networkRequiredMode)
        {
          bool networkConnectionEstablished = false;
          // Polls on the UI thread every 10 seconds for up to 120000 ms (2 minutes), about twelve
          // checks before giving up. The window does not respond while it waits.
          DateTime expirationTime = DateTime.Now.AddMilliseconds(120000);

          do
          {
            if (NetworkUtilities.InternetConnectionAvailable() == false)
            {
              Log.Comment("Network connection unavailable. Retry after 10 seconds.");
              Thread.Sleep(TimeSpan.FromSeconds(10));
            }
            else
            {
              networkConnectionEstablished = true;
              break;
            }
          } while (expirationTime > DateTime.Now);

          if (networkConnectionEstablished)
          {
            Log.Comment("Network connection available");
          }
          else
          {
            Log.Comment("Network connection unavailable. Network connection timeout exceeded after 2 minutes. Stop execution.");
            this.Close();
            return;
          }
        }

        this.InitializeProviders();

        // Quiet mode works synchronously and then closes. The interactive path leaves previews to
        // a worker thread so the window stays usable.
        if (this.quietMode)
        {
          this.OnQuietMode();
          this.Close();
        }
        else
        {
          this.StartWallpaperPreviewThread();
        }
      }
    }

    private void InitializeProviders()
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        // The order here is the order of rows in the list box and the order in which downloads are
        // tried.
        this.imageProviders.Add(new BingImageProvider());
        this.imageProviders.Add(new NasaImageProvider());
        this.imageProviders.Add(new EarthScienceImageProvider());
        this.imageProviders.Add(new NationalGeographicImageProvider());
        this.imageProviders.Add(new NatureImageProvider());

        foreach (IImageProvider imageProvider in this.imageProviders)
        {
          this.imageProvidersHash.Add(imageProvider.SiteName, imageProvider);

          var imagePreviewControl = new ImagePreviewControl(this, imageProvider);
          imagePreviewControl.PreviewImageUpdated += this.OnImagePreviewControl_PreviewImageUpdated;
          this.supportedWebsitesListBox.Items.Add(imagePreviewControl);
          this.imagePreviewControlsHash.Add(imageProvider.SiteName, imagePreviewControl);
        }

        this.cacheServiceWrapper.Load();

        foreach (ImagePreviewControl item in this.supportedWebsitesListBox.Items)
        {
          // Handlers are attached only after all controls exist, because the handler walks every
          // row to uncheck the others.
          item.Checked += this.OnImagePreviewControl_Checked;
        }

        // Only the first saved URL is restored, matched against each control's Url ignoring case,
        // and if none matches nothing is checked. Without saved URLs the first row is selected,
        // and the SelectionChanged handler then checks it.
        if (this.settings.Loaded && this.settings.SelectedUrls.Count > 0)
        {
          foreach (ImagePreviewControl item in this.supportedWebsitesListBox.Items)
          {
            if (string.Equals(this.settings.SelectedUrls[0], item.Url, StringComparison.OrdinalIgnoreCase))
            {
              item.IsChecked = true;
            }
          }
        }
        else if (this.supportedWebsitesListBox.Items.Count > 0)
        {
          this.supportedWebsitesListBox.SelectedItem = this.supportedWebsitesListBox.Items[0];
        }

        string wallpaperPreviewsPath = Settings.WallpaperPreviewsPath;
        // Clearing old previews makes SaveImage download fresh ones, since SaveImage returns any
        // file that already exists. A failure to delete is only logged.
        if (System.IO.Directory.Exists(wallpaperPreviewsPath))
        {
          try
          {
            System.IO.Directory.Delete(wallpaperPreviewsPath, true);
          }
          catch (Exception exception)
          {
            Log.Comment(exception.ToString());
          }
        }
      }
    }

    private void OnWallpaperButton_Click(object sender, RoutedEventArgs eventArgs)
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        if (this.sourceImagePreviewControlSelected != null)
        {
          this.SetWallpaper(this.sourceImagePreviewControlSelected.ImageProvider);
        }
      }
    }

    private void OnAdvancedButton_Click(object sender, RoutedEventArgs eventArgs)
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        this.advancedWindow.ShowDialog();
      }
    }

    private void OnSupportedWebsitesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        // Clearing the selection below raises this event again with no added items, and this check
        // ignores that event.
        if (e.AddedItems.Count > 0)
        {
          this.wallpaperButton.IsEnabled = false;
          this.selectedImagePath = string.Empty;

          var imagePreviewControl = e.AddedItems[0] as ImagePreviewControl;
          if (imagePreviewControl != null)
          {
            imagePreviewControl.IsChecked = true;
            // The selection is cleared at once, so clicking the same row later raises
            // SelectionChanged again.
            this.supportedWebsitesListBox.SelectedItems.Clear();

            // The Wallpaper button stays disabled until this provider has a preview.
            // PreviewImageUpdated enables it later.
            if (!string.IsNullOrEmpty(imagePreviewControl.ImagePath))
            {
              this.wallpaperButton.IsEnabled = true;
              this.selectedImagePath = imagePreviewControl.ImagePath;
            }
          }
        }
      }
    }

    private void OnImagePreviewControl_PreviewImageUpdated(ImagePreviewControl imagePreviewControl)
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        // Invoke runs the body on the UI thread. The ImagePath setter that raises this event is
        // itself run through Dispatcher.Invoke, so in that case the body executes inline.
        this.Dispatcher.Invoke(new ThreadStart(() =>
          {
            // Only the checked row updates the button and selectedImagePath, and previews arriving
            // for other rows are ignored.
            if (imagePreviewControl.IsChecked)
            {
              this.wallpaperButton.IsEnabled = true;
              this.selectedImagePath = imagePreviewControl.ImagePath;
            }
          }));
      }
    }

    private void OnImagePreviewControl_Checked(object sender, RoutedEventArgs eventArgs)
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        var imagePreviewControl = sender as ImagePreviewControl;
        if (imagePreviewControl != null)
        {
          if (imagePreviewControl.IsChecked)
          {
            // Unchecks every other row so that one provider stays selected. Setting false raises
            // Unchecked, not Checked, so this does not recurse.
            foreach (ImagePreviewControl item in this.supportedWebsitesListBox.Items)
            {
              if (!object.ReferenceEquals(imagePreviewControl, item))
              {
                item.IsChecked = false;
              }
            }

            this.sourceImagePreviewControlSelected = imagePreviewControl;
          }
        }
      }
    }

    private void OnFacebookButton_Click(object sender, RoutedEventArgs e)
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        Process.Start("https://social.example/wallpapers");
      }
    }

    private void StartWallpaperPreviewThread()
    {
      // The thread is not marked as a background thread, so the process stays alive until preview
      // downloads finish, even after the window closes.
      this.backgroundDownloadThread = new Thread(this.DownloadWallpaperPreviews);
      this.backgroundDownloadThread.Start();
    }

    public void SetWallpaperFromSelected()
    {
      IList<string> imagePathList = this.DownloadImagesFromSelectedProviders(Settings.WallpaperDownloadsPath);

      // Only the first path is used. If the first download failed, its entry is empty and no
      // wallpaper is set, even when later providers succeeded.
      if(imagePathList != null && imagePathList.Count > 0 && !string.IsNullOrEmpty(imagePathList[0]))
      {
        DesktopBackground.SetWallpaper(imagePathList[0]);
      }
    }

    public void SaveFromSelected(IImageProvider imageProvider)
    {
      // Downloads every checked provider's images into the folder typed in AdvancedWindow, and
      // SaveImage creates that folder if needed.
      var customPath = this.advancedWindow.imageDirectoryTextBox.Text;
      this.DownloadImagesFromSelectedProviders(customPath);
    }

    public void SetWallpaper(IImageProvider imageProvider)
    {
      // Both steps download on the calling thread, which is the UI thread for the button and for a
      // double-click. The folder copy happens only when SaveNewPictures is on.
      this.SetWallpaperFromSelected();

      if (this.advancedWindow.SaveNewPictures)
      {
        this.SaveFromSelected(imageProvider);
      }
    }

    public void OnQuietMode()
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        // UpdateDesktopBackground is checked only here. The interactive SetWallpaper applies the
        // picture regardless of it.
        if (this.advancedWindow.UpdateDesktopBackground)
        {
          this.SetWallpaperFromSelected();
        }

        if (this.advancedWindow.SaveNewPictures)
        {
          // Saving needs a checked control, which in quiet mode comes from restored settings or
          // from the first-row selection in InitializeProviders.
          if (this.sourceImagePreviewControlSelected != null)
          {
            this.SaveFromSelected(this.sourceImagePreviewControlSelected.ImageProvider);
          }
        }
      }
    }

    /// <summary>
    /// Downloads one image into directoryPath under a name derived from its URL and provider, and
    /// returns the local path, or an empty string when no file exists afterwards. An existing file
    /// of that name is returned without downloading, so the file name doubles as a cache.
    /// </summary>
    private string SaveImage(string directoryPath, string imageProviderName, string imageUrl)
    {
      if (!Directory.Exists(directoryPath))
      {
        Directory.CreateDirectory(directoryPath);
      }

      string destinationFileName = string.Empty;

      // The extension comes from the URL before any query and defaults to .jpg, so .../view?id=1
      // has none and gets .jpg.
      string fileExtension = Path.GetExtension(imageUrl.Split('?')[0]);

      if(string.IsNullOrEmpty(fileExtension))
      {
        fileExtension = ".jpg";
      }

      string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(imageUrl);

      string invalidFileNameChars = new string(Path.GetInvalidFileNameChars());

      foreach (char invalidFileNameChar in invalidFileNameChars)
      {
        fileNameWithoutExtension = fileNameWithoutExtension.Replace(invalidFileNameChar.ToString(), "");
      }

      // With provider Bing and URL .../Foo.jpg the result is Bing_Foo.jpg. A stem that already
      // starts with Bing_, in any case, is not prefixed twice.
      string prefix = imageProviderName + "_";

      if (fileNameWithoutExtension.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
      {
        prefix = string.Empty;
      }

      destinationFileName = Path.Combine(directoryPath, prefix + fileNameWithoutExtension + fileExtension);

      if (File.Exists(destinationFileName))
      {
        return destinationFileName;
      }

      try
      {
        using (var webClient = new WebClient())
        {
          webClient.DownloadFile(imageUrl, destinationFileName);
        }
      }
      catch (Exception exception)
      {
        Log.Comment("Unable to download image from provider '" + imageProviderName + "'. Image URL: '" + imageUrl + "'. To directory '" + directoryPath + "'. " + exception.ToString());
      }

      // A failed download is logged, and the return value depends only on whether the file exists
      // afterwards.
      if (File.Exists(destinationFileName))
      {
        return destinationFileName;
      }
      return string.Empty;
    }

    /// <summary>
    /// Gathers the checked providers, then downloads each of their URLs into directoryPath with
    /// SaveImage. The result has one path per attempted URL, empty where a download failed, in
    /// list-box order and then URL order.
    /// </summary>
    private IList<string> DownloadImagesFromSelectedProviders(string directoryPath)
    {
      List<IImageProvider> imageProviderList = new List<IImageProvider>();

      foreach (ImagePreviewControl imagePreviewControl in this.supportedWebsitesListBox.Items)
      {
        bool isChecked = false;
        // The controls belong to the UI thread, so IsChecked and Url are read through
        // Dispatcher.Invoke, which lets this method run from any thread.
        imagePreviewControl.Dispatcher.Invoke(new ThreadStart(() => { isChecked = imagePreviewControl.IsChecked; }));
        if (isChecked)
        {
          string url = string.Empty;
          imagePreviewControl.Dispatcher.Invoke(new ThreadStart(() => { url = imagePreviewControl.Url; }));
          // Url is the provider's SiteName, so the lookup finds the matching provider, and a
          // missing key would throw KeyNotFoundException.
          imageProviderList.Add(this.imageProvidersHash[url]);
        }
      }

      List<string> filePaths = new List<string>();

      foreach (IImageProvider imageProvider in imageProviderList)
      {
        foreach (string imageUrl in imageProvider.ImageUrls)
        {
          var currentImageUrl = imageUrl;

          // An empty URL falls back to the value cached under the provider Name. With no cache
          // entry, the URL is skipped and adds no path.
          if(string.IsNullOrEmpty(currentImageUrl))
          {
            currentImageUrl = this.cacheServiceWrapper.GetCached(imageProvider.Name);

            if(string.IsNullOrEmpty(currentImageUrl))
            {
              continue;
            }
          }

          string filePath = this.SaveImage(directoryPath, imageProvider.Name, currentImageUrl);

          filePaths.Add(filePath);
        }
      }

      return filePaths;
    }

    /// <summary>
    /// Runs on the preview thread and downloads one preview per provider into
    /// WallpaperPreviewsPath, handling the providers in parallel.
    /// </summary>
    private void DownloadWallpaperPreviews()
    {
      using (Log.Group(MethodBase.GetCurrentMethod().Name))
      {
        Parallel.ForEach
        (this.imageProviders, imageProvider =>
            {
              // Only the first URL of each provider is previewed, and reading ImageUrls may scrape
              // the site at this point.
              string imageUrl = imageProvider.ImageUrls[0];

              if (string.IsNullOrEmpty(imageUrl))
              {
                imageUrl = this.cacheServiceWrapper.GetCached(imageProvider.Name);
              }

              if (!string.IsNullOrEmpty(imageUrl))
              {
                string filePath = this.SaveImage(Settings.WallpaperPreviewsPath, imageProvider.Name, imageUrl);
                // When the download fails, the cached value for the provider is used as the
                // preview path instead.
                if (string.IsNullOrEmpty(filePath))
                {
                  filePath = this.cacheServiceWrapper.GetCached(imageProvider.Name);
                }
                if (!string.IsNullOrEmpty(filePath))
                {
                  // The control is owned by the UI thread, so ImagePath is set through the
                  // dispatcher, which also raises PreviewImageUpdated there. The path is then
                  // cached under the provider Name as the next fallback.
                  this.Dispatcher.Invoke(new ThreadStart(() => { this.imagePreviewControlsHash[imageProvider.SiteName].ImagePath = filePath; }));
                  this.cacheServiceWrapper.Cache(imageProvider.Name, filePath);
                }
              }
              else
              {
                Log.Comment("imageUrl for provider " + imageProvider.Name + " is null or empty");
              }
            }
        );
      }
    }
  }
}
