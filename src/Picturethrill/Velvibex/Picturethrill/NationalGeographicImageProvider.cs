/*
 * Image provider for a photo-of-the-day page that prefers the page's download link and, when that
 * is absent, falls back to the main photo's img source. The fallback downloads the page a second
 * time. The result is looked up once and kept, and if both patterns miss, the list holds one empty
 * string until the next access looks it up again.
 */
namespace Velvibex.Picturethrill
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	public class NationalGeographicImageProvider : IImageProvider
	{
		private const string NationalGeographicUrl = "http://photography.nationalgeographic.com/photography/photo-of-the-day";
		private List<string> imageUrls = new List<string>();

		#region IImageProvider Members

		public IList<string> ImageUrls
		{
			get
			{
				if (this.imageUrls.Count == 0 || string.IsNullOrEmpty(this.imageUrls[0]))
				{
					var imgurl = HtmlUtilities.GetImageUrl(NationalGeographicUrl, new Regex(@"<div class=\""download_link\""\>\<a href=\""([^\""]+)"));

					if (string.IsNullOrEmpty (imgurl))
					{
						// Each [^<]+< step crosses one tag, so this pattern allows exactly one tag
						// between the primary_photo div and the img.
						imgurl = HtmlUtilities.GetImageUrl (NationalGeographicUrl, new Regex (@"\<div class\=\""primary_photo""[^\<]+\<[^\<]+\<img src=\""([^\""]+)"));
					}

					imageUrls = new List<string> { imgurl };
				}

				return this.imageUrls;
			}
		}

		public string Name {get{return "NationalGeographic";}}

		public string SiteName {get {return NationalGeographicUrl;}}
		#endregion
	}
}
