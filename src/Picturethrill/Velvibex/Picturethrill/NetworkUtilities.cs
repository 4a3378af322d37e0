/*
 * Reports whether the internet is reachable by forcing a connection attempt to one fixed web
 * address.
 */
namespace Velvibex.Picturethrill
{
	public class NetworkUtilities
	{
		public static bool InternetConnectionAvailable ()
		{
			return NativeMethods.InternetCheckConnection ("http://www.google.com/", NativeMethods.FLAG_ICC_FORCE_CONNECTION, 0);
		}
	}
}
