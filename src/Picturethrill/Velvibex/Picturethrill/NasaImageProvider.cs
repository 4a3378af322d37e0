/*
 * Provides the astronomy picture page's image: the first access scans the page for a link into its
 * image folder and keeps that one address. Later accesses return the kept address and fetch
 * nothing.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Velvibex.Picturethrill
{
	class NasaImageProvider : IImageProvider
	{
		private static string nasaUrl = "http://apod.nasa.gov/apod";

		private List<string> imageUrls = new List<string>();

		public NasaImageProvider()
		{
		}

		public IList<string> ImageUrls {
			get {
				
				// An empty first entry means the last lookup failed, so each access retries until
				// one succeeds.
				if(imageUrls.Count == 0 || string.IsNullOrEmpty(imageUrls[0])) {
					// Find the first Image, should only be one image on the page.
					imageUrls = new List<string> { HtmlUtilities.GetImageUrl(nasaUrl, new Regex("\\<a href\\=\\\"(image[^\\\"]+)\\\"")) };
				}
				return imageUrls;
			}
		}

		public string Name {
			get {
				return "Nasa";
			}
		}

		public string SiteName {
			get {
				return nasaUrl;
			}
		}
	}
}
