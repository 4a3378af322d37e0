/*
 * Holds the user's preferences and saves them as XML in the per-user local application data
 * folder, and hands out working folders under the system temp path. Load copies values from the
 * file over the field defaults, replaces the selected URL list and only then sets Loaded. Save
 * writes the same element layout that Load reads, with XmlUtilities doing the per-element text
 * conversion in both directions. The static path properties create their folder on every access if
 * it is missing, so callers can write into the returned path straight away.
 */
namespace Velvibex.Picturethrill
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;

    ///<summary>
    ///Settings
    /// </summary>
    public class Settings
    {
        ///<summary>
        ///Windows 7 Version Number
        /// </summary>
        public static readonly Version Windows7Version = new Version("6.1");

        ///<summary>
        ///CompanyName
        /// </summary>
        public const string CompanyName = "Ralvalin";

        ///<summary>
        ///AppName
        /// </summary>
        public const string AppName = "Picturethrill";

        ///<summary>
        ///UpdateName
        /// </summary>
        public const string UpdateName = "PicturethrillUpdate";

        const string SettingsName = "Settings.xml";
        /// <summary>
        /// If %LOCALAPPDATA% is undefined, ExpandEnvironmentVariables leaves the text unchanged, so
        /// the path would then be relative to the working directory.
        /// </summary>
        private static string picturethrillAppPath = Path.Combine(Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"), CompanyName,
            AppName);
        /// <summary>
        /// Static initializers run in textual order, and the four folder fields below combine this
        /// value, so it must stay above them; a null value here would make Path.Combine throw.
        /// </summary>
        private static string picturethrillTempPath = Path.Combine(Path.GetTempPath(), CompanyName, AppName);

        private static string wallpaperPreviewsPath = Path.Combine(picturethrillTempPath, "WallpaperPreviews");
        private static string wallpaperDownloadsPath = Path.Combine(picturethrillTempPath, "WallpaperDownloads");
        private static string wallpaperBmpsPath = Path.Combine(picturethrillTempPath, "WallpaperBmps");
        private static string wallpaperCachePath = Path.Combine(picturethrillTempPath, "WallpaperCache");

        //Global settings
        private string imageDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), AppName);
        private bool loaded = false;
        private List<string> selectedUrls = new List<string>();
        private bool saveNewPictures = false;
        /// <summary>
        /// Instance field built from the static app path; the folder itself is created only by
        /// Save, not here.
        /// </summary>
        private string SettingsPath = Path.Combine(picturethrillAppPath, SettingsName);
        private bool updateDesktopBackground = true;
        private bool automaticUpdate = true;

        ///<summary>
        ///ImageDirectory
        /// </summary>
        public string ImageDirectory
        {
            get { return imageDirectory; }
            set
            {
                // If no path
                if (string.IsNullOrEmpty(value))
                {
                    // Null and empty are both stored as the empty string, so the getter never
                    // returns null once this setter has run.
                    imageDirectory = string.Empty;
                    return;
                }

                imageDirectory = value;
            }
        }

        ///<summary>
        ///Loaded
        /// </summary>
        public bool Loaded
        {
            get { return loaded; }
        }

        ///<summary>
        ///SelectedUrls
        /// </summary>
        public IList<string> SelectedUrls
        {
            get
            {
                // Returns the live list rather than a copy, so caller edits are written by Save
                // and discarded by the Clear in Load.
                return selectedUrls;
            }
        }

        ///<summary>
        ///UpdateDesktopBackground
        /// </summary>
        public bool UpdateDesktopBackground
        {
            get { return updateDesktopBackground; }
            set { updateDesktopBackground = value; }
        }

        ///<summary>
        ///SaveNewPictures
        /// </summary>
        public bool SaveNewPictures
        {
            get { return saveNewPictures; }
            set { saveNewPictures = value; }
        }

        ///<summary>
        ///AutomaticUpdate
        /// </summary>
        public bool AutomaticUpdate
        {
           get { return automaticUpdate; }
           set { automaticUpdate = value; }
        }

        ///<summary>
        ///TempPath
        /// </summary>
        public static string TempPath
        {
            get
            {
                if (!Directory.Exists(picturethrillTempPath))
                {
                    // CreateDirectory also creates missing parent folders, here the company folder
                    // under temp.
                    Directory.CreateDirectory(picturethrillTempPath);
                }

                return picturethrillTempPath;
            }
        }

        /// <summary>
        /// Returns its argument unchanged so that each path getter can check, create and return the
        /// folder in one expression.
        /// </summary>
        private static string CreateIfNotExists(string directoryName)
        {
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            return directoryName;
        }

        ///<summary>
        ///WallpaperPreviewsPath
        /// </summary>
        ///<value>
        ///string
        ///</value>
        public static string WallpaperPreviewsPath
        {
            get
            {
                return CreateIfNotExists(wallpaperPreviewsPath);
            }
        }

        ///<summary>
        ///WallpaperDownloadsPath
        /// </summary>
        ///<value>
        ///string
        ///</value>
        public static string WallpaperDownloadsPath
        {
            get
            {
                return CreateIfNotExists(wallpaperDownloadsPath);
            }
        }

        ///<summary>
        ///WallpaperBmpsPath
        /// </summary>
        ///<value>
        ///string
        ///</value>
        public static string WallpaperBmpsPath
        {
            get
            {
                return CreateIfNotExists(wallpaperBmpsPath);
            }
        }

        ///<summary>
        ///CurrentProcessDirectoryPath
        /// </summary>
        public static string CurrentProcessDirectoryPath
        {
            // Directory of the running executable's main module, which is not necessarily the
            // current working directory.
            get { return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName); }
        }

        ///<summary>
        ///WallpaperCachePath
        /// </summary>
        ///<value>
        ///string
        ///</value>
        public static string WallpaperCachePath
        {
            get
            {
                return CreateIfNotExists(wallpaperCachePath);
            }
        }

        ///<summary>
        ///AppPath
        /// </summary>
        public static string AppPath
        {
            get
            {
                if (!Directory.Exists(picturethrillAppPath))
                {
                    Directory.CreateDirectory(picturethrillAppPath);
                }

                return picturethrillAppPath;
            }
        }

        ///<summary>
        ///Load
        /// </summary>
        public void Load()
        {
            // With no file, all fields keep their initializer defaults and Loaded stays false.
            if (!File.Exists(SettingsPath)) { return; }

            //Open document
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the parser from fetching external DTDs or entities referenced
            // by the file.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(SettingsPath);
            // Matches only a root element named Settings; the reads below assume it exists.
            XmlNode xmlNode = xmlDoc.SelectSingleNode("Settings");

            //Get Directory
            this.ImageDirectory = XmlUtilities.GetValue(xmlNode, "Directory", ImageDirectory);

            //UpdateDesktopBackground
            this.UpdateDesktopBackground = XmlUtilities.GetValue(xmlNode, "UpdateDesktopBackground", true);

            //SaveNewPictures
            this.SaveNewPictures = XmlUtilities.GetValue(xmlNode, "SaveNewPictures", false);

            //AutomaticUpdate
            this.AutomaticUpdate = XmlUtilities.GetValue(xmlNode, "AutomaticUpdate", true);

            //Selected URLs
            this.selectedUrls.Clear();
            // URLs are added in document order; duplicates are kept as they appear.
            foreach (XmlElement urlElement in xmlDoc.SelectNodes("Settings/SelectedUrls/SelectedUrl"))
            {
                this.selectedUrls.Add(urlElement.InnerText);
            }

            // Set last, so if parsing throws part way Loaded stays false even though some
            // properties may already have been overwritten.
            loaded = true;
        }

        ///<summary>
        ///Save
        /// </summary>
        public void Save()
        {
            using (Log.Group())
            {
                //Create directory if not exists
                string directory = Path.GetDirectoryName(SettingsPath);
                // XmlDocument.Save does not create folders, so the settings folder must exist
                // first.
                if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }

                XmlDocument xmlDoc = new XmlDocument();

                //Create root
                XmlElement xmlSettings = xmlDoc.CreateElement("Settings");
                xmlDoc.AppendChild(xmlSettings);

                //Save Directory
                XmlUtilities.AddChild(xmlSettings, "Directory", ImageDirectory);

                //UpdateDesktopBackground
                XmlUtilities.AddChild(xmlSettings, "UpdateDesktopBackground", UpdateDesktopBackground);

                //SaveNewPictures
                XmlUtilities.AddChild(xmlSettings, "SaveNewPictures", SaveNewPictures);

                //AutomaticUpdate
                XmlUtilities.AddChild(xmlSettings, "AutomaticUpdate", AutomaticUpdate);

                //Save Selected URLs
                XmlElement urlsElement = xmlDoc.CreateElement("SelectedUrls");
                xmlSettings.AppendChild(urlsElement);
                foreach (string selectedUrl in selectedUrls)
                {
                    XmlUtilities.AddChild(urlsElement, "SelectedUrl", selectedUrl);
                }

                // Replaces any existing settings file completely; nothing from the old file is
                // merged.
                xmlDoc.Save(SettingsPath);
                Log.Comment(@"Settings saved to: " + SettingsPath);
            }
        }
    }
}
