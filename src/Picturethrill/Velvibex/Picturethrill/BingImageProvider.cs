/*
 * Collects the home page image address, one per entry in bingUrls, fetched on the first read of
 * ImageUrls and cached.
 */
namespace Velvibex.Picturethrill
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    class BingImageProvider : IImageProvider
    {
        static List<string> bingUrls = new List<string>(new string[] { @"http://www.bing.com" });

        private List<string> imageUrls = new List<string>();

        public BingImageProvider()
        {
        }

        public System.Collections.Generic.IList<string> ImageUrls
        {
            get
            {
                if (imageUrls.Count == 0 || string.IsNullOrEmpty(imageUrls[0]))
                {
                    var urls = new List<string>();
                    foreach (string url in bingUrls) { urls.Add(HtmlUtilities.GetImageUrl(url, new Regex(@"g_img\=\{url\:\'([^\']+)\'"))); }
                    imageUrls = urls;
                }

                return imageUrls;
            }
        }

        public string Name
        {
            get { return @"Bing"; }
        }

        public string SiteName
        {
            get { return bingUrls[0]; }
        }
    }
}
