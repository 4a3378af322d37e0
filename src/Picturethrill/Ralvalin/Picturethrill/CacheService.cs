/*
 * Keeps one picture file per provider name, copied into a cache folder, and persists that map as
 * XML. The XML holds CachedImage elements with a ProviderName attribute. Load must run first,
 * because it sets the folder that Cache copies into and that RemoveNonCached prunes. A later Cache
 * for the same provider replaces its entry. Save writes the current map, and RemoveNonCached
 * deletes every file in the folder that the map no longer points to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Ralvalin.Picturethrill
{
    class CacheService
    {
        const string CachedImagesNodeName = "CachedImages";
        const string CachedImageNodeName = "CachedImage";
        const string ProviderNameNodeName = "ProviderName";

        string imageCacheFolder;

        Dictionary<string, string> imageCacheHash = new Dictionary<string, string>();

        public void Cache(string providerName, string fileName)
        {
            string cachedFileName = Path.Combine(imageCacheFolder, Path.GetFileName(fileName));

            try
            {
                // An existing file of the same name is overwritten. On an IOException the failure
                // is only logged and the entry is still recorded below. GetCached then returns an
                // older file of that name, or nothing if none exists.
                File.Copy(fileName, cachedFileName, true);
            }
            catch (IOException exception)
            {
                Log.Comment("Cache File Copy " + fileName + " " + cachedFileName + "\nException: " + exception.ToString());
            }

            imageCacheHash[providerName] = cachedFileName;
        }

        public string GetCached(string providerName)
        {
            // An unknown provider and a recorded file that has since vanished both give
            // string.Empty, never null.
            if (imageCacheHash.ContainsKey(providerName))
            {
                string cachedFileName = imageCacheHash[providerName];

                if (File.Exists(cachedFileName))
                {
                    return cachedFileName;
                }
            }

            return string.Empty;
        }

        public void Load(string configFile, string imageCacheFolderInit)
        {
            imageCacheFolder = imageCacheFolderInit;

            if (File.Exists(configFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(configFile);

                XmlNode cachedImagesNode = doc.SelectSingleNode(CachedImagesNodeName);

                // Cleared only when the config file exists, so a missing file keeps the entries
                // already held. When a provider name repeats, its last element wins.
                imageCacheHash.Clear();

                foreach (XmlElement cachedImageNode in cachedImagesNode.SelectNodes(CachedImageNodeName))
                {
                    string providerName = cachedImageNode.GetAttribute(ProviderNameNodeName);
                    string cachedFileName = cachedImageNode.InnerText;
                    imageCacheHash[providerName] = cachedFileName;
                }
            }
        }

        public void Save(string configFile)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement cachedImagesNode = doc.CreateElement(CachedImagesNodeName);
            doc.AppendChild(cachedImagesNode);

            foreach (string providerName in imageCacheHash.Keys)
            {
                XmlElement cachedImageNode = cachedImagesNode.OwnerDocument.CreateElement(CachedImageNodeName);
                cachedImageNode.SetAttribute(ProviderNameNodeName, providerName);
                cachedImageNode.InnerText = imageCacheHash[providerName];
                cachedImagesNode.AppendChild(cachedImageNode);
            }

            doc.Save(configFile);
        }

        internal void RemoveNonCached()
        {
            HashSet<string> cachedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Windows paths ignore case, so the comparison does too. Matching is on full paths, so
            // an entry only protects its file if it is stored in the same form FileInfo.FullName
            // reports.
            foreach (string cachedFileName in imageCacheHash.Values)
            {
                if (!cachedFiles.Contains(cachedFileName))
                {
                    cachedFiles.Add(cachedFileName);
                }
            }

            if (Directory.Exists(imageCacheFolder))
            {
                DirectoryInfo cacheDirectory = new DirectoryInfo(imageCacheFolder);

                foreach (FileInfo file in cacheDirectory.GetFiles())
                {
                    // Example: the map holds a.jpg for one provider and the folder contains a.jpg
                    // and b.jpg, so only b.jpg is deleted. Subfolders are left alone.
                    if (!cachedFiles.Contains(file.FullName))
                    {
                        file.Delete();
                    }
                }
            }
        }
    }
}
