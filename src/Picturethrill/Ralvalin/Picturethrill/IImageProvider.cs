/*
 * Contract each picture source meets: display name, site name, image URLs.
 */
using System.Collections.Generic;

namespace Ralvalin.Picturethrill
{
    public interface IImageProvider
    {
        string SiteName { get; }

        IList<string> ImageUrls { get; }

        string Name { get; }
    }
}
