/*
 * Downloads the picture linked from the NASA astronomy picture page into a given folder.
 * SavePictures has GetImageUrl scrape the page for the first image link, then picks an unused
 * random file name with the URL's extension and downloads to it. A page without a link ends the
 * call quietly, while network errors reach the caller.
 */
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;

namespace Ralvalin.PicOfDay
{
    class NasaPictureProvider
    {
        private static string nasaUrl = "http://apod.nasa.gov/apod";

        internal void SavePictures(string directoryPath)
        {
            string imageUrl = GetImageUrl(nasaUrl);
            if (string.IsNullOrEmpty(imageUrl))
                return;

            string value = string.Empty;
            // Splitting at '?' drops any query string, so ".../m31.jpg?x=1" gives ".jpg".
            string extension = Path.GetExtension(imageUrl.Split('?')[0]);
            do
            {
                // Only the random eight-character stem is kept, giving names such as
                // Nasa_abcdefgh.jpg, and the loop draws again while that file exists.
                var filename = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                value = Path.Combine(directoryPath, "Nasa_" + filename + extension);
            }
            while (File.Exists(value));

            WebClient imageWebClient = new WebClient();
            imageWebClient.DownloadFile(imageUrl, value);
        }

        private static string GetImageUrl(string websiteUrl)
        {
            WebClient webClient = new WebClient();
            string websiteHtml = webClient.DownloadString(websiteUrl);
            Regex regex = new Regex(@"\<a href\=\""(image[^\""]+)\""");
            if (regex.IsMatch(websiteHtml))
            {
                string imageUrl = regex.Match(websiteHtml).Groups[1].Value;
                // The capture is relative, so image/x.jpg is appended after websiteUrl and a
                // slash.
                return websiteUrl + "/" + imageUrl;
            }

            return string.Empty;
        }
    }
}
