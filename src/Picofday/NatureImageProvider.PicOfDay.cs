/*
 * Gets the full-size picture link from the Nature Picture of the Day page through HtmlUtilities.
 * Because of that, relative links are made absolute, and a failed download yields an empty string
 * instead of an exception.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Ralvalin.PicOfDay
{
	internal class NatureImageProvider : IImageProvider
	{
		private List<String> imageUrls = new List<String>();
		private static String siteUrl = @"http://www.naturepicoftheday.com/";
		
		public NatureImageProvider()
		{
		}

		private String GetImageUrl(String websiteUrl)
		{
			// Captures the unquoted href of the link whose text is "(full)".
			var urlRegex = new Regex(@"\<a href\=([^\>]+)\>\(full\)\<\/a\>");
			return HtmlUtilities.GetImageUrl(siteUrl, urlRegex);
		}

		public IList<String> ImageUrls 
		{
			get
			{
				if (imageUrls.Count == 0)
				{
                    imageUrls.Add(GetImageUrl(siteUrl));
				}
				return imageUrls;
			}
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
