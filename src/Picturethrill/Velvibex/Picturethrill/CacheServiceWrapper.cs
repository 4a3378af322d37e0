/*
 * Combines two CacheService instances. One covers images installed beside the executable; the
 * other covers images downloaded since, recorded under the temp path and kept in the wallpaper
 * cache path. New files go only to the latest cache, lookups try it first and fall back to the
 * installed one, and only the latest cache is saved and pruned. Load must be called before the
 * other methods, because it sets each cache's folder.
 */
namespace Velvibex.Picturethrill
{
	using System.IO;

	internal class CacheServiceWrapper
	{
		#region Fields

		private CacheService installedCache = new CacheService();
		private CacheService latestCache = new CacheService();
		private string latestCacheFileName = Path.Combine (Settings.TempPath, "WallpapersCache.xml");
		private string installedCacheFileName = Path.Combine (Settings.CurrentProcessDirectoryPath, "InstalledCache.xml");

		#endregion

		public void Cache (string providerName, string fileName)
		{
			this.latestCache.Cache (providerName, fileName);
		}

		internal string GetCached (string providerName)
		{
			string cachedFileName = string.Empty;
			// A provider whose latest entry still exists on disk wins. For example, if both caches
			// list a file for Nature and the downloaded one exists, the installed file is not
			// returned.
			cachedFileName = this.latestCache.GetCached(providerName);

			if (string.IsNullOrEmpty(cachedFileName))
			{
				cachedFileName = this.installedCache.GetCached(providerName);
			}

			return cachedFileName;
		}

		public void Load ()
		{
			this.installedCache.Load (this.installedCacheFileName, Path.Combine(Settings.CurrentProcessDirectoryPath, "InstalledCache")); 
			this.latestCache.Load (this.latestCacheFileName, Settings.WallpaperCachePath); 
		}

		public void Save ()
		{
			// Only bother saving the latest cache, since the default one will be in the installed location
			this.latestCache.Save (this.latestCacheFileName);
		}

		public void RemoveNonCached ()
		{
			this.latestCache.RemoveNonCached ();
		}
   }
}
