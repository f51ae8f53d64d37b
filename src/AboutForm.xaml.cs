/*
 * Shows the about window. On load it appends the running version to the name label, copies the
 * label text into its automation help text, applies any configured flow direction and focuses the
 * label. Clicking the link starts a process whose file name is the link's target URI.
 */
using FlexiDesktop.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for AboutForm.xaml
    /// </summary>
    public partial class AboutForm : Window
    {
        public AboutForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblName.Text += FlexiDesktop.Utils.Util.GetRunningVersion().Major.ToString() + "."
                + FlexiDesktop.Utils.Util.GetRunningVersion().Minor.ToString() + "."
                + FlexiDesktop.Utils.Util.GetRunningVersion().Build.ToString() + "."
                + FlexiDesktop.Utils.Util.GetRunningVersion().MinorRevision.ToString();

            // Screen readers get the whole label text, version included; the ?? turns a null text
            // into an empty string.
            System.Windows.Automation.AutomationProperties.SetHelpText(lblName, lblName.Text ?? "");

            // If the key is missing, the window keeps its current flow direction. Any value other
            // than "RTL" forces left-to-right.
            if (SystemConfiguration.UserConfig["FLOW_DIRECTION"] != null)
            {
                if (SystemConfiguration.UserConfig["FLOW_DIRECTION"].Equals("RTL"))
                {
                    FlowDirection = FlowDirection.RightToLeft;
                }
                else
                {
                    FlowDirection = FlowDirection.LeftToRight;
                }
            }

            lblName.Focus();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = hlSite.NavigateUri.ToString() });
        }
    }
}
