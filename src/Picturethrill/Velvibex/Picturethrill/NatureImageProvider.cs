/*
 * Image provider that finds the daily picture by scanning the site's front page for the link
 * labelled (full). The address is fetched on first access and kept in the list for the provider's
 * lifetime. A failed lookup still gives one entry, an empty string, and the next access retries.
 */
namespace Velvibex.Picturethrill
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	class NatureImageProvider : IImageProvider
	{
		#region Member Variables
		private static string siteUrl = "http://www.naturepicoftheday.com";
		private List<string> imageUrls = new List<string>();
		#endregion

		#region IImageProvider Members

		public IList<string> ImageUrls {get{
			if (this.imageUrls.Count == 0 || string.IsNullOrEmpty(this.imageUrls[0]))
			{
				imageUrls = new List<string> { HtmlUtilities.GetImageUrl (NatureImageProvider.siteUrl, new Regex( @"\<a href\=([^\>]+)\>\(full\)\<\/a\>")) };
			}

			return this.imageUrls;
		}}

		public string Name {get{return "Nature";}}

		public string SiteName {get{return NatureImageProvider.siteUrl;}}
		#endregion
	}
}
