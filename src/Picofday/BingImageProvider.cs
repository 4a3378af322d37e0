/*
 * Fetches the Bing page of three regional sites during construction, keeping one image URL per
 * site in list order.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ralvalin.Picofday
{
    class BingImageProvider : IImageProvider
    {
        static List<string> bingUrls = new List<string>(new string[] { "http://www.bing.com", "http://www.bing.co.jp", "http://www.bing.co.uk" });
        private List<string> imageUrls = new List<string>();

        public BingImageProvider()
        {
            foreach (var item in bingUrls)
            {
                // Captures the quoted text after g_img={url:. A failed fetch or a miss adds an
                // empty string, so the list always has three entries.
                imageUrls.Add(HtmlUtilities.GetImageUrl(item, new Regex("g_img\\=\\{url\\:'([^']+)'")));
            }
        }

        public IList<string> ImageUrls
        {
            get { return imageUrls; }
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
