// Stand-in for CefSharp.Wpf (not served by any registry here): only the members FlexiDesktop uses. It shows
// its Address in WPF's own WebBrowser.
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    /// <summary>A browser control that navigates to its Address.</summary>
    public class ChromiumWebBrowser : ContentControl
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).Navigate((string)e.NewValue)));

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        private void Navigate(string address)
        {
            if (string.IsNullOrEmpty(address))
                return;
            if (!(Content is WebBrowser browser))
                Content = browser = new WebBrowser();
            browser.Navigate(address);
        }
    }
}
