/*
 * Declares the Win32 calls used to set the desktop wallpaper and to test internet reachability,
 * together with the flag constants they take.
 */
namespace Velvibex.Picturethrill
{
	using System.Windows;
	using System.Runtime.InteropServices;


	class NativeMethods
	{
		public const int SPI_SETDESKWALLPAPER = 20;
		/// <summary>
		/// The SPIF flags combine with bitwise or: 0x01 | 0x02 = 3 both saves the setting to the
		/// user profile and broadcasts the change.
		/// </summary>
		public const int SPIF_UPDATEINIFILE = 0x01;
		public const int SPIF_SENDWININICHANGE = 0x02;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

		public const int FLAG_ICC_FORCE_CONNECTION = 1;
		[DllImport("wininet.dll", SetLastError = true)]
		public static extern bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);
	}
}
