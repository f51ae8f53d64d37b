// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): only the members FlexiDesktop uses.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public enum ColorZoneMode
    {
        Standard,
        PrimaryLight,
        PrimaryMid,
        PrimaryDark,
        SecondaryMid
    }

    /// <summary>A content area painted in a theme colour chosen by its Mode.</summary>
    public class ColorZone : ContentControl
    {
        static ColorZone()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(typeof(ColorZone)));
        }

        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            nameof(Mode), typeof(ColorZoneMode), typeof(ColorZone),
            new PropertyMetadata(ColorZoneMode.Standard, (d, e) => ((ColorZone)d).ApplyMode()));

        public ColorZoneMode Mode
        {
            get => (ColorZoneMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>Takes background and foreground from the theme brushes that PaletteHelper keeps.</summary>
        private void ApplyMode()
        {
            string background = null;
            switch (Mode)
            {
                case ColorZoneMode.PrimaryLight: background = "PrimaryHueLightBrush"; break;
                case ColorZoneMode.PrimaryMid: background = "PrimaryHueMidBrush"; break;
                case ColorZoneMode.PrimaryDark: background = "PrimaryHueDarkBrush"; break;
                case ColorZoneMode.SecondaryMid: background = "SecondaryHueMidBrush"; break;
            }
            if (background == null)
            {
                ClearValue(BackgroundProperty);
                ClearValue(ForegroundProperty);
                return;
            }
            SetResourceReference(BackgroundProperty, background);
            SetResourceReference(ForegroundProperty, "PrimaryHueMidForegroundBrush");
        }
    }
}
