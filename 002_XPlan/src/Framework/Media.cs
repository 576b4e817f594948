/*
 * Mixes two WPF colors by a weight, one channel at a time, alpha included.
 */
using System.Windows.Media;
using Common;

namespace Framework
{
    public class Media
    {
        /// <summary>
        /// Each channel is c1 times the clipped weight plus c2 times one minus it, truncated to a
        /// byte: R values 200 and 100 at weight 0.25 give 125.
        /// </summary>
        public static Color BlendColors(Color c1, Color c2, float c1Weight)
        {
            byte a = (byte)(c1.A * (MathEx.Clip(c1Weight, 0, 1)) + c2.A * (1 - MathEx.Clip(c1Weight, 0, 1)));
            byte r = (byte)(c1.R * (MathEx.Clip(c1Weight, 0, 1)) + c2.R * (1 - MathEx.Clip(c1Weight, 0, 1)));
            byte g = (byte)(c1.G * (MathEx.Clip(c1Weight, 0, 1)) + c2.G * (1 - MathEx.Clip(c1Weight, 0, 1)));
            byte b = (byte)(c1.B * (MathEx.Clip(c1Weight, 0, 1)) + c2.B * (1 - MathEx.Clip(c1Weight, 0, 1)));

            return Color.FromArgb(a, r, g, b);
        }
    }
}
