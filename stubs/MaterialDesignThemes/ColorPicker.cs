// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): only the members FlexiDesktop uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Edits its Color with a swatch and one slider for each of red, green and blue.</summary>
    public class ColorPicker : ContentControl
    {
        private readonly Border swatch = new Border { Height = 40, Margin = new Thickness(0, 0, 0, 4) };
        private readonly Slider[] sliders = new Slider[3];
        private bool updating;

        public ColorPicker()
        {
            var panel = new StackPanel();
            panel.Children.Add(swatch);
            for (int i = 0; i < sliders.Length; i++)
            {
                // Three red, green and blue sliders stand in here for the hue slider and
                // saturation-brightness area of MaterialDesignThemes' ColorPicker. Alpha has no
                // slider and is kept from the current Color.
                sliders[i] = new Slider { Minimum = 0, Maximum = 255, SmallChange = 1, LargeChange = 16, IsSnapToTickEnabled = true, TickFrequency = 1 };
                sliders[i].ValueChanged += (sender, e) =>
                {
                    if (!updating)
                        Color = Color.FromArgb(Color.A, (byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value);
                };
                panel.Children.Add(sliders[i]);
            }
            Content = panel;
            ShowColor();
        }

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorPicker)d).ShowColor()));

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        private void ShowColor()
        {
            updating = true;
            swatch.Background = new SolidColorBrush(Color);
            sliders[0].Value = Color.R;
            sliders[1].Value = Color.G;
            sliders[2].Value = Color.B;
            updating = false;
        }
    }
}
