/*
 * Finds the picture of the day on two Bing home pages and saves each one in a folder. SavePictures
 * goes through the site list in order, asks GetImageUrl for each page's image address, and
 * downloads any non-empty result to a new file named Bing_ plus a random name and the URL's
 * extension.
 */
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;

namespace Ralvalin.PicOfDay
{
    class BingPictureProvider
    {
        private static string[] bingUrls = new string[] { "http://www.bing.com", "http://www.bing.co.jp" };

        internal void SavePictures(string directoryPath)
        {
            foreach (var bingUrl in bingUrls)
            {
                string imageUrl = GetImageUrl(bingUrl);
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    string value = string.Empty;
                    string extension = Path.GetExtension(imageUrl.Split('?')[0]);
                    // Random names are drawn until one is not already taken, so an existing file
                    // is not overwritten. The extension is taken from the URL before any query,
                    // for example ".jpg", and may be empty.
                    do
                    {
                        var filename = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                        value = Path.Combine(directoryPath, "Bing_" + filename + extension);
                    }
                    while (File.Exists(value));

                    var imageWebClient = new WebClient();
                    imageWebClient.DownloadFile(imageUrl, value);
                }
            }
        }

        private static string GetImageUrl(string websiteUrl)
        {
            WebClient webClient = new WebClient();
            string websiteHtml = webClient.DownloadString(websiteUrl);
            Regex regex = new Regex(@"g_img\=\{url\:\'([^\']+)\'");
            if (regex.IsMatch(websiteHtml))
            {
                string imageUrl = regex.Match(websiteHtml).Groups[1].Value;
                return websiteUrl + imageUrl;
            }

            return string.Empty;
        }
    }
}
