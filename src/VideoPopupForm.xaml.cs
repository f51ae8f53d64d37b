/*
 * Shows the video named in data. A string containing both ".mp4" and "http" is downloaded to
 * video2.mp4 in the application-data folder and played in mediaElement, with webViewer shrunk to
 * zero. Any other string is handed to webViewer as its address, with mediaElement shrunk to zero.
 * The visible control is sized 20 units smaller than the window in both directions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using System.Windows.Threading;
using DevExpress.Xpf.PropertyGrid;
using DevExpress.Xpf.Docking;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System.Net;

namespace FlexiDesktop {
    /// <summary>
    /// Interaction logic for VideoPopupForm.xaml
    /// </summary>
    public partial class VideoPopupForm : Window {
        public string data;

        public VideoPopupForm() {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (!string.IsNullOrEmpty(data)) {
                if (data.IndexOf(".mp4") > -1 && data.IndexOf("http") > -1) {
                    this.webViewer.Width = 0;
                    this.webViewer.Height = 0;

                    try {
                        WebClient wc = new WebClient();
                        wc.Proxy = null;
                        // DownloadFileAsync returns at once; the file arrives later, and playback
                        // starts only from the completion handler.
                        wc.DownloadFileAsync(new Uri(data), Utils.SystemConfiguration.GetApplicationData() + "\\video2.mp4");
                        wc.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                        wc.Dispose();

                    } catch {
                        Utils.Util.ShowDialog("Error", "Invalid video source");
                    }

                    // For an 800 by 600 window this gives a 780 by 580 player.
                    this.mediaElement.Height = this.Height - 20;
                    this.mediaElement.Width = this.Width - 20;
                } else {
                    this.webViewer.Width = this.Width - 20;
                    this.webViewer.Height = this.Height - 20;
                    // The string is used unchanged as the browser address.
                    this.webViewer.Address = data;

                    this.mediaElement.Height = 0;
                    this.mediaElement.Width = 0;
                }
            }
        }

        /// <summary>
        /// Plays the downloaded local copy. LoadedBehavior is Manual, so playback only starts with
        /// Play. A failed or cancelled download is reported instead.
        /// </summary>
        private void WebClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
            if (e.Error != null || e.Cancelled) {
                Utils.Util.ShowDialog("Error", "Video could not be downloaded");
                return;
            }
            // Always the same fixed path, so each download replaces the previous video2.mp4.
            this.mediaElement.Source = new Uri(Utils.SystemConfiguration.GetApplicationData() + "\\video2.mp4", UriKind.RelativeOrAbsolute);
            this.mediaElement.Play();
        }
    }
}
