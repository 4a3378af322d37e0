/*
 * Fetches the astronomy picture page once during construction and stores one image URL, or an
 * empty string.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ralvalin.Picofday
{
    class NasaImageProvider : IImageProvider
    {
        List<string> imageUrls = new List<string>();
        static string nasaUrl = "http://apod.nasa.gov/apod";

        public NasaImageProvider()
        {
            // The captured href starts with "image", so GetImageUrl appends it to nasaUrl.
            imageUrls.Add(HtmlUtilities.GetImageUrl(nasaUrl, new Regex(@"\<a href\=\""(image[^\""]+)\""")));
        }

        public IList<string> ImageUrls
        {
            get { return imageUrls; }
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
