/*
 * Finds the current picture on the Earth Science Picture of the Day home page and caches its URL.
 * The first read of ImageUrls downloads the page once, and later reads return the same list unless
 * a caller empties it.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Ralvalin.PicOfDay
{
	internal class EarthScienceImageProvider : IImageProvider
	{
		private List<String> imageUrls = new List<String>();
		private static String epodUrl = @"http://epod.usra.edu";
		
		public EarthScienceImageProvider()
		{
		}

		private static String GetImageUrl(String websiteUrl)
		{
			var webClient = new WebClient();
			var pageString = webClient.DownloadString(websiteUrl);
			// Takes the first absolute link whose path starts with a dot, one word character and a
			// slash, and returns it unchanged.
			var testRegex = new Regex(@"\<a href\=\""(http\:\/\/epod\.usra\.edu\/\.\w\/[^\""]+)\""");
			
			if (testRegex.IsMatch(pageString))
			{
                var imageUrl = testRegex.Match(pageString).Groups[1].Value;
				return imageUrl;
			}

			return String.Empty;
		}

		public IList<String> ImageUrls 
		{
			get
			{
				if (imageUrls.Count == 0)
				{
                    imageUrls.Add(GetImageUrl(epodUrl));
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
