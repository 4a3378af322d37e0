/*
 * Downloads a page and turns the first capture group of a regex match into an absolute URL. It
 * returns an empty string when the download throws or nothing matches.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Ralvalin.PicOfDay
{
	public static class HtmlUtilities
	{
		public static String GetImageUrl(String websiteUrl, Regex urlRegex)
		{
			var webClient = new WebClient();
			var pageString = String.Empty;
			try
			{
				pageString = webClient.DownloadString(websiteUrl);
			}
			catch (Exception)
			{
				return String.Empty;
			}
			
			if (urlRegex.IsMatch(pageString))
			{
                var imageUrl = urlRegex.Match(pageString).Groups[1].Value;
				if (imageUrl.StartsWith(@"http"))
				{
					return imageUrl;
				}
				var absoluteUrl  = websiteUrl;
				
				absoluteUrl = absoluteUrl.TrimEnd(new []{'/'});
				
				imageUrl = imageUrl.TrimStart(new [] {'/'});
				
				absoluteUrl = absoluteUrl + @"/" + imageUrl;
				return absoluteUrl;
			}

			return String.Empty;
		}
	}
}
