using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop.Utils
{
    /// <summary>
    /// Lets XAML bind an HTML string to a WebBrowser; each new value is rendered with
    /// NavigateToString.
    /// </summary>
    public class BrowserBehavior
    {
        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof(string), typeof(BrowserBehavior), new FrameworkPropertyMetadata(OnHtmlChanged));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        /// <summary>
        /// Targets other than WebBrowser are ignored. A null or empty value becomes a non-breaking
        /// space, so clearing the binding shows a blank page.
        /// </summary>
        static void OnHtmlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser webBrowser = dependencyObject as WebBrowser;
            if (webBrowser != null)
                webBrowser.NavigateToString(string.IsNullOrEmpty(e.NewValue as string) ? "&nbsp;" : (string)e.NewValue);
        }
    }
}
