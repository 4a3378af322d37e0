using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Ralvalin.PicOfDay
{
	internal class BingImageProvider : IImageProvider
	{
		private List<String> imageUrls = new List<String>();
		private static String[] bingUrls = new[] {
			@"http://www.bing.com",
			@"http://www.bing.co.jp",
			@"http://www.bing.co.uk"
		};
		
		public BingImageProvider()
		{
		}

		private static String GetImageUrl(String websiteUrl)
		{
			var webClient = new WebClient();
			var pageString = webClient.DownloadString(websiteUrl);
			var testRegex = new Regex(@"g_img\=\{url\:\'([^\']+)\'");
			
			if (testRegex.IsMatch(pageString))
			{
                var imageUrl = testRegex.Match(pageString).Groups[1].Value;
				return websiteUrl + imageUrl;
			}

			return String.Empty;
		}

		public IList<String> ImageUrls 
		{
			get
			{
				if (imageUrls.Count == 0)
				{
					// A page with no match still adds an empty string, so the list stays non-empty
					// and is not fetched again.
					foreach (var bingUrl in bingUrls)
					{
                    	imageUrls.Add(GetImageUrl(bingUrl));
					}
				}
				return imageUrls;
			}
		}

		public string Name
		{
			get { return "Bing"; }
		}

		public string SiteName
		{
			get { return bingUrls[0]; }
		}
	}
}
