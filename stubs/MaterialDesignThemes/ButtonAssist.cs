// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): only the members FlexiDesktop uses.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Look settings of buttons, kept on the button for its style and template.</summary>
    public static class ButtonAssist
    {
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
            "CornerRadius", typeof(CornerRadius), typeof(ButtonAssist), new FrameworkPropertyMetadata(new CornerRadius(2)));

        public static CornerRadius GetCornerRadius(DependencyObject element) => (CornerRadius)element.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(DependencyObject element, CornerRadius value) => element.SetValue(CornerRadiusProperty, value);
    }
}
