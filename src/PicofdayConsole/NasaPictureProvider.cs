/*
 * Saves the image linked from the NASA astronomy picture page into a folder under a random Nasa_
 * name. GetImageUrl fetches the page and returns the first href that starts with image, made
 * absolute. SavePictures returns early when nothing is found and otherwise downloads once, letting
 * web errors propagate.
 */
using System.Net;
using System.IO;
using System.Text.RegularExpressions;

namespace Ralvalin.Picofday
{
    class NasaPictureProvider
    {
        internal void SavePictures(string directoryPath)
        {
            string url = GetImageUrl(nasaUrl);
            if(string.IsNullOrEmpty(url))
            {
                return;
            }
            var fileName = string.Empty;
            // The extension is taken from the part before '?', so a query string does not end up
            // in the file name.
            var extension = Path.GetExtension(url.Split('?')[0]);
            string baseName;
            do 
            {
                baseName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
               fileName = Path.Combine(directoryPath, "Nasa_" + baseName + extension);
            } while (File.Exists(fileName));
            WebClient client = new WebClient();
            client.DownloadFile(url, fileName);
        }

        private static string GetImageUrl(string websiteUrl)
        {
            var myClient = new System.Net.WebClient();
            string content = myClient.DownloadString(websiteUrl);
            var imgRegEx = new Regex("\\<a href\\=\\\"(image[^\\\"]+)\\\"");
            if(imgRegEx.IsMatch(content))
            {
                var imageRelativeUrl = imgRegEx.Match(content).Groups[1].Value;
                // The slash is added because the captured link is relative to the apod folder.
                return websiteUrl + "/" + imageRelativeUrl;
            }
            return string.Empty;
        }
        private static string nasaUrl = "http://apod.nasa.gov/apod";
    }
}
