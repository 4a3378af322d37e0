/*
 * Combines two caches. One is shipped beside the executable and is only read. The other lives in
 * the temp folder, takes new pictures, and is saved and pruned. Lookups prefer the temp cache.
 */
using System.IO;

namespace Ralvalin.Picturethrill
{
    class CacheServiceWrapper
    {
        string installedCacheFileName = Path.Combine(Settings.CurrentProcessDirectoryPath, "InstalledCache.xml");
        CacheService installedCache = new CacheService();

        string latestCacheFileName = Path.Combine(Settings.TempPath, "WallpapersCache.xml");
        CacheService latestCache = new CacheService();

        public void Cache(string providerName, string fileName)
        {
            latestCache.Cache(providerName, fileName);
        }

        internal string GetCached(string providerName)
        {
            // Example: if the temp cache has no existing file for a provider, the shipped file is
            // returned. If neither cache has one, the result is string.Empty.
            string cachedFileName = latestCache.GetCached(providerName);

            if (string.IsNullOrEmpty(cachedFileName))
            {
                cachedFileName = installedCache.GetCached(providerName);
            }

            return cachedFileName;
        }

        /// <summary>
        /// Must be called before Cache or RemoveNonCached, because it sets each cache's folder.
        /// </summary>
        public void Load()
        {
            installedCache.Load(installedCacheFileName, Path.Combine(Settings.CurrentProcessDirectoryPath, "InstalledCache"));
            latestCache.Load(latestCacheFileName, Settings.WallpaperCachePath);
        }

        public void Save()
        {
            latestCache.Save(latestCacheFileName);
        }

        public void RemoveNonCached()
        {
            latestCache.RemoveNonCached();
        }
    }
}
