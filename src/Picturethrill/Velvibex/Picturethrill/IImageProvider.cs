/*
 * Read-only description of an image source: its site name, name and image URLs.
 */
using System;
using System.Collections.Generic;

namespace Velvibex.Picturethrill
{
	public interface IImageProvider
	{
		string SiteName {
			get;
		}

		IList<String> ImageUrls {
			get;
		}

		String Name {
			get;
		}
	}
}
