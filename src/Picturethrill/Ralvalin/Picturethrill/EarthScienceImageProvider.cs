/*
 * Supplies one image URL scraped from the EPOD home page, namely the first absolute link into that
 * site that matches the pattern below, and keeps it for later reads.
 */
using System.Collections.Generic;

namespace Ralvalin.Picturethrill
{
    internal class EarthScienceImageProvider : IImageProvider
    {
        private static string epodUrl = @"http://epod.usra.edu";

        private List<string> imageUrls = new List<string>();

        public EarthScienceImageProvider()
        {
        }

        public IList<string> ImageUrls
        {
            get
            {
                // An empty result is not kept, so the next read of ImageUrls scrapes the page
                // again.
                if (imageUrls.Count == 0 || string.IsNullOrEmpty(imageUrls[0]))
                {
                    var imageUrl = HtmlUtilities.GetImageUrl(epodUrl, new System.Text.RegularExpressions.Regex(@"\<a .*href\=\""(http\:\/\/epod\.usra\.edu\/\.\w\/[^\""]+)\"""));
                    imageUrls = new List<string> { imageUrl };
                }

                return imageUrls;
            }
        }

        public string Name
        {
            get { return "EarthScience"; }
        }

        public string SiteName
        {
            get { return epodUrl; }
        }
    }
}
