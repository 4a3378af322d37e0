/*
 * Sets the desktop wallpaper in three steps. It writes layout values under the current user's
 * Control Panel\Desktop key, converts the image to a BMP copy in Settings.WallpaperBmpsPath, and
 * applies that copy through SystemParametersInfo. GetWallpaperBmp reads back the Wallpaper value
 * from the same key. Conversion and apply errors are logged, not thrown, so callers get no failure
 * signal from SetWallpaper.
 */
namespace Velvibex.Picturethrill
{
    using System;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Reflection;
    using Microsoft.Win32;

    ///<summary>
    ///DesktopBackground
    /// </summary>
    public class DesktopBackground
    {
        ///<summary>
        ///Style
        /// </summary>
        private enum Style : int
        {
            ///<summary>
            ///Tiled
            /// </summary>
            Tiled,
            ///<summary>
            ///Centered
            /// </summary>
            Centered,
            ///<summary>
            ///Stretched
            /// </summary>
            Stretched,
            ///<summary>
            ///Fitted
            /// </summary>
            Fitted,
            ///<summary>
            ///Filled
            /// </summary>
            Filled
        }

        ///<summary>
        ///KeyPath
        /// </summary>
        const string DesktopKeyPath = @"Control Panel\Desktop";

        ///<summary>
        ///SetWallpaper
        /// </summary>
        public static void SetWallpaper(string fileName)
        {
            using (Log.Group(MethodBase.GetCurrentMethod().Name + " " + fileName))
            {
                // Only a null or empty name throws. A missing file is just logged, and the method
                // goes on until Image.FromFile fails inside the try, where that failure is logged.
                if (string.IsNullOrEmpty(fileName)) { throw new ArgumentException("null or empty", "fileName"); }
                if (!File.Exists(fileName)) { Log.Comment("File '" + fileName + "' doesn't exists"); }

                //Change desktop background setting
                Style style;

                // Filled is chosen when the OS version is at least Settings.Windows7Version, and
                // Stretched otherwise. Tiled, Centered and Fitted are never chosen here, though
                // the switch handles them.
                if (Environment.OSVersion.Version >= Settings.Windows7Version)
                {
                    //Fill, if Windows 7
                    style = Style.Filled;
                }
                else
                {
                    style = Style.Stretched;
                }

                // Opened writable because the style values are set through this handle.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DesktopKeyPath, true))
                {
                    // Each style writes WallpaperStyle as a string code and TileWallpaper as "0"
                    // or "1". Tiled is the only case that sets TileWallpaper to "1"; for example,
                    // Filled writes "10" and "0".
                    switch (style)
                    {
                        case Style.Tiled:
                            key.SetValue(@"WallpaperStyle", "1");
                            key.SetValue(@"TileWallpaper", "1");
                            break;

                        case Style.Centered:
                            key.SetValue(@"WallpaperStyle", "1");
                            key.SetValue(@"TileWallpaper", "0");
                            break;

                        case Style.Stretched:
                            key.SetValue(@"WallpaperStyle", "2");
                            key.SetValue(@"TileWallpaper", "0");
                            break;

                        case Style.Fitted:
                            key.SetValue(@"WallpaperStyle", "6");
                            key.SetValue(@"TileWallpaper", "0");
                            break;

                        case Style.Filled:
                            key.SetValue(@"WallpaperStyle", "10");
                            key.SetValue(@"TileWallpaper", "0");
                            break;
                    }
                }

                // SetDesktopWallpaper may not support other types
                //Convert jpeg to bmp
                string bmpFileName = Path.Combine(Settings.WallpaperBmpsPath, Path.GetFileName(fileName)) + ".bmp";
                // The BMP name is the source file name plus ".bmp", so pic.jpg becomes
                // pic.jpg.bmp. An existing BMP of that name is reused without reconverting, even
                // if the source under that name has changed.
                try
                {
                    if (!File.Exists(bmpFileName))
                    {
                        // Disposing the image after saving releases the handle that FromFile holds
                        // on the source file.
                        using (System.Drawing.Image image = System.Drawing.Image.FromFile(fileName))
                        {
                            image.Save(bmpFileName, ImageFormat.Bmp);
                        }

                        Log.Comment(@"Bmp saved: " + bmpFileName);
                    }
                    else
                    {
                        Log.Comment(@"Bmp already exists: " + bmpFileName);
                    }

                    //Set *.bmp as wallpaper
                    NativeMethods.SystemParametersInfo(NativeMethods.SPI_SETDESKWALLPAPER, 0, bmpFileName, NativeMethods.SPIF_UPDATEINIFILE | NativeMethods.SPIF_SENDWININICHANGE);
                    // The SPIF flags passed above store the setting in the user profile and
                    // broadcast the change, so open windows pick up the new wallpaper.
                    Log.Comment(@"Bmp Applied to Desktop: " + bmpFileName);
                }
                catch (Exception e) { Log.Comment(e.ToString()); } // Ignore any error
            }
        }

        ///<summary>
        ///GetWallpaperBmp
        /// </summary>
        public static string GetWallpaperBmp()
        {
            // GetValue returns null when the Wallpaper value is absent, and the cast then yields
            // null.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DesktopKeyPath, true))
            {
                return (string)key.GetValue(@"Wallpaper");
            }
        }
    }
}
