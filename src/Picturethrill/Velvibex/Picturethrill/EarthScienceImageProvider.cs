/*
 * Image provider that takes a front-page link pointing back to the same site under a path segment
 * of a dot and one word character. The result is kept as its single image address after the first
 * access, or an empty string when nothing matches, which the next access looks up again.
 */
namespace Velvibex.Picturethrill
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	class EarthScienceImageProvider : IImageProvider
	{
		#region Member Variables

		private static string epodUrl = "http://epod.usra.edu";
		private List<string> imageUrls = new List<string>();
		
		#endregion

		#region IImageProvider Members

		public IList<string> ImageUrls {get {
			if (this.imageUrls.Count == 0 || string.IsNullOrEmpty(this.imageUrls[0]))
			{
				// Because .* is greedy and does not cross line breaks, when several such links
				// share one line the last of them is captured.
				string url = HtmlUtilities.GetImageUrl (EarthScienceImageProvider.epodUrl, new Regex(@"\<a .*href\=\""(http\:\/\/epod\.usra\.edu\/\.\w\/[^\""]+)\"""));
				imageUrls = new List<string> { url };
			}

			return this.imageUrls;
		}}

		public string Name {get{return "EarthScience";}}

		public string SiteName {get {return EarthScienceImageProvider.epodUrl;}}
		#endregion
	}
}
