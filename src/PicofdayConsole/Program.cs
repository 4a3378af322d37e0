/*
 * Reads an optional "-d <directory>" argument, creates that directory if it does not exist, then
 * has the Bing and NASA picture providers save their pictures into it, one after the other.
 */
using System;

namespace Ralvalin.Picofday
{
    class Program
    {
        static void Main(string[] args)
        {
            string directoryPath = string.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                // The match is case-sensitive, a trailing "-d" with no value is ignored, and if
                // "-d" is repeated the last value wins.
                if (string.Equals(arg, "-d") && i + 1 < args.Length)
                {
                    i++;
                    directoryPath = args[i];
                }
            }
            // With no "-d", the path stays empty, so no directory is created and both providers
            // receive the empty string.
            if (!string.IsNullOrEmpty(directoryPath) && !System.IO.Directory.Exists(directoryPath))
            {
                System.IO.Directory.CreateDirectory(directoryPath);
            }
            var bingProvider = new BingPictureProvider();
            bingProvider.SavePictures(directoryPath);

            var nasaProvider = new NasaPictureProvider();
            nasaProvider.SavePictures(directoryPath);
        }
    }
}
