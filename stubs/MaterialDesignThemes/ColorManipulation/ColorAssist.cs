// Stand-in for MaterialDesignColors (not served by any registry here): FlexiDesktop only imports the namespace
// MaterialDesignColors.ColorManipulation; PaletteHelper derives its light, dark and foreground shades here.
using System.Windows.Media;

namespace MaterialDesignColors.ColorManipulation
{
    public static class ColorAssist
    {
        /// <summary>A fifth of the way to white.</summary>
        public static Color Lighten(this Color color) => Mix(color, Colors.White, 0.2);

        /// <summary>A fifth of the way to black.</summary>
        public static Color Darken(this Color color) => Mix(color, Colors.Black, 0.2);

        /// <summary>Black on light colours, white on dark ones.</summary>
        public static Color ContrastingForegroundColor(this Color color) =>
            0.299 * color.R + 0.587 * color.G + 0.114 * color.B > 150 ? Colors.Black : Colors.White;

        private static Color Mix(Color color, Color target, double share) => Color.FromArgb(color.A,
            (byte)(color.R + (target.R - color.R) * share),
            (byte)(color.G + (target.G - color.G) * share),
            (byte)(color.B + (target.B - color.B) * share));
    }
}
