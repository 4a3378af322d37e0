namespace Ralvalin.Picturethrill
{
    public class NetworkUtilities
    {
        public static bool InternetConnectionAvailable()
        {
            int Description = (int)NativeMethods.FLAG_ICC_FORCE_CONNECTION;
            int ReservedValue = 0;
            return NativeMethods.InternetCheckConnection("http://www.google.com/", Description, ReservedValue);
        }
    }
}
