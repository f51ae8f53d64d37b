/*
 * Generic one-value prompt. The caller sets isPassword before the window loads, and Loaded uses it
 * to reveal either the password box or the plain text box. It also applies the configured flow
 * direction, font and button colours, and removes the title-bar system menu. OK copies the
 * non-empty input into the static Util.inputValue and closes. Cancel closes without writing it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using FlexiDesktop.Beans;
using CefSharp;
using CefSharp.Wpf;
using System.Security.Policy;
using FlexiDesktop.Utils;

namespace FlexiDesktop {
    /// <summary>
    /// Interaction logic for InputBoxForm.xaml
    /// </summary>
    public partial class InputBoxForm : Window {
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000; //window menu system
        /// <summary>
        /// Read in Loaded and in btnChange_Click; changing it after load makes OK read a box other
        /// than the one shown.
        /// </summary>
        public bool isPassword;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public InputBoxForm() {
            this.InitializeComponent();
        }

        public Panel GetPanel() {
            return this.panel1;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // When FLOW_DIRECTION is missing the window keeps its existing direction; any value
            // other than "RTL" means left-to-right.
            if (SystemConfiguration.UserConfig["FLOW_DIRECTION"] != null) {
                if (SystemConfiguration.UserConfig["FLOW_DIRECTION"].Equals("RTL")) {
                    this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                } else {
                    this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                }
            }

            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // Clears only the WS_SYSMENU bit and writes all other style bits back as they were.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU); //remove the close button out of the titlebar no matter what
            // FONT_SIZE must parse as an integer, for example "16" gives 16; otherwise int.Parse
            // throws here.
            this.FontSize = int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
            if (!AppTheme.Font.Equals("Roboto")) {
                this.FontFamily = new FontFamily(AppTheme.Font);
            }

            BrushConverter bc = new BrushConverter();
            this.btnChange.FontSize = this.FontSize;
            this.btnChange.Background = (Brush)bc.ConvertFromString(AppTheme.ButtonColor.ToString());
            this.btnChange.Foreground = (Brush)bc.ConvertFromString(AppTheme.ButtonTextColor.ToString());
            this.btnCancel.FontSize = this.FontSize;
            this.btnCancel.Background = (Brush)bc.ConvertFromString(AppTheme.ButtonColor.ToString());
            this.btnCancel.Foreground = (Brush)bc.ConvertFromString(AppTheme.ButtonTextColor.ToString());

            // Only the box matching the mode is made visible here.
            if (isPassword) {
                this.txtInputPw.Visibility = Visibility.Visible;
            } else {
                this.txtInput.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Empty input shows a message, refocuses the box and keeps the dialog open. Whitespace
        /// counts as input.
        /// </summary>
        private void btnChange_Click(object sender, RoutedEventArgs e) {
            if (isPassword) {
                if (this.txtInputPw.Password.Equals("")) {
                    MessageBox.Show("Please input value");
                    this.txtInputPw.Focus();
                    return;
                }

                Util.inputValue = this.txtInputPw.Password;
            } else {
                if (this.txtInput.Text.Equals("")) {
                    MessageBox.Show("Please input value");
                    this.txtInput.Focus();
                    return;
                }
                Util.inputValue = this.txtInput.Text;
            }
            
            this.Close();
        }

        /// <summary>
        /// Util.inputValue is not touched, so it keeps whatever value it held before this dialog
        /// opened.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
