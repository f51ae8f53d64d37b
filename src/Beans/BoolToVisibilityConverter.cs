using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace FlexiDesktop.Beans
{
    class BoolToVisibilityConverter : IValueConverter
    {
        // Inverts the behavior of the converter.
        public bool Invert { get; set; }

        // The Convert method: from DataItem (bool) to UI (Visibility).
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as false, so it collapses unless Invert is set.
            bool isVisible = value is bool && (bool)value;

            if (Invert)
            {
                isVisible = !isVisible;  // Flip the behavior if Invert is set to true.
            }

            // Collapsed rather than Hidden, so a hidden element takes no layout space.
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        // The ConvertBack method: from UI (Visibility) to DataItem (bool).
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both map back to false; only Visible maps to true.
            bool isVisible = value is Visibility && (Visibility)value == Visibility.Visible;

            return Invert ? !isVisible : isVisible;
        }
    }
}
