// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): only the members FlexiDesktop uses.
using System.Windows;
using System.Windows.Media;
using MaterialDesignColors.ColorManipulation;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>The theme colours.</summary>
    public interface ITheme
    {
        Color PrimaryMid { get; set; }

        Color SecondaryMid { get; set; }
    }

    public class Theme : ITheme
    {
        public Color PrimaryMid { get; set; }

        public Color SecondaryMid { get; set; }
    }

    public static class ThemeExtensions
    {
        public static void SetPrimaryColor(this ITheme theme, Color primaryColor) => theme.PrimaryMid = primaryColor;

        public static void SetSecondaryColor(this ITheme theme, Color secondaryColor) => theme.SecondaryMid = secondaryColor;
    }

    /// <summary>
    /// Reads and writes the theme colours as the application's brush resources (PrimaryHueLightBrush,
    /// PrimaryHueMidBrush, PrimaryHueDarkBrush, PrimaryHueMidForegroundBrush, SecondaryHueMidBrush) that
    /// the styles and ColorZone take by DynamicResource.
    /// </summary>
    public class PaletteHelper
    {
        public ITheme GetTheme()
        {
            return new Theme
            {
                PrimaryMid = ColorOf("PrimaryHueMidBrush"),
                SecondaryMid = ColorOf("SecondaryHueMidBrush")
            };
        }

        public void SetTheme(ITheme theme)
        {
            ResourceDictionary resources = Application.Current.Resources;
            resources["PrimaryHueLightBrush"] = new SolidColorBrush(theme.PrimaryMid.Lighten());
            resources["PrimaryHueMidBrush"] = new SolidColorBrush(theme.PrimaryMid);
            resources["PrimaryHueDarkBrush"] = new SolidColorBrush(theme.PrimaryMid.Darken());
            resources["PrimaryHueMidForegroundBrush"] = new SolidColorBrush(theme.PrimaryMid.ContrastingForegroundColor());
            resources["SecondaryHueMidBrush"] = new SolidColorBrush(theme.SecondaryMid);
        }

        private static Color ColorOf(string key)
        {
            return (Application.Current?.TryFindResource(key) as SolidColorBrush)?.Color ?? Colors.Gray;
        }
    }
}
