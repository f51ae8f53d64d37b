/*
 * Lets the user replace the kiosk password. On load the window takes its flow direction, font and
 * button colours from the user configuration and the theme, and loses its title-bar system menu.
 * On Change the old password is checked against Util.kioskPassword. The new password is then
 * stored encrypted in System.key under the application-data folder, and the in-memory copy is
 * updated to match.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FlexiDesktop.Utils;
using System.IO;
using FlexiDesktop.Beans;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace FlexiDesktop {
    /// <summary>
    /// Interaction logic for ChangePasswordForm.xaml
    /// </summary>
    public partial class ChangePasswordForm : Window {
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000; //window menu system

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public ChangePasswordForm() {
            this.InitializeComponent();
        }

        public Panel GetPanel() {
            return this.panel1;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // FLOW_DIRECTION is optional: when it is absent the window keeps the direction it
            // already has, and any value other than "RTL" forces left-to-right.
            if (SystemConfiguration.UserConfig["FLOW_DIRECTION"] != null) {
                if (SystemConfiguration.UserConfig["FLOW_DIRECTION"].Equals("RTL")) {
                    this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                } else {
                    this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                }
            }

            // The handle exists here because Loaded is raised after the native window has been
            // created.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // ANDing with the complement clears only the WS_SYSMENU bit, so every other style bit
            // is written back unchanged.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU); //remove the close button out of the titlebar no matter what
            // FONT_SIZE must hold an integer string such as "14"; a missing or non-numeric value
            // makes int.Parse throw inside this handler.
            this.FontSize = int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
            // With "Roboto" the window keeps the FontFamily it already has; any other theme font
            // name replaces it.
            if (!AppTheme.Font.Equals("Roboto")) {
                this.FontFamily = new FontFamily(AppTheme.Font);
            }

            // Both buttons get the same size and colours; each colour is converted to a brush from
            // its string form.
            BrushConverter bc = new BrushConverter();
            this.btnChange.FontSize = this.FontSize;
            this.btnChange.Background = (Brush)bc.ConvertFromString(AppTheme.ButtonColor.ToString());
            this.btnChange.Foreground = (Brush)bc.ConvertFromString(AppTheme.ButtonTextColor.ToString());
            this.btnCancel.FontSize = this.FontSize;
            this.btnCancel.Background = (Brush)bc.ConvertFromString(AppTheme.ButtonColor.ToString());
            this.btnCancel.Foreground = (Brush)bc.ConvertFromString(AppTheme.ButtonTextColor.ToString());
        }

        /// <summary>
        /// The checks run in order, and each failure shows a message, focuses the box and returns,
        /// so nothing is written until all three pass.
        /// </summary>
        private void btnChange_Click(object sender, RoutedEventArgs e) {
            if (this.txtInputOld.Password.Equals("")) {
                MessageBox.Show("Please input Old password");
                this.txtInputOld.Focus();
                return;
            }

            // The comparison is exact and case-sensitive, against the in-memory password.
            if (!this.txtInputOld.Password.Equals(Util.kioskPassword)) {
                MessageBox.Show("Invalid old password");
                this.txtInputOld.Focus();
                return;
            }

            // Only emptiness is checked, so any non-empty text, including spaces, is accepted.
            if (this.txtInputNew.Password.Equals("")) {
                MessageBox.Show("Please input New password");
                this.txtInputNew.Focus();
                return;
            }
            
            // The file is written before the in-memory value changes, so if writing throws,
            // Util.kioskPassword keeps the old password. Any existing System.key is overwritten.
            File.WriteAllText(Path.Combine(Utils.SystemConfiguration.GetApplicationData(), "System.key"), Util.EncryptPlainTextToCipherText(this.txtInputNew.Password));
            Util.kioskPassword = this.txtInputNew.Password;

            MessageBox.Show("Save successfully");
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
