/*
 * Reads the linked picture from the Astronomy Picture of the Day page and caches its URL per
 * instance. The first ImageUrls read downloads the page, and a download error propagates out of
 * the getter.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Ralvalin.PicOfDay
{
	internal class NasaImageProvider : IImageProvider
	{
		private List<String> imageUrls = new List<String>();
		private static String nasaUrl = @"http://apod.nasa.gov/apod";
		
		public NasaImageProvider()
		{
		}

		private static String GetImageUrl(String websiteUrl)
		{
			var webClient = new WebClient();
			var pageString = webClient.DownloadString(websiteUrl);
			var testRegex = new Regex("\\<a href\\=\\\"(image[^\\\"]+)\\\"");
			
			if (testRegex.IsMatch(pageString))
			{
                var imageUrl = testRegex.Match(pageString).Groups[1].Value;
				return websiteUrl + @"/" + imageUrl;
			}

			return String.Empty;
		}

		public IList<String> ImageUrls 
		{
			get
			{
				if (imageUrls.Count == 0)
				{
                    imageUrls.Add(GetImageUrl(nasaUrl));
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
