/*
 * Supplies a single picture URL for the Nature source, found in the site's page by a pattern.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ralvalin.Picturethrill

{
    /// <summary>
    /// Gets the every day picture from nature (http://www.naturepicoftheday.com/)
    /// </summary>
    class NatureImageProvider : IImageProvider
    {
        static string siteUrl = "http://www.naturepicoftheday.com";

        List<string> imageUrls = new List<string>();

        public IList<string> ImageUrls
        {
            get
            {
                // Looked up once and then reused. The regex captures the href of a link whose text
                // is (full). A lookup that found no address is retried on the next read.
                if (imageUrls.Count == 0 || string.IsNullOrEmpty(imageUrls[0]))
                {
                    imageUrls = new List<string> { HtmlUtilities.GetImageUrl(siteUrl, new Regex(@"\<a href\=([^\>]+)\>\(full\)\<\/a\>")) };
                }

                return imageUrls;
            }
        }

        public string Name
        {
            get { return "Nature"; }
        }

        public string SiteName
        {
            get { return siteUrl; }
        }
    }
}
