/*
 * Picturethrill's updater runs in two stages, with all of its work done in the window constructor,
 * which closes the window before returning. Without -r it copies itself, its config and
 * Picturethrill.exe into Settings.TempPath and starts that temp copy with -r, passing on the wait
 * time, URL and debugger flags. With -r it waits for Picturethrill and any other updater instance
 * to exit, then waits for a network connection. It then gets a setup URL from the -url flag or
 * from an update service, downloads the setup, runs it silently and removes shortcuts the setup
 * created. The updateWaitTime field is shared: it is the poll interval in WaitForProcesses and the
 * whole network wait in WaitForNetwork.
 */
namespace Velvibex.PicturethrillUpdate
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using Velvibex.Picturethrill;
    using CommandLineArgumentFlag = Ralvalin.Picturethrill.CommandLineArgumentFlag;

    #endregion Using Directives

    /// <summary>
    /// Interaction logic for PicturethrillUpdateWindow.xaml
    /// </summary>
    public partial class PicturethrillUpdateWindow : Window
    {
        #region Constants and Fields

        /// <summary>
        /// The max milliseconds to wait for update.
        /// </summary>
        private const int UpdateTimeout = 3600000;

        /// <summary>
        /// The default update wait time.
        /// </summary>
        private const int UpdateWaitTimeDefault = 120000;

        /// <summary>
        /// The help requested.
        /// </summary>
        private bool helpRequested;

        /// <summary>
        /// The run update.
        /// </summary>
        private bool runUpdate;

        /// <summary>
        /// The attach debugger.
        /// </summary>
        private bool attachDebugger;

        /// <summary>
        /// The provided url.
        /// </summary>
        private string providedUrl;

        /// <summary>
        /// The update wait time.
        /// </summary>
        private int updateWaitTime = UpdateWaitTimeDefault;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PicturethrillUpdateWindow"/> class.
        /// </summary>
        public PicturethrillUpdateWindow()
        {
            // The log group is disposed only after Close and the exit message, so every entry from
            // either stage falls inside it.
            using (Log.Group("PicturethrillUpdateWindow Constructor"))
            {
                try
                {
                    this.InitializeComponent();
                    var args = new List<string>();
                    // The arguments come from Application.Current.Properties["Args"]; when that
                    // entry is missing, args stays empty, no flag is set and the constructor takes
                    // the PrepareUpdate path.
                    var passedArguments = (string[])Application.Current.Properties["Args"];
                    if (passedArguments != null)
                    {
                        args.AddRange(passedArguments);
                    }

                    var argsPrint = new StringBuilder();
                    foreach (string arg in args)
                    {
                        argsPrint.Append(arg + " ");
                    }

                    Log.Comment("CommandLine: " + Process.GetCurrentProcess().ProcessName + " " + argsPrint.ToString());

                    // -w takes a value, read as milliseconds; for example "-r -w 5000" sets
                    // runUpdate and makes updateWaitTime 5000. A non-numeric -w value makes
                    // int.Parse throw, so the catch below logs it and neither stage runs.
                    var flags = new List<CommandLineArgumentFlag>
                        {
                            new CommandLineArgumentFlag("r", () => this.runUpdate = true),
                            new CommandLineArgumentFlag("w", true, data => this.updateWaitTime = int.Parse(data)),
                            new CommandLineArgumentFlag("a", () => this.attachDebugger = true),
                            new CommandLineArgumentFlag("h", () => this.helpRequested = true),
                            new CommandLineArgumentFlag("?", () => this.helpRequested = true),
                            new CommandLineArgumentFlag("url", s => this.providedUrl = s)
                        };

                    CommandLineArgumentParser.Parse(args, flags);

                    if (this.attachDebugger)
                    {
                        // The message box blocks until it is dismissed, giving time to attach a
                        // debugger; PrepareUpdate passes -a on, so the relaunched copy shows it
                        // too.
                        MessageBox.Show("Attach to process " + Process.GetCurrentProcess().ProcessName + "(" + Process.GetCurrentProcess().Id + ")");
                    }

                    if (this.helpRequested)
                    {
                        Console.WriteLine("TODO: Help Stuff");
                    }

                    // Without -r this is the first stage, which only relaunches a temp copy; the
                    // temp copy gets -r and does the actual update.
                    if (!this.runUpdate)
                    {
                        this.PrepareUpdate();
                    }
                    else
                    {
                        this.RunUpdate();
                    }
                }
                catch (Exception ex)
                {
                    // Errors from either stage are logged and not rethrown, so the window still
                    // closes below.
                    Log.Error(ex);
                }

                this.Close();
                Log.Comment("Exit " + Process.GetCurrentProcess().ProcessName);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies executables to a temp location and executes the cutout temp binaries.
        /// </summary>
        private void PrepareUpdate()
        {
            Log.Comment("Prepare Update");
            string picturethrillUpdatePath = Assembly.GetExecutingAssembly().Location;
            // Each temp path keeps the source file name, so the temp updater runs under the same
            // process name as the installed one.
            string picturethrillUpdateTempLocation = Path.Combine(Settings.TempPath, Path.GetFileName(picturethrillUpdatePath));

            string picturethrillUpdateConfigPath = picturethrillUpdatePath + ".config";
            string picturethrillUpdateConfigTempLocation = Path.Combine(Settings.TempPath, Path.GetFileName(picturethrillUpdateConfigPath));

            string picturethrillPath = Path.Combine(Path.GetDirectoryName(picturethrillUpdatePath), "Picturethrill.exe");
            string picturethrillTempLocation = Path.Combine(Settings.TempPath, Path.GetFileName(picturethrillPath));

            Log.Comment(string.Format("Copy '{0}' to '{1}'", picturethrillUpdatePath, picturethrillUpdateTempLocation));
            // Overwrite is true, so copies left in the temp folder by an earlier run are replaced
            // and do not stop the copy.
            File.Copy(picturethrillUpdatePath, picturethrillUpdateTempLocation, true);
            Log.Comment(string.Format("Copy '{0}' to '{1}'", picturethrillPath, picturethrillTempLocation));
            File.Copy(picturethrillPath, picturethrillTempLocation, true);
            Log.Comment(string.Format("Copy '{0}' to '{1}'", picturethrillUpdateConfigPath, picturethrillUpdateConfigTempLocation));
            // The config is copied next to the temp exe because the service clients' default
            // constructors read their endpoints from the running exe's config.
            File.Copy(picturethrillUpdateConfigPath, picturethrillUpdateConfigTempLocation, true);

            // With the default wait, -url x and -a, this builds "-r -w 120000 -url x -a".
            string updateArgs = "-r -w " + this.updateWaitTime;
            if (!string.IsNullOrEmpty(this.providedUrl))
            {
                updateArgs += " -url " + this.providedUrl;
            }

            if (this.attachDebugger)
            {
                updateArgs += " -a";
            }

            Log.Comment(string.Format("Execute '{0}' {1}", picturethrillUpdateTempLocation, updateArgs));
            // Process.Start does not wait for the new process; this instance then returns to the
            // constructor and closes.
            Process.Start(picturethrillUpdateTempLocation, updateArgs);
        }

        /// <summary>
        /// Wait for Picturethrill to close for one hour. If Picturethrill is closed sooner then break, otherwise return false.
        /// </summary>
        /// <returns>False if Picturethrill is not closed within one hour.</returns>
        private bool WaitForProcesses()
        {
            // Both flags only ever go from true to false, so once a condition has been seen clear
            // it counts as met even if that process starts again later.
            var picturethrillRunning = true;
            var otherPicturethrillUpdateRunning = true;
            // The deadline is fixed before the first sleep, so that sleep counts against the hour.
            DateTime timeoutTime = DateTime.Now.AddMilliseconds(UpdateTimeout);
            Log.Comment("Sleeping " + this.updateWaitTime + " milliseconds");
            Thread.Sleep(this.updateWaitTime);
            do
            {
                if (Process.GetProcessesByName("Picturethrill").Length == 0)
                {
                    picturethrillRunning = false;
                }

                // A count of exactly one means only this process is running under that name, which
                // means no other updater instance.
                if (Process.GetProcessesByName("PicturethrillUpdate").Length == 1)
                {
                    otherPicturethrillUpdateRunning = false;
                }

                if (!picturethrillRunning && !otherPicturethrillUpdateRunning)
                {
                    return true;
                }

                Log.Comment("Picturethrill or PicturethrillUpdate is running. Sleeping " + this.updateWaitTime + " milliseconds.");
                // Each pass checks and then sleeps, and the deadline is tested only after the
                // sleep. With the default 120000 ms, checks happen about every two minutes,
                // roughly 29 times before the hour runs out.
                Thread.Sleep(this.updateWaitTime);
            }
            while (DateTime.Now < timeoutTime);

            return false;
        }

        /// <summary>
        /// The run update.
        /// </summary>
        private void RunUpdate()
        {
            // Processes are waited for before the network, and either timeout ends the run without
            // any version check or download.
            if (!this.WaitForProcesses())
            {
                Log.Comment("Timed out while waiting for processes");
                return;
            }

            if (!this.WaitForNetwork())
            {
                Log.Comment("Timed out while waiting for network");
                return;
            }

            this.RunUpdateCheckVersion();
        }

        /// <summary>
        /// Waits for network availability for two minutes
        /// </summary>
        /// <returns>If network is available in two minutes, return true, otherwise return false.</returns>
        private bool WaitForNetwork()
        {
            bool networkAvailable = false;
            // The window is updateWaitTime, not a fixed two minutes; it is two minutes only at the
            // default.
            DateTime timeout = DateTime.Now.AddMilliseconds(this.updateWaitTime);
            // The do-while always makes at least one check, even when updateWaitTime is zero or
            // negative.
            do
            {
                if (NetworkUtilities.InternetConnectionAvailable())
                {
                    networkAvailable = true;
                    break;
                }
                else
                {
                    Log.Comment("Network connection unavailable. Retry after 10 seconds.");
                    // The retry interval is a fixed 10 seconds whatever the wait time, so the
                    // default window allows about 12 checks.
                    Thread.Sleep(TimeSpan.FromSeconds(10));
                }
            }
            while (timeout > DateTime.Now);

            if (networkAvailable)
            {
                Log.Comment("Network connection available");
                return true;
            }

            Log.Comment("Network connection unavailable. Network connection timeout exceeded after 2 minutes. Stop execution.");
            return false;
        }

        /// <summary>
        /// Check if there is a new version of Picturethrill available, if there is download the new setup and update.
        /// </summary>
        private void RunUpdateCheckVersion()
        {
            Log.Comment("Initialize UpdateService");

            string setupUrl = string.Empty;
            if (!string.IsNullOrEmpty(this.providedUrl))
            {
                // A -url value bypasses both services and the version comparison, so that file is
                // downloaded and run whatever its version.
                setupUrl = this.providedUrl;
            }
            else
            {
                // usedAzureService becomes true only after GetSetupUrl returns. Any exception
                // before that point is caught and sends control to the second client, while the
                // up-to-date return leaves the method without trying it.
                bool usedAzureService = false;
                try
                {
                    Log.Comment("Using UpdateService through Azure");
                    using (var client = new UpdateServiceAzureClient())
                    {
                        var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                        // The product version string must parse as a Version; if it does not, this
                        // block falls back to the second client, which repeats the same parse
                        // outside any try.
                        var currentVersion = new Version(fileVersion.ProductVersion);
                        Log.Comment("Current Version: " + currentVersion.ToString());
                        var latestVersion = client.GetLatestVersion();
                        Log.Comment("Latest Version: " + latestVersion.ToString());

                        if (currentVersion >= latestVersion)
                        {
                            Log.Comment("Already running Latest Version, no need to update");
                            return;
                        }

                        setupUrl = client.GetSetupUrl(latestVersion);
                        usedAzureService = true;
                        Log.Comment("Using UpdateService through Azure Success");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                if (!usedAzureService)
                {
                    Log.Comment("Using UpdateService through updates.example");
                    // The fallback client has no local try, so its failures go to the
                    // constructor's catch.
                    using (var client = new UpdateServiceClient())
                    {
                        var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                        var currentVersion = new Version(fileVersion.ProductVersion);
                        Log.Comment("Current Version: " + currentVersion.ToString());
                        var latestVersion = client.GetLatestVersion();
                        Log.Comment("Latest Version: " + latestVersion.ToString());

                        if (currentVersion >= latestVersion)
                        {
                            Log.Comment("Already running Latest Version, no need to update");
                            return;
                        }

                        setupUrl = client.GetSetupUrl(latestVersion);
                    }

                    Log.Comment("Using UpdateService through updates.example Success");
                }
            }

            Log.Comment("Latest Setup URL: " + setupUrl);
            // A null or empty URL from either service ends the update with nothing downloaded.
            if (string.IsNullOrEmpty(setupUrl))
            {
                return;
            }

            // Setup Url is not null or empty
            var latestSetupLocalPath = Path.Combine(Settings.TempPath, Path.GetFileName(setupUrl));
            using (var webClient = new WebClient())
            {
                Log.Comment("Download Setup to " + latestSetupLocalPath);
                webClient.DownloadFile(setupUrl, latestSetupLocalPath);
                Log.Comment("Download Setup done");
            }

            string picturethrillStartMenuPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "Picturethrill");
            string picturethrillDesktopShortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Picturethrill.lnk");

            // Both checks are taken before the setup runs, so afterwards only a Start menu folder
            // or desktop shortcut that did not exist beforehand is removed; existing ones are
            // kept.
            bool startMenuPathExists = Directory.Exists(picturethrillStartMenuPath);
            bool desktopShortcutPathExists = File.Exists(picturethrillDesktopShortcutPath);

            this.RunUpdate(latestSetupLocalPath);

            if (!startMenuPathExists)
            {
                Log.Comment("Delete " + picturethrillStartMenuPath);
                // The recursive delete runs after the setup has finished; if the folder is not
                // there, Directory.Delete throws and the constructor's catch logs the exception.
                Directory.Delete(picturethrillStartMenuPath, true);
            }

            if (!desktopShortcutPathExists)
            {
                Log.Comment("Delete " + picturethrillDesktopShortcutPath);
                File.Delete(picturethrillDesktopShortcutPath);
            }
        }

        /// <summary>
        /// The run update.
        /// </summary>
        /// <param name="latestSetupLocalPath">
        /// The latest setup local path.
        /// </param>
        private void RunUpdate(string latestSetupLocalPath)
        {
            Log.Comment("Start " + latestSetupLocalPath + " /S");
            // The setup runs with "/S", and WaitForExit blocks the constructor until it exits; the
            // setup's exit code is not read.
            using (Process process = Process.Start(latestSetupLocalPath, "/S"))
            {
                process.WaitForExit();
            }

            Log.Comment("Finished " + latestSetupLocalPath + " /S");
        }

        #endregion
    }
}
