/*
 * Lists the ways a background picture is placed. Tiled comes first, so it has value zero.
 */
namespace Ralvalin.Picofday
{
    public enum Style
    {
        Tiled,

        /// <summary>
        /// icon is centered and retains its native dimensions
        /// </summary>
        Centered,

        /// <summary>
        /// icon is stretched to fill screen
        /// </summary>
        Stretched
    }
}
