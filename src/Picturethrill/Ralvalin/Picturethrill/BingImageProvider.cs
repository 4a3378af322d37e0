/*
 * Supplies the current background URL from the Bing home page, scraped with the g_img pattern
 * through HtmlUtilities and kept in imageUrls. Name is the label and cache key that MainWindow
 * uses, and SiteName is the key for its provider and preview lookups.
 */
using System.Collections.Generic;

namespace Ralvalin.Picturethrill
{
    internal class BingImageProvider : IImageProvider
    {
        private List<string> imageUrls = new List<string>();
        private static List<string> bingUrls = new List<string>() { @"http://www.bing.com" };

        public BingImageProvider()
        {
        }

        public IList<string> ImageUrls
        {
            get
            {
                // Fetches again whenever the list is empty or its first URL is empty, so a failed
                // scrape is retried on the next read.
                if (imageUrls.Count == 0 || string.IsNullOrEmpty(imageUrls[0]))
                {
                    var urls = new List<string>();
                    foreach (var bingUrl in bingUrls)
                    {
                        urls.Add(HtmlUtilities.GetImageUrl(bingUrl, new System.Text.RegularExpressions.Regex(@"g_img\=\{url\:\'([^\']+)\'")));
                    }

                    imageUrls = urls;
                }

                return imageUrls;
            }
        }

        public string Name
        {
            get { return "Bing"; }
        }

        public string SiteName
        {
            get { return bingUrls[0]; }
        }
    }
}
