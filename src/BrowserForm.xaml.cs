/*
 * Hosts a WebView2 control. Once its core has initialized, the control sends a fixed user agent
 * and a tenant header with every request and then navigates to url. Because url is read only in
 * the completion handler, it must be set before initialization finishes.
 */
using FlexiDesktop.Utils;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for BrowserForm.xaml
    /// </summary>
    public partial class BrowserForm : Window
    {
        public string url;

        public BrowserForm()
        {
            InitializeComponent();
            // The call is not awaited, so the result arrives through the event subscribed on the
            // next line.
            webView.EnsureCoreWebView2Async();
            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // If initialization fails, nothing is configured and the control never navigates.
            if (e.IsSuccess)
            {
                // The "*" filter over all contexts is what makes WebResourceRequested fire for
                // every request, so the header below is added to each one.
                webView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                webView.CoreWebView2.Settings.UserAgent = "FlexiClientPro-Desktop";
                webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                webView.CoreWebView2.WebResourceRequested += (object obj, CoreWebView2WebResourceRequestedEventArgs args) =>
                {
                    // Util.company is read each time a request is made, so a later change applies
                    // to later requests.
                    args.Request.Headers.SetHeader("MULTI_TENANT", Util.company);
                };
                webView.CoreWebView2.Navigate(url);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
