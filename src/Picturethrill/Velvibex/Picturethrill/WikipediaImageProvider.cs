/*
 * Image provider that needs two page downloads. It finds the first file-description link on the
 * picture-of-the-day page, then opens that file page and takes the link that follows the fullMedia
 * marker. Relative fixing is off for both steps, so the host and then the scheme are prefixed by
 * hand; the second prefix expects a protocol-relative link starting with //.
 */
namespace Velvibex.Picturethrill
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	class WikipediaImageProvider : IImageProvider
	{
		#region Member Variables

		private static string wikipediaUrl = "http://en.wikipedia.org/wiki/Wikipedia:Picture_of_the_day";
		private List<string> imageUrls = new List<string>();
		#endregion

		#region IImageProvider Members

		public IList<string> ImageUrls {get{
			if (this.imageUrls.Count == 0 || string.IsNullOrEmpty(this.imageUrls[0]))
			{
				const string wikipediaHost = "http://en.wikipedia.org";
				const string imgRegexTemplate = @"(/wiki/File:[^""]*)";
				Regex regex = new Regex(imgRegexTemplate);
				var pageFragment = HtmlUtilities.GetImageUrl(wikipediaUrl, regex, false);

				// If the first lookup finds nothing, pageFragment is empty and this gives just the
				// host. That page then yields no match, so the stored address stays empty and is
				// looked up again on the next access.
				pageFragment = wikipediaHost + pageFragment;

				const string imgPrefix = @"fullMedia"">";
				// The pattern is fullMedia"><a href=" followed by a capture that runs up to the
				// next double quote.
				string fullMediaRegexTemplate = imgPrefix + @"<a href=""([^""]*)";
				regex = new Regex(fullMediaRegexTemplate);
				var imageUrl = HtmlUtilities.GetImageUrl(pageFragment, regex, false);
				if (!string.IsNullOrEmpty(imageUrl))
				{
					imageUrl = @"http:" + imageUrl;
				}

				imageUrls = new List<string> { imageUrl };
			}

			return this.imageUrls;
		}}

		public string Name {get{return "Wikipedia";}}

		public string SiteName {get {return WikipediaImageProvider.wikipediaUrl;}}
		#endregion
	}
}
