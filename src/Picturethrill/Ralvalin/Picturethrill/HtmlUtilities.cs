/*
 * Fetches a web page and extracts an image address from it with a caller-supplied regex, returning
 * an empty string when the download fails or nothing matches.
 */
using System;
using System.Net;

namespace Ralvalin.Picturethrill
{
    public static class HtmlUtilities
    {
        public static string GetImageUrl(string websiteUrl, System.Text.RegularExpressions.Regex urlRegex)
        {
            var webClient = new WebClient();

            var websiteContents = string.Empty;
            try
            {
                websiteContents = webClient.DownloadString(websiteUrl);
            }
            catch (Exception)
            {
                // I/O: internet not availible, or 
                // WinWeb: Site not found
                return string.Empty;
            }

            if (urlRegex.IsMatch(websiteContents))
            {
                var url = urlRegex.Match(websiteContents).Groups[1].Value;
                if (url.StartsWith("http"))
                {
                    return url;
                }
                else
                {
                    var fullUrl = websiteUrl;
                    fullUrl = fullUrl.TrimEnd('/');
                    url = url.TrimStart('/');
                    fullUrl = fullUrl + "/" + url;
                    return fullUrl;
                }
            }

            return string.Empty;
        }
    }
}
