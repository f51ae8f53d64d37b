/*
 * Shows a PDF passed in data, either a URL or base64 bytes. Base64 content is written to temp2.pdf
 * next to the executing assembly. When Util.IsAdobeInstalled is true, that file is shown in the
 * embedded browser; otherwise it is opened with the program the shell associates with it. Any
 * exception during loading shows "Invalid pdf source". Unloaded disposes the browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using FlexiDesktop.Utils;

namespace FlexiDesktop {
    /// <summary>
    /// Interaction logic for PdfPopupForm.xaml
    /// </summary>
    public partial class PdfPopupForm : Window {
        public string data;

        public PdfPopupForm() {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (!string.IsNullOrEmpty(data)) {
                    // A blank page is loaded before the real source.
                    this.webViewer.Navigate(new Uri("about:blank"));

                    // Text starting with "http" is treated as a URL; base64 text may contain those
                    // letters further on. Anything else must decode as base64, or the catch shows
                    // "Invalid pdf source".
                    if (data.StartsWith("http")) {
                        this.webViewer.Navigate(new Uri(data));
                    } else {

                        // Each load overwrites the same temp2.pdf. Convert.FromBase64String throws
                        // before anything is written if data is not valid base64.
                        System.IO.File.WriteAllBytes(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\temp2.pdf", Convert.FromBase64String(data));
                            
                        if (Util.IsAdobeInstalled()) {
                            this.webViewer.Navigate(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\temp2.pdf");
                        } else {
                                string file = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\temp2.pdf";
                                // UseShellExecute lets Windows choose the program associated with
                                // the file, and this window stays open without showing the PDF.
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo {
                                    FileName = file,
                                    UseShellExecute = true
                                });
                        }
                    }
                }
            } catch {
                Util.ShowDialog("Error", "Invalid pdf source");
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e) {
            // The field is cleared after Dispose, so no later code in this window reaches the
            // disposed browser.
            this.webViewer.Dispose();
            this.webViewer = null;
        }
    }
}
