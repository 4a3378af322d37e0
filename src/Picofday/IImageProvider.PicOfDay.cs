/*
 * Contract each picture source meets: a display name, its site address and its image URLs.
 */
using System;
using System.Collections.Generic;

namespace Ralvalin.PicOfDay
{
	public interface IImageProvider
	{
		String SiteName
		{
			get;
		}
		
		IList<String> ImageUrls
		{  
			get;  
		}

		String Name
		{
			get;
		}
	}
}
