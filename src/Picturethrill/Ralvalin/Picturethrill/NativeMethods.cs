/*
 * Declares the Win32 calls used to set the desktop wallpaper and test internet reachability, plus
 * their flag constants.
 */
using System.Runtime.InteropServices;

namespace Ralvalin.Picturethrill
{
    internal class NativeMethods
    {
        public const int SPI_SETDESKWALLPAPER = 20;
        /// <summary>
        /// Combined with SPIF_SENDWININICHANGE, the wallpaper change is saved to the user profile
        /// and broadcast to running windows.
        /// </summary>
        public const int SPIF_UPDATEINIFILE = 0x01;
        public const int SPIF_SENDWININICHANGE = 0x02;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        #region Dynamic Check Internet Connection
        public const int FLAG_ICC_FORCE_CONNECTION = 0x00000001;

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetCheckConnection(
            string lpszUrl,
            int dwFlags,
            int dwReserved);
        #endregion Dynamic Check Internet Connection
    }
}
