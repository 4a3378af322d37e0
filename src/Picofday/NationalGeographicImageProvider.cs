/*
 * Fetches the photo-of-the-day page once during construction and keeps a single image URL, which
 * is empty when the fetch or match fails.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ralvalin.Picofday
{
    class NationalGeographicImageProvider : IImageProvider
    {
        List<string> imageUrls = new List<string>();
        static string nationalGeographicUrl = "http://photography.nationalgeographic.com/photography/photo-of-the-day";

        public NationalGeographicImageProvider()
        {
            // Captures the src of the img tag that follows the div whose class is primary_photo,
            // with one tag allowed between them.
            imageUrls.Add(HtmlUtilities.GetImageUrl(nationalGeographicUrl, new Regex(@"<div class=\""primary_photo""[^<]+<[^<]+<img src=\""([^\""]+)")));
        }

        public IList<string> ImageUrls
        {
            get { return imageUrls; }
        }

        public string Name
        {
            get { return "NationalGeographic"; }
        }

        public string SiteName
        {
            get { return nationalGeographicUrl; }
        }
    }
}
