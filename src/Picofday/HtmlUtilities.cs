/*
 * Downloads a web page and pulls one image address out of it with a regular expression, returning
 * an empty string when the download fails or nothing matches.
 */
using System;
using System.Text.RegularExpressions;

namespace Ralvalin.Picofday
{
    public static class HtmlUtilities
    {
        public static string GetImageUrl(string websiteUrl, Regex urlRegex)
        {
            System.Net.WebClient wc = new System.Net.WebClient();
            string html = string.Empty;
            try
            {
                html = wc.DownloadString(websiteUrl);
            }
            catch (Exception)
            {
                return string.Empty;
            }

            if (urlRegex.IsMatch(html))
            {
                string url = urlRegex.Match(html).Groups[1].Value;
                if (url.StartsWith("http"))
                {
                    return url;
                }
                else
                {
                    string imageUrl = websiteUrl;
                    imageUrl = imageUrl.TrimEnd('/');
                    url = url.TrimStart('/');
                    imageUrl = imageUrl + "/" + url;
                    return imageUrl;
                }
            }

            return string.Empty;
        }
    }
}
