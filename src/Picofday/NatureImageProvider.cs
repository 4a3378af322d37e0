/*
 * The constructor passes siteUrl and a link pattern to HtmlUtilities.GetImageUrl once and keeps
 * the result in the list that ImageUrls returns; Name and SiteName are fixed strings.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;

    namespace Ralvalin.Picofday
    {
        class NatureImageProvider : IImageProvider
        {
            static string siteUrl = "http://www.naturepicoftheday.com";
            List<string> imageUrls = new List<string>();
            public NatureImageProvider()
            {
                // Group 1 takes the href text, unquoted, up to the closing bracket of a link whose
                // text is (full).
                imageUrls.Add(HtmlUtilities.GetImageUrl(siteUrl, new Regex(@"\<a href\=([^\>]+)\>\(full\)\<\/a\>")));
            }

            public IList<string> ImageUrls
            {
                get { return imageUrls; }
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
