// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): only the members FlexiDesktop uses.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>The icons that FlexiDesktop names.</summary>
    public enum PackIconKind
    {
        AccountCircle,
        ArrowLeft,
        Attachment,
        Calendar,
        Close,
        Delete,
        Magnify,
        MagnifyPlusOutline,
        Menu,
        Plus,
        Robot,
        Send,
        ViewDashboard,
        // FlexiText sets this icon by its raw value 563 for the "Arrow" LOV icon.
        ChevronDown = 563
    }

    /// <summary>Shows the glyph of its Kind, scaled to its size, in its Foreground.</summary>
    public class PackIcon : Control
    {
        private static readonly DependencyPropertyKey GlyphPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Glyph), typeof(string), typeof(PackIcon), new PropertyMetadata(GlyphOf(default(PackIconKind))));

        public static readonly DependencyProperty GlyphProperty = GlyphPropertyKey.DependencyProperty;

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(default(PackIconKind), (d, e) => d.SetValue(GlyphPropertyKey, GlyphOf((PackIconKind)e.NewValue))));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        /// <summary>The text the template shows for Kind.</summary>
        public string Glyph => (string)GetValue(GlyphProperty);

        /// <summary>
        /// This stub gives each kind a text character for the template to show, with the kind's own
        /// name for any kind not listed, unlike MaterialDesignThemes, whose PackIcon draws the
        /// vector path data of its kind.
        /// </summary>
        private static string GlyphOf(PackIconKind kind)
        {
            switch (kind)
            {
                case PackIconKind.AccountCircle: return "\U0001F464";
                case PackIconKind.ArrowLeft: return "\u2190";
                case PackIconKind.Attachment: return "\U0001F4CE";
                case PackIconKind.Calendar: return "\U0001F4C5";
                case PackIconKind.Close: return "\u2715";
                case PackIconKind.Delete: return "\U0001F5D1";
                case PackIconKind.Magnify: return "\U0001F50D";
                case PackIconKind.MagnifyPlusOutline: return "\u2295";
                case PackIconKind.Menu: return "\u2630";
                case PackIconKind.Plus: return "+";
                case PackIconKind.Robot: return "\u263A";
                case PackIconKind.Send: return "\u27A4";
                case PackIconKind.ViewDashboard: return "\u25A6";
                case PackIconKind.ChevronDown: return "\u25BE";
                default: return kind.ToString();
            }
        }
    }
}
