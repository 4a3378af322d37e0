/*
 * Downloads the current background image from each of two Bing home pages into a folder. For every
 * host, SavePictures asks GetImageUrl to pull the g_img url out of the page HTML, then saves the
 * image under a new random Bing_ name. Hosts without a match are skipped, and a network error
 * stops the loop and reaches the caller.
 */
using System.Net;
using System.IO;
using System.Text.RegularExpressions;

namespace Ralvalin.Picofday
{
    class BingPictureProvider
    {
        internal void SavePictures(string directoryPath)
        {
            foreach (string bingUrl in bingUrls)
            {
                var imageUrl = GetImageUrl(bingUrl);
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    var fileName = string.Empty;
                    // The extension is read from the URL before any query, and the random stem is
                    // drawn again while a file of that name exists, so the second host's image
                    // does not overwrite the first one.
                    var extension = Path.GetExtension(imageUrl.Split('?')[0]);
                    string baseName;
                    do
                    {
                        baseName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                        fileName = Path.Combine(directoryPath, "Bing_" + baseName + extension);
                    } while (File.Exists(fileName));
                    WebClient client = new WebClient();
                    client.DownloadFile(imageUrl, fileName);
                }
            }
        }

        private static string GetImageUrl(string websiteUrl)
        {
            var myClient = new System.Net.WebClient();
            string content = myClient.DownloadString(websiteUrl);
            var imgRegEx = new Regex("g_img\\=\\{url\\:\\'([^\\']+)\\'");
            if (imgRegEx.IsMatch(content))
            {
                var imageRelativeUrl = imgRegEx.Match(content).Groups[1].Value;
                // No slash is inserted, so the captured path must begin with '/' to join the host
                // correctly.
                return websiteUrl + imageRelativeUrl;
            }
            return string.Empty;
        }
        private static string[] bingUrls = { "http://www.bing.com", "http://www.bing.co.jp" };
    }
}
