/*
 * Mixes two colours linearly on their RGB channels, producing an opaque result.
 */
using System.Windows.Media;

namespace PowerCal.UI.Controls.Extensions
{
    public static class ColorExtensions
    {
        public static Color Blend(this Color color, Color otherColor, double amount)
        {
            // An amount of 0 gives this colour and 1 gives otherColor; for example, R 200 blended
            // toward 0 at 0.25 gives 0*0.25 + 200*0.75 = 150, and the byte cast drops any
            // fraction.
            byte r = (byte)(otherColor.R * amount + color.R * (1 - amount));
            byte g = (byte)(otherColor.G * amount + color.G * (1 - amount));
            byte b = (byte)(otherColor.B * amount + color.B * (1 - amount));
            return Color.FromRgb(r, g, b);
        }
    }
}
