/*
 * Sets the Windows desktop wallpaper from an image file. SetWallpaper writes the wallpaper style
 * to the current user's Control Panel\Desktop registry key, converts the image to a BMP under
 * Settings.WallpaperBmpsPath and applies it through SystemParametersInfo. GetWallpaperBmp reads
 * back the Wallpaper value, which MainWindow uses to keep the active BMP when it cleans up.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Win32;

namespace Ralvalin.Picturethrill
{
    public class DesktopBackground
    {
        private const string DesktopKeyPath = @"Control Panel\Desktop";

        private enum Style
        {
            Tiled,
            Centered,
            Stretched,
            Fitted,
            Filled
        };

        public static void SetWallpaper(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(@"null or empty", "fileName");
            }

            // A missing file is only logged. The run continues and still writes the registry, and
            // the later Image.FromFile failure is caught and logged below.
            if (!File.Exists(fileName))
            {
                Log.Comment("File " + fileName + " doesn't exists");
            }

            var windows7Version = new Version("6.1");
            // Versions below 6.1 (before Windows 7) get Stretched and later ones get Filled. These
            // are the only two styles the code ever selects.
            var style = Environment.OSVersion.Version < windows7Version ? Style.Stretched : Style.Filled;

            using (var key = Registry.CurrentUser.OpenSubKey(DesktopKeyPath, true))
            {
                // http://msdn.microsoft.com/en-us/library/ms724947(v=vs.85).aspx
                switch (style)
                {
                    case Style.Tiled:
                        key.SetValue("WallpaperStyle", "1");
                        key.SetValue("TileWallpaper", "1");
                        break;
                    case Style.Centered:
                        key.SetValue("WallpaperStyle", "1");
                        key.SetValue("TileWallpaper", "0");
                        break;
                    case Style.Stretched:
                        key.SetValue("WallpaperStyle", "2");
                        key.SetValue("TileWallpaper", "0");
                        break;
                    case Style.Fitted:
                        key.SetValue("WallpaperStyle", "6");
                        key.SetValue("TileWallpaper", "0");
                        break;
                    case Style.Filled:
                        key.SetValue("WallpaperStyle", "10");
                        key.SetValue("TileWallpaper", "0");
                        break;
                }
            }

            // The BMP keeps the whole original name plus .bmp, so pic.jpg becomes pic.jpg.bmp and
            // a pic.png from the same folder gets a different BMP.
            var bmpFileName = Path.Combine(Settings.WallpaperBmpsPath, Path.GetFileName(fileName)) + ".bmp";
            {
                try
                {
                    // The using block releases the source image before the wallpaper is applied.
                    // Conversion or apply errors are logged, not thrown.
                    using (var image = Image.FromFile(fileName))
                    {
                        image.Save(bmpFileName, System.Drawing.Imaging.ImageFormat.Bmp);
                    }

                    NativeMethods.SystemParametersInfo(NativeMethods.SPI_SETDESKWALLPAPER, 0, bmpFileName, NativeMethods.SPIF_SENDWININICHANGE | NativeMethods.SPIF_UPDATEINIFILE);
                }
                catch (Exception e)
                {
                    Log.Comment(e.ToString());
                }
            }
        }

        public static string GetWallpaperBmp()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(DesktopKeyPath, true))
            {
                // Returns null when the Wallpaper value is absent.
                return (string)key.GetValue("Wallpaper");
            }
        }
    }
}
