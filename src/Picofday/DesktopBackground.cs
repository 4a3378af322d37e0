/*
 * Sets a picture as the Windows desktop background. Update writes the wallpaper style values under
 * the current user's Control Panel\Desktop registry key. It then saves a BMP copy of the picture
 * in a Picofday\Wallpapers folder under the temp path and passes that copy to
 * SystemParametersInfo, asking it to update the user profile and broadcast the change.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Windows;
using Microsoft.Win32;
using System.Drawing.Imaging;

namespace Ralvalin.Picofday
{
    public class DesktopBackground
    {
        const int SPI_SETDESKWALLPAPER = 20;
        const int SPIF_UPDATEINIFILE = 0x01;
        const int SPIF_SENDWININICHANGE = 0x02;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        public static void Update(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("null or empty", "fileName");
            }

            // The style is fixed, so only the Stretched case below runs. The other cases apply
            // only if this value is changed.
            var style = Style.Stretched;

            var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true);
            switch (style)
            {
                case Style.Stretched:
                    key.SetValue(@"WallpaperStyle", "2");
                    key.SetValue(@"TileWallpaper", "0");
                    break;

                case Style.Centered:
                    key.SetValue(@"WallpaperStyle", "1");
                    key.SetValue(@"TileWallpaper", "0");
                    break;

                case Style.Tiled:
                    key.SetValue(@"WallpaperStyle", "1");
                    key.SetValue(@"TileWallpaper", "1");
                    break;
            }
            key.Close();

            var tempDir = Path.Combine(Path.GetTempPath(), "Picofday", "Wallpapers");
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            // The copy keeps the full original name, so Sky.jpg becomes Sky.jpg.bmp, and pictures
            // with the same name from different folders share one copy. An unreadable image makes
            // FromFile throw before SystemParametersInfo is called.
            var tempFile = Path.Combine(tempDir, Path.GetFileName(fileName)) + ".bmp";
            using (var image = System.Drawing.Image.FromFile(fileName))
            {
                image.Save(tempFile, ImageFormat.Bmp);
            }

            SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, tempFile, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
        }
    }
}
