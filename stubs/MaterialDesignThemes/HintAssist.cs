// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): only the members FlexiDesktop uses.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public enum FloatingHintHorizontalAlignment
    {
        Inherit,
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Hint and helper text for input fields. The hint shows inside an empty, unfocused field; once the field
    /// holds text or focus, a floating hint moves above it (scaled by FloatingScale, at FloatingOffset). The
    /// helper text shows below the field.
    /// </summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.RegisterAttached(
            "Foreground", typeof(Brush), typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

        public static Brush GetForeground(DependencyObject element) => (Brush)element.GetValue(ForegroundProperty);

        public static void SetForeground(DependencyObject element, Brush value) => element.SetValue(ForegroundProperty, value);

        public static readonly DependencyProperty HelperTextProperty = DependencyProperty.RegisterAttached(
            "HelperText", typeof(string), typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

        public static string GetHelperText(DependencyObject element) => (string)element.GetValue(HelperTextProperty);

        public static void SetHelperText(DependencyObject element, string value) => element.SetValue(HelperTextProperty, value);

        public static readonly DependencyProperty IsFloatingProperty = DependencyProperty.RegisterAttached(
            "IsFloating", typeof(bool), typeof(HintAssist), new PropertyMetadata(false, OnHintChanged));

        public static bool GetIsFloating(DependencyObject element) => (bool)element.GetValue(IsFloatingProperty);

        public static void SetIsFloating(DependencyObject element, bool value) => element.SetValue(IsFloatingProperty, value);

        public static readonly DependencyProperty FloatingHintHorizontalAlignmentProperty = DependencyProperty.RegisterAttached(
            "FloatingHintHorizontalAlignment", typeof(FloatingHintHorizontalAlignment), typeof(HintAssist),
            new PropertyMetadata(FloatingHintHorizontalAlignment.Inherit, OnHintChanged));

        public static FloatingHintHorizontalAlignment GetFloatingHintHorizontalAlignment(DependencyObject element) =>
            (FloatingHintHorizontalAlignment)element.GetValue(FloatingHintHorizontalAlignmentProperty);

        public static void SetFloatingHintHorizontalAlignment(DependencyObject element, FloatingHintHorizontalAlignment value) =>
            element.SetValue(FloatingHintHorizontalAlignmentProperty, value);

        public static readonly DependencyProperty FloatingScaleProperty = DependencyProperty.RegisterAttached(
            "FloatingScale", typeof(double), typeof(HintAssist), new PropertyMetadata(0.74, OnHintChanged));

        public static double GetFloatingScale(DependencyObject element) => (double)element.GetValue(FloatingScaleProperty);

        public static void SetFloatingScale(DependencyObject element, double value) => element.SetValue(FloatingScaleProperty, value);

        public static readonly DependencyProperty FloatingOffsetProperty = DependencyProperty.RegisterAttached(
            "FloatingOffset", typeof(Point), typeof(HintAssist), new PropertyMetadata(new Point(1, -16), OnHintChanged));

        public static Point GetFloatingOffset(DependencyObject element) => (Point)element.GetValue(FloatingOffsetProperty);

        public static void SetFloatingOffset(DependencyObject element, Point value) => element.SetValue(FloatingOffsetProperty, value);

        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.RegisterAttached(
            "Background", typeof(Brush), typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

        public static Brush GetBackground(DependencyObject element) => (Brush)element.GetValue(BackgroundProperty);

        public static void SetBackground(DependencyObject element, Brush value) => element.SetValue(BackgroundProperty, value);

        private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached(
            "Adorner", typeof(HintAdorner), typeof(HintAssist), new PropertyMetadata(null));

        /// <summary>
        /// In this stub, setting any of these properties on a Control attaches a HintAdorner that
        /// draws the hint and helper text itself. In MaterialDesignThemes these properties have no
        /// such change callback; the field's style and template show the hint.
        /// </summary>
        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Control control))
                return;
            if (control.GetValue(AdornerProperty) is HintAdorner adorner)
            {
                adorner.InvalidateVisual();
                return;
            }
            adorner = new HintAdorner(control);
            control.SetValue(AdornerProperty, adorner);
            if (control.IsLoaded)
                adorner.Show();
            else
                control.Loaded += (sender, args) => adorner.Show();
        }

        /// <summary>Draws the hint and helper text over its field.</summary>
        private class HintAdorner : Adorner
        {
            private readonly Control field;
            private bool shown;

            public HintAdorner(Control field) : base(field)
            {
                this.field = field;
                IsHitTestVisible = false;
                RoutedEventHandler redraw = (sender, e) => InvalidateVisual();
                field.AddHandler(TextBoxBase.TextChangedEvent, redraw, true);
                field.AddHandler(PasswordBox.PasswordChangedEvent, redraw, true);
                field.AddHandler(Selector.SelectionChangedEvent, redraw, true);
                field.IsKeyboardFocusWithinChanged += (sender, e) => InvalidateVisual();
            }

            public void Show()
            {
                if (shown)
                    return;
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(field);
                if (layer == null)
                    return;
                layer.Add(this);
                shown = true;
            }

            private bool IsEmpty()
            {
                switch (field)
                {
                    case TextBox textBox: return string.IsNullOrEmpty(textBox.Text);
                    case PasswordBox passwordBox: return passwordBox.SecurePassword.Length == 0;
                    case ComboBox comboBox: return comboBox.SelectedItem == null && string.IsNullOrEmpty(comboBox.Text);
                    case DatePicker datePicker: return datePicker.SelectedDate == null && string.IsNullOrEmpty(datePicker.Text);
                    default: return false;
                }
            }

            private FormattedText Format(string text, double size, Brush brush)
            {
                return new FormattedText(text, CultureInfo.CurrentCulture, field.FlowDirection,
                    new Typeface(field.FontFamily, field.FontStyle, field.FontWeight, field.FontStretch),
                    size, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (field.Visibility != Visibility.Visible)
                    return;
                Brush brush = GetForeground(field) ?? Brushes.Gray;
                string hint = GetHint(field)?.ToString();
                if (!string.IsNullOrEmpty(hint))
                {
                    if (IsEmpty() && !field.IsKeyboardFocusWithin)
                    {
                        FormattedText text = Format(hint, field.FontSize, brush);
                        double left = field.BorderThickness.Left + field.Padding.Left + 2;
                        drawingContext.DrawText(text, new Point(left, (field.ActualHeight - text.Height) / 2));
                    }
                    else if (GetIsFloating(field))
                    {
                        FormattedText text = Format(hint, field.FontSize * GetFloatingScale(field), brush);
                        Point offset = GetFloatingOffset(field);
                        Point origin = new Point(offset.X, offset.Y + (field.ActualHeight - text.Height) / 2);
                        if (GetBackground(field) is Brush background)
                            drawingContext.DrawRectangle(background, null, new Rect(origin, new Size(text.Width, text.Height)));
                        drawingContext.DrawText(text, origin);
                    }
                }
                string helper = GetHelperText(field);
                if (!string.IsNullOrEmpty(helper))
                    drawingContext.DrawText(Format(helper, field.FontSize * 0.75, Brushes.Gray), new Point(0, field.ActualHeight));
            }
        }
    }
}
