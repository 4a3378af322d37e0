/*
 * Maps each image provider name to the path of its cached image file inside one cache folder, and
 * persists that map as a small XML file. Load must run first, because it sets the folder that
 * Cache and RemoveNonCached use; it then fills the map from the XML when that file exists. Cache
 * copies a downloaded file into the folder and records it, and GetCached returns a recorded path
 * only while that file is still on disk. Save writes the map back, and RemoveNonCached deletes
 * every file in the folder that no provider points to.
 */
namespace Velvibex.Picturethrill
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Xml;

	internal class CacheService
	{
		/// <summary>
		/// provider (ie NatureImageProvider) => local file location
		/// </summary>
		private Dictionary<string, string> imageCacheHash = new Dictionary<string, string>();
		private const string CachedImagesNodeName = "CachedImages";
		private const string CachedImageNodeName = "CachedImage";
		private const string ProviderNameNodeName = "ProviderName";
		private string imageCacheFolder;

		#region Methods

		public void Cache (string providerName, string fileName)
		{
			// Copy to cache dir, then store file location with provider name
			string destinationFileName = Path.Combine (this.imageCacheFolder, Path.GetFileName (fileName));

			try
			{
				// Overwrite is on, so a newer download with the same file name replaces the old
				// copy. An IOException is only logged and the map is still pointed at the
				// destination, which GetCached then skips if the file is not there.
				File.Copy(fileName, destinationFileName, true);
			}
			catch (IOException e)
			{
				Log.Comment ("Cache File Copy " + fileName + " " + destinationFileName + "\nException: " + e.ToString ()); 
			}

			// There is one entry per provider: caching again under the same name replaces the
			// earlier path, and RemoveNonCached then treats the old file as unreferenced.
			this.imageCacheHash[providerName] = destinationFileName;
		}

		public string GetCached (string providerName)
		{
			Debug.Assert (!string.IsNullOrEmpty (providerName));

			// Check if we have a cached file by provider name
			if (this.imageCacheHash.ContainsKey (providerName))
			{
				string cachedFileName = this.imageCacheHash[providerName];
				if (File.Exists (cachedFileName))
				{
					return cachedFileName;
				}
			}

			// An empty string rather than null signals a miss, which callers test with
			// IsNullOrEmpty.
			return string.Empty;
		}

		#region Loading/Saving
		public void Load (string configFile, string imageCacheFolderInit)
		{
			this.imageCacheFolder = imageCacheFolderInit;

			// A missing config file leaves the map as it was, empty on first use. An existing file
			// clears the map and rebuilds it from disk.
			if (File.Exists(configFile))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(configFile);
				XmlNode cachedImagesNode = doc.SelectSingleNode(CachedImagesNodeName);
				this.imageCacheHash.Clear();
				foreach (XmlElement cachedImageNode in cachedImagesNode.SelectNodes(CachedImageNodeName))
				{
					// Expects a CachedImages root holding CachedImage elements, each with a
					// ProviderName attribute and the file path as text, as Save writes them. A
					// repeated provider name keeps the last path read.
					string providerName = cachedImageNode.GetAttribute(ProviderNameNodeName);
					string filename = cachedImageNode.InnerText;
					this.imageCacheHash[providerName] = filename;
				}
			}
		}

		public void Save (string configFile)
		{
			using (Log.Group ())
			{
				XmlDocument doc = new XmlDocument();

				XmlElement cachedImagesNode = doc.CreateElement(CachedImagesNodeName);
				doc.AppendChild(cachedImagesNode);

				foreach (string providerName in this.imageCacheHash.Keys)
				{
					XmlElement cachedImageNode = cachedImagesNode.OwnerDocument.CreateElement(CachedImageNodeName);
					cachedImageNode.SetAttribute(ProviderNameNodeName, providerName);
					cachedImageNode.InnerText = this.imageCacheHash[providerName];

					cachedImagesNode.AppendChild(cachedImageNode);
				}

				// The whole file is rewritten from the current map each time.
				doc.Save(configFile);

				Log.Comment ("Cache saved to: " + configFile);
			}
		}
		#endregion

		internal void RemoveNonCached ()
		{
			using (Log.Group ())
			{
				// Stored paths are compared with FileInfo.FullName without regard to case, so
				// Photo.JPG in the map protects photo.jpg on disk. A file is protected only when
				// its stored path was built from a full folder path.
				HashSet<string> stuffToKeep = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

				foreach (string cachedFileName in this.imageCacheHash.Values)
				{
					if (!stuffToKeep.Contains (cachedFileName))
					{
						stuffToKeep.Add (cachedFileName);
					}
				}

				if (Directory.Exists (this.imageCacheFolder))
				{
					DirectoryInfo cacheDir = new DirectoryInfo (this.imageCacheFolder);

					foreach (FileInfo fileInfo in cacheDir.GetFiles ())
					{
						// If the file wasn't in the cache info
						if (!stuffToKeep.Contains (fileInfo.FullName))
						{
							// Remove it
							Log.Comment ("Deleting file: " + fileInfo.FullName);
							fileInfo.Delete ();
						}
					}
				}
			}
		}

		#endregion
	}
}
