/*
 * Gets one image URL at construction by passing epodUrl and a link pattern to
 * HtmlUtilities.GetImageUrl, and ImageUrls returns the list holding it.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;

namespace Ralvalin.Picofday
{
    class EarthScienceImageProvider : IImageProvider
    {
        static string epodUrl = "http://epod.usra.edu";
        List<string> imageUrls = new List<string>();

        public EarthScienceImageProvider()
        {
            // Group 1 captures a quoted href that starts with the site root, then a dot, one word
            // character and a slash.
            imageUrls.Add(HtmlUtilities.GetImageUrl(epodUrl, new Regex(@"\<a href\=\""(http\:\/\/epod\.usra\.edu\/\.\w\/[^\""]+)\""")));
        }
        
        public IList<string> ImageUrls
        {
            get { return imageUrls; }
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
