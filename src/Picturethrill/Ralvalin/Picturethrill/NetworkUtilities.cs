/*
 * Checks internet reachability by forcing wininet to attempt a connection to a fixed address.
 */
namespace Ralvalin.Picturethrill
{
    public class NetworkUtilities
    {
        public static bool InternetConnectionAvailable()
        {
            return NativeMethods.InternetCheckConnection("http://www.google.com/", NativeMethods.FLAG_ICC_FORCE_CONNECTION, 0);
        }
    }
}
