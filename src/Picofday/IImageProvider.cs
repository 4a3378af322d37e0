/*
 * Common shape of a picture source: address, image URLs, display name.
 */
using System.Collections.Generic;

namespace Ralvalin.Picofday
{
    public interface IImageProvider
    {
        string SiteName { get; }
        IList<string> ImageUrls { get; }
        string Name { get; }
    }
}
