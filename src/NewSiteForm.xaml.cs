/*
 * Adds a site entry (name, host, port, secure flag) to Site.txt in the application-data folder.
 * The caller must set Sites to the existing comma-separated lines before Create is clicked.
 * SiteHelper, HostHelper and PortHelper carry "Required" messages through INotifyPropertyChanged.
 * On Create the inputs are validated in order and checked against Sites for a duplicate name. The
 * whole file is then rewritten, with every old entry marked N and the new one Y, before
 * Util.siteForm.NeedRefresh is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FlexiDesktop.Utils;
using DevExpress.Xpf.PropertyGrid;
using DevExpress.Xpf.Docking;
using Microsoft.Web.WebView2.Core;
using CefSharp;
using Microsoft.Win32;
using FlexiDesktop.Personalization;
using FlexiDesktop.Beans;

namespace FlexiDesktop {
    /// <summary>
    /// Interaction logic for NewSiteForm.xaml
    /// </summary>
    public partial class NewSiteForm : Window, INotifyPropertyChanged {
        /// <summary>
        /// Backing fields for the validation messages; an empty string means no message.
        /// </summary>
        private string siteHelper;
        private string hostHelper;
        private string portHelper;

        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000; //window menu system

        private List<string> sites;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public event PropertyChangedEventHandler PropertyChanged;

        public NewSiteForm() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Called only by the helper setters, and only when a value really changes, so bound
        /// messages update.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string HostHelper {
            get { return this.hostHelper; }
            set {
                // String != compares text, so assigning the same message again raises nothing.
                if (value != this.hostHelper) {
                    this.hostHelper = value;
                    OnPropertyChanged("HostHelper");
                }
            }
        }

        public string PortHelper {
            get { return this.portHelper; }
            set {
                if (value != this.portHelper) {
                    this.portHelper = value;
                    OnPropertyChanged("PortHelper");
                }
            }
        }

        public string SiteHelper {
            get { return this.siteHelper; }
            set {
                if (value != this.siteHelper) {
                    this.siteHelper = value;
                    OnPropertyChanged("SiteHelper");
                }
            }
        }

        /// <summary>
        /// Each line needs at least five comma-separated fields, because btnCreate_Click reads
        /// indexes 0 to 4.
        /// </summary>
        public List<string> Sites {
            get {
                return sites;
            }

            set {
                this.sites = value;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (SystemConfiguration.UserConfig["FLOW_DIRECTION"] != null) {
                if (SystemConfiguration.UserConfig["FLOW_DIRECTION"].Equals("RTL")) {
                    this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                } else {
                    this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                }
            }

            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU); //remove the close button out of the titlebar no matter what
            this.FontSize = int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
            if (!AppTheme.Font.Equals("Roboto")) {
                this.FontFamily = new FontFamily(AppTheme.Font);
            }
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e) {
            // Clearing all helpers first removes the previous attempt's message, so after each
            // click at most one "Required" is shown.
            SiteHelper = "";
            HostHelper = "";
            PortHelper = "";

            // Emptiness is tested on the trimmed text, but the untrimmed text is what gets
            // compared and saved, so " main" is stored with its space.
            if (this.txtSite.Text.Trim() == string.Empty) {
                this.txtSite.Focus();
                SiteHelper = "Required";

                return;
            }

            // Failures here show a dialog instead of a helper message.
            if (Util.HasSpecialCharacter(this.txtSite.Text)) {
                Util.ShowDialog("Message", "Invalid value, cannot contain special character", "Message");
                this.txtSite.Focus();
                return;
            }

            if (this.txtHost.Text.Trim() == string.Empty) {
                HostHelper = "Required";

                this.txtHost.Focus();
                return;
            }

            if (Util.HasSpecialCharacter(this.txtHost.Text)) {
                Util.ShowDialog("Message", "Invalid value, cannot contain special character", "Message");
                this.txtHost.Focus();
                return;
            }

            if (this.txtPort.Text.Trim() == string.Empty) {
                PortHelper = "Required";

                this.txtPort.Focus();
                return;
            }

            // Only one or more digits pass: "8080" and "99999" pass, while "80a", "-1" and " 80"
            // fail. No range is checked, and the port box is not focused.
            Regex pattern = new Regex(@"^\d+$");
            bool match = pattern.IsMatch(txtPort.Text);
            if (!match) {
                Util.ShowDialog("Message", "Please input numeric value for port", "Message");
                return;
            }

            // An entry counts as a duplicate when its site name, the line's first field, is the
            // typed site text.
            for (int i = 0; i < sites.Count; i++) {
                // The comparison is case-sensitive and untrimmed, so "Main" and "main" count as
                // different sites.
                if (sites[i].Split(',')[0].Equals(txtSite.Text)) {
                    Util.ShowDialog("Message", "Site already exists. Please use the existing site.", "Message");
                    return;
                }
            }

            // Opened with append false, so the file is truncated and ends up holding exactly the
            // lines written below.
            StreamWriter file = new StreamWriter(Path.Combine(SystemConfiguration.GetApplicationData(), "Site.txt"), false);
            if (sites.Count > 0) {
                for (int i = 0; i < sites.Count; i++) {
                    string[] values = sites[i].Split(',');
                    // The fourth field of every old entry is rewritten as N, and fields after
                    // index 4 are not kept, so after a save only the new line carries Y.
                    file.WriteLine(values[0] + "," + values[1] + "," + values[2] + ",N," + values[4]);
                }
            }
            // IsChecked is a nullable bool, so this writes "True" or "False", or an empty field
            // when it is null.
            file.WriteLine(this.txtSite.Text + "," + this.txtHost.Text + "," + this.txtPort.Text + ",Y," + this.chkSecure.IsChecked.ToString());
            file.Flush();
            file.Close();
            // Set only after the file is flushed and closed.
            Util.siteForm.NeedRefresh = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
