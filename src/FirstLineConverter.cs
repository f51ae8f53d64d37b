/*
 * Binding converter that keeps only the first line of a string, splitting on CRLF, CR or LF. It
 * returns itself as a markup extension, so XAML can use it inline without declaring a resource. It
 * converts one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace FlexiDesktop
{
    public class FirstLineConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var str = value as string;
            // Any value that is not a string, null included, converts to null.
            if (str == null) return null;

            // "a\r\nb" gives "a", and an empty string stays empty.
            return str.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
