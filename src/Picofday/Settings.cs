/*
 * Holds the user's picture folder, daily-download and desktop-background flags, and chosen URLs,
 * and moves them to and from an XML file under the local application data folder. Load reads the
 * file back into the fields and leaves the defaults in place when the file is absent. Save
 * rebuilds the whole file from the current values. The element names written by Save are the ones
 * Load queries, so renaming one side loses that setting on the next load. Loaded turns true only
 * after a Load runs to the end.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Ralvalin.Picofday
{
    public class Settings
    {
        private string lastDirectory = string.Empty;
        public string LastDirectory 
        {
            get { return lastDirectory; }
            // Null and empty both store string.Empty, so LastDirectory never returns null and Save
            // never writes a null element text.
            set 
            {
                if (string.IsNullOrEmpty(value))
                {
                    lastDirectory = string.Empty;
                }
                else
                {
                    lastDirectory = value; 
                }
            }
        }
        private bool loaded = false;
        public bool Loaded
        {
            get { return loaded; }
        }
        /// <summary>
        /// The list itself is exposed, so callers edit it in place. Load clears and refills this
        /// same instance, and duplicates are kept.
        /// </summary>
        List<string> selectedUrls = new List<string>();
        public IList<string> SelectedUrls
        {
            get { return selectedUrls; }
        }

        /// <summary>
        /// Expanded once when the object is built, which gives a per-user path.
        /// </summary>
        private string SettingsPath = Environment.ExpandEnvironmentVariables(@"%LOCALAPPDATA%\Ralvalin\Picofday\Settings.xml");

        private bool downloadDaily = true;
        public bool DownloadDaily
        {
            get { return downloadDaily; }
            set { downloadDaily = value; }
        }

        private bool updateDesktopBackground = true;
        public bool UpdateDesktopBackground
        {
            get { return updateDesktopBackground; }
            set { updateDesktopBackground = value; }
        }

        public void Load()
        {
            // With no file, nothing changes: the fields keep their initial or earlier values and
            // Loaded stays false.
            if (!System.IO.File.Exists(SettingsPath))
            {
                return;
            }

            XmlDocument xDoc = new XmlDocument();
            // A null resolver keeps the loader from fetching external DTDs or entities named in
            // the file.
            xDoc.XmlResolver = null;
            xDoc.Load(SettingsPath);
            var directoryElement = xDoc.SelectSingleNode("Settings/Directory") as XmlElement;
            LastDirectory = directoryElement.InnerText;

            // Reset to true first, so a file that lacks the element yields true rather than a
            // value left from an earlier load. bool.Parse accepts the "True"/"False" text that
            // Save writes, ignoring case.
            DownloadDaily = true;
            var downloadDailyElement = xDoc.SelectSingleNode("Settings/DownloadDaily") as XmlElement;
            if (downloadDailyElement != null)
            {
                DownloadDaily = bool.Parse(downloadDailyElement.InnerText);
            }

            UpdateDesktopBackground = true;
            var updateDesktopBackgroundElement = xDoc.SelectSingleNode("Settings/UpdateDesktopBackground") as XmlElement;
            if (updateDesktopBackgroundElement != null)
            {
                UpdateDesktopBackground = bool.Parse(updateDesktopBackgroundElement.InnerText);
            }

            selectedUrls.Clear();
            var selectedUrlElements = xDoc.SelectNodes("Settings/SelectedUrls/SelectedUrl");
            foreach (XmlElement selectedElement in selectedUrlElements)
            {
                selectedUrls.Add(selectedElement.InnerText);
            }

            loaded = true;
        }

        public void Save()
        {
            // The folder may not exist on first run, and xDoc.Save would fail without it.
            string dir = System.IO.Path.GetDirectoryName(SettingsPath);
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            XmlDocument xDoc = new XmlDocument();
            XmlElement rootElement = xDoc.CreateElement("Settings");
            xDoc.AppendChild(rootElement);
            XmlElement element = xDoc.CreateElement("Directory");
            element.InnerText = LastDirectory;
            rootElement.AppendChild(element);
            XmlElement downloadDailyElement = xDoc.CreateElement("DownloadDaily");
            downloadDailyElement.InnerText = DownloadDaily.ToString();
            rootElement.AppendChild(downloadDailyElement);
            XmlElement updateDesktopBackgroundElement = xDoc.CreateElement("UpdateDesktopBackground");
            updateDesktopBackgroundElement.InnerText = UpdateDesktopBackground.ToString();
            rootElement.AppendChild(updateDesktopBackgroundElement);

            XmlElement selectedUrlsElement = xDoc.CreateElement("SelectedUrls");
            rootElement.AppendChild(selectedUrlsElement);
            foreach (var item in selectedUrls)
            {
                XmlElement selectedUrlElement = xDoc.CreateElement("SelectedUrl");
                selectedUrlElement.InnerText = item;
                selectedUrlsElement.AppendChild(selectedUrlElement);
            }
            // Overwrites any existing file in full.
            xDoc.Save(SettingsPath);
        }
    }
}
