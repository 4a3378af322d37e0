/*
 * Holds the user's preferences and the program's folder layout. The instance settings are the last
 * directory, the selected URLs and three flags. They start at built-in defaults, and Load replaces
 * them from Settings.xml under %LOCALAPPDATA%\Ralvalin\Picturethrill when that file exists. Save
 * writes them back with the same element names, so a Save followed by a Load round-trips every
 * value. The static path properties give fixed locations under the user's temp folder and the
 * executable's folder, and most of them create their directory on every read, so callers can use
 * the returned path at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Ralvalin.Picturethrill
{
    public class Settings
    {
        public const string CompanyName = "Ralvalin";
        public const string AppName = "Picturethrill";
        public const string UpdateName = "PicturethrillUpdate";
        private const string SettingsName = "Settings.xml";

        /// <summary>
        /// Default used until Load reads a Directory element: a Picturethrill folder inside the
        /// user's My Pictures folder. Nothing here creates it.
        /// </summary>
        private string lastDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), AppName);
        private List<string> selectedUrls = new List<string>();
        /// <summary>
        /// This instance initializer can read the static appPath because static fields are set
        /// before any instance exists. The result is
        /// %LOCALAPPDATA%\Ralvalin\Picturethrill\Settings.xml.
        /// </summary>
        private string SettingsPath = Path.Combine(appPath, SettingsName);
        private bool updateDesktopBackground = true;

        /// <summary>
        /// Stores the name of the last directory a file was loaded from or saved to
        /// </summary>
        public string LastDirectory
        {
            get { return lastDirectory; }
            set
            {
                // Null and empty both become string.Empty, so the getter never returns null and
                // Save always has text to write.
                if (String.IsNullOrEmpty(value))
                {
                    lastDirectory = string.Empty;
                }
                else
                {
                    lastDirectory = value;
                }
            }
        }

        /// <summary>
        /// Set only at the end of a Load that found and parsed the file. It stays false when the
        /// file is missing or Load throws.
        /// </summary>
        private bool loaded;

        public bool Loaded
        {
            get { return loaded; }
        }

        /// <summary>
        /// Stores the last Url the user choose, or an empty list if no Url was ever selected
        /// </summary>
        public IList<string> SelectedUrls
        {
            // Returns the live list, so callers add or remove URLs on it directly and Save writes
            // whatever it then holds.
            get { return selectedUrls; }
        }

        private bool automaticUpdate = true;

        public bool UpdateDesktopBackground
        {
            get { return updateDesktopBackground; }
            set { updateDesktopBackground = value; }
        }

        private bool saveNewPictures;

        public bool SaveNewPictures
        {
            get { return saveNewPictures; }
            set { saveNewPictures = value; }
        }

        public bool AutomaticUpdate
        {
            get { return automaticUpdate; }
            set { automaticUpdate = value; }
        }

        static string appPath = Path.Combine(
                    Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"), 
            CompanyName,
            AppName);

        public static string TempPath
        {
            get
            {
                // Checked on every read so the folder is re-created if the temp directory was
                // cleared while the program runs.
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                return tempPath;
            }
        }

        /// <summary>
        /// Returns its argument so each path property can create its folder and return the path in
        /// one expression.
        /// </summary>
        private static string CreateIfNotExists(string directoryName)
        {
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            return directoryName;
        }

        /// <summary>
        /// Must stay declared above the Wallpaper path fields below. Static initializers run in
        /// text order, and those fields combine with this one, so moved below them it would still
        /// be null and Path.Combine would throw.
        /// </summary>
        static string tempPath = Path.Combine(Path.GetTempPath(),
            CompanyName,
            AppName);

        static string wallpaperPreviewsPath = Path.Combine(tempPath, "WallpaperPreviews");

        public static string WallpaperPreviewsPath
        {
            get
            {
                // prevent exceptions if user deleted temp directory in the meanwhile
                return CreateIfNotExists(wallpaperPreviewsPath);
            }
        }

        static string wallpaperDownloadsPath = Path.Combine(tempPath, "WallpaperDownloads");

        public static string WallpaperDownloadsPath
        {
            get
            {
                return CreateIfNotExists(wallpaperDownloadsPath);
            }
        }

        static string wallpaperBmpsPath = Path.Combine(tempPath, "WallpaperBmps");

        public static string WallpaperBmpsPath
        {
            get
            {
                return CreateIfNotExists(wallpaperBmpsPath);
            }
        }

        /// <summary>
        /// Directory of the running executable's main module, looked up on each read and never
        /// created. The log files and the shipped cache are located from it.
        /// </summary>
        public static string CurrentProcessDirectoryPath
        {
            get
            {
                return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            }
        }

        static string wallpaperCachePath = Path.Combine(tempPath, "WallpaperCache");
        public static string WallpaperCachePath
        {
            get
            {
                return CreateIfNotExists(wallpaperCachePath);
            }
        }

        public static string AppPath
        {
            get
            {
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }

                return appPath;
            }
        }

        public void Load()
        {
            // A missing file is not an error: the defaults stay and Loaded stays false.
            if (!File.Exists(SettingsPath))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, external references in the document, such as a DTD, are not
            // fetched while loading.
            doc.XmlResolver = null;
            doc.Load(SettingsPath);

            XmlNode settings = doc.SelectSingleNode("Settings");

            // Each read passes a value of the setting's own type as its third argument. For the
            // flags these values equal the field initializers, and Directory passes its current
            // value.
            LastDirectory = XmlUtilities.GetValue(settings, "Directory", LastDirectory);
            UpdateDesktopBackground = XmlUtilities.GetValue(settings, "UpdateDesktopBackground", true);
            SaveNewPictures = XmlUtilities.GetValue(settings, "SaveNewPictures", false);
            AutomaticUpdate = XmlUtilities.GetValue(settings, "AutomaticUpdate", true);

            // Cleared first so a second Load does not duplicate entries. The URLs come back in
            // document order, which is the order Save wrote them.
            selectedUrls.Clear();
            foreach (XmlElement selectedUrlsNode in doc.SelectNodes("Settings/SelectedUrls/SelectedUrl"))
            {
                selectedUrls.Add(selectedUrlsNode.InnerText);
            }

            loaded = true;
        }

        public void Save()
        {
            // On first run the folder may not exist, and XmlDocument.Save does not create missing
            // folders.
            string settingsDirectoryPath = Path.GetDirectoryName(SettingsPath);

            if (!Directory.Exists(settingsDirectoryPath))
            {
                Directory.CreateDirectory(settingsDirectoryPath);
            }

            XmlDocument doc = new XmlDocument();

            // The root name must match the Settings path that Load selects.
            XmlElement settings = doc.CreateElement(@"Settings");
            doc.AppendChild(settings);

            XmlUtilities.AddChild(settings, "Directory", LastDirectory);
            XmlUtilities.AddChild(settings, "UpdateDesktopBackground", UpdateDesktopBackground);
            XmlUtilities.AddChild(settings, "SaveNewPictures", SaveNewPictures);
            XmlUtilities.AddChild(settings, "AutomaticUpdate", AutomaticUpdate);
            // An empty list still writes an empty SelectedUrls element, which Load reads back as
            // an empty list.
            XmlElement selectedUrlsNode = (XmlElement)settings.AppendChild(doc.CreateElement("SelectedUrls"));

            foreach (string selectedUrl in selectedUrls)
            {
                XmlUtilities.AddChild(selectedUrlsNode, "SelectedUrl", selectedUrl);
            }

            doc.Save(SettingsPath);
        }
    }
}
