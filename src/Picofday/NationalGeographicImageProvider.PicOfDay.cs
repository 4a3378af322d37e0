/*
 * Scrapes the National Geographic photo-of-the-day page for its main photo and caches the URL per
 * instance, fetching only on the first ImageUrls read. The captured src is returned as it stands
 * and is not joined to the site address.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Ralvalin.PicOfDay
{
	internal class NationalGeographicImageProvider : IImageProvider
	{
		private List<String> imageUrls = new List<String>();
		private static String nationalGeographicUrl = @"http://photography.nationalgeographic.com/photography/photo-of-the-day";
		
		public NationalGeographicImageProvider()
		{
		}

		private static String GetImageUrl(String websiteUrl)
		{
			var webClient = new WebClient();
			var pageString = webClient.DownloadString(websiteUrl);
			// Matches the primary_photo div, then requires the img tag to be the second tag after
			// it with nothing else between. Its src value is captured up to the next quote.
			var testRegex = new Regex("\\<div class\\=\\\"primary_photo\"[^\\<]+\\<[^\\<]+\\<img src=\\\"([^\\\"]+)");
			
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
                    imageUrls.Add(GetImageUrl(nationalGeographicUrl));
				}
				return imageUrls;
			}
		}

		public string Name
		{
			get { return @"NationalGeographic"; }
		}

		public string SiteName
		{
			get { return nationalGeographicUrl; }
		}
	}
}
