/*
 * Finds the photo-of-the-day address by scraping one page on the first read of ImageUrls and keeps
 * it as a one-item list.
 */
using System.Collections.Generic;

namespace Ralvalin.Picturethrill
{
    public class NationalGeographicImageProvider : IImageProvider
    {
        private const string NationalGeographicUrl = @"http://photography.nationalgeographic.com/photography/photo-of-the-day";

        private List<string> imageUrls = new List<string>();

        public NationalGeographicImageProvider()
        {
        }

        public IList<string> ImageUrls
        {
            get
            {
                if (imageUrls.Count == 0 || string.IsNullOrEmpty(imageUrls[0]))
                {
                    var imageUrl = HtmlUtilities.GetImageUrl(NationalGeographicUrl, new System.Text.RegularExpressions.Regex(@"<div class=\""download_link\""\>\<a href=\""([^\""]+)"));
                    // The download-link pattern is tried first. Only when it yields nothing is the
                    // page fetched a second time, and the img src inside the primary photo block
                    // is taken instead.
                    if (string.IsNullOrEmpty(imageUrl))
                    {
                        imageUrl = HtmlUtilities.GetImageUrl(NationalGeographicUrl, new System.Text.RegularExpressions.Regex(@"\<div class\=\""primary_photo""[^\<]+\<[^\<]+\<img src=\""([^\""]+)"));
                    }

                    // If both patterns fail, the list holds an empty string, so the next read
                    // repeats both lookups.
                    imageUrls = new List<string> { imageUrl };
                }

                return imageUrls;
            }
        }

        public string Name
        {
            get { return "NationalGeographic"; }
        }

        public string SiteName
        {
            get { return NationalGeographicUrl; }
        }
    }
}
