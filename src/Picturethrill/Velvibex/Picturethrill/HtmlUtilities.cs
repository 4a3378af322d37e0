/*
 * Downloads a web page and pulls an image address out of it with a regular expression whose first
 * capture group, taken from the first match, is the result. Addresses starting with http are
 * returned as they are, and other addresses are joined to the page address unless the caller turns
 * that off. A download failure is logged and gives an empty string, as does a page with no match.
 */
namespace Velvibex.Picturethrill
{
	using System;
	using System.Net;
	using System.Text.RegularExpressions;

	public static class HtmlUtilities
	{
		public static string GetImageUrl(string websiteUrl, Regex urlRegex)
		{
			return GetImageUrl (websiteUrl, urlRegex, true);
		}

		public static string GetImageUrl (string websiteUrl, Regex urlRegex, bool fixRelativeUrls)
		{
			WebClient webClient = new WebClient ();

			string html = string.Empty;
			try
			{
				html = webClient.DownloadString (websiteUrl);
			}
			catch (Exception e)
			{
				Log.Error (e);
				return string.Empty;
			}

			if (urlRegex.IsMatch(html))
			{
				string imageUrl = urlRegex.Match (html).Groups [1].Value;

				if (imageUrl.StartsWith ("http"))
				{
					// If it starts with http, it is an absolute URL so we don't have to do any processing
					return imageUrl;
				}
				else
				{
					// Otherwise, it is a relative URL, so combine it with the websiteURL
					string imageUrlOriginal = imageUrl;

					if (fixRelativeUrls)
					{
						imageUrl = websiteUrl;
						// Exactly one slash joins the two parts: a page address site/ and a
						// capture /img/x.jpg give site/img/x.jpg. The capture is appended to the
						// full page address, not to its host root.
						imageUrl = imageUrl.TrimEnd (new[] {'/'});
						imageUrlOriginal = imageUrlOriginal.TrimStart (new[] {'/'});
						imageUrl = imageUrl + "/" + imageUrlOriginal;
					}

					return imageUrl;
				}
			}

			return string.Empty;
		}
	}
}
