/*
 * Defines three styles, Tiled, Centered and Stretched, numbered 0 to 2 in order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Ralvalin.Picturethrill
{
    public enum Style
    { Tiled, Centered, Stretched }
}
