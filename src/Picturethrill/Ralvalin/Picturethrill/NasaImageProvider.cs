/*
 * Scrapes one page for the day's picture address, downloaded on the first read of ImageUrls and
 * kept as a one-item list.
 */
using System.Collections.Generic;

namespace Ralvalin.Picturethrill
{
    internal class NasaImageProvider : IImageProvider
    {
        private static string nasaUrl = @"http://apod.nasa.gov/apod";

        private List<string> imageUrls = new List<string>();

        public NasaImageProvider()
        {
        }

        public IList<string> ImageUrls
        {
            get
            {
                if (imageUrls.Count == 0 || string.IsNullOrEmpty(imageUrls[0]))
                {
                    imageUrls = new List<string> { HtmlUtilities.GetImageUrl(nasaUrl, new System.Text.RegularExpressions.Regex(@"\<a href\=\""(image[^\""]+)\""")) };
                }

                return imageUrls;
            }
        }

        public string Name
        {
            get { return "Nasa"; }
        }

        public string SiteName
        {
            get { return nasaUrl; }
        }
    }
}
