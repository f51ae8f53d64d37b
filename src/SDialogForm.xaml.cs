/*
 * A dialog for messages, confirmations or input; its behaviour depends on the public type field.
 * The type and message fields must be set before the window loads. Loading applies the configured
 * font size, the theme font and the theme button colours, and puts the message into both the text
 * box and the label. It then shows the controls for the chosen type. Either button closes the
 * window, and only Yes or OK in Confirm or Message mode sets DialogResult to true.
 */
using FlexiDesktop.Beans;
using FlexiDesktop.Controls;
using FlexiDesktop.Utils;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for SDialogForm.xaml
    /// </summary>
    public partial class SDialogForm : Window
    {
        /// <summary>
        /// Goes into both txtMessage and lblMessage, and the chosen type decides which one is
        /// visible.
        /// </summary>
        public string message;
        public string[] options;
        private string title;
        private String action;
        /// <summary>
        /// Compared with "Input", "Confirm" and "Message". Any other value gets the message layout
        /// with a single OK button. btn_Click calls Equals on it, so it needs a value before any
        /// click.
        /// </summary>
        public String type;

        /// <summary>
        /// Subscribes to a static system event on every construction and unsubscribes when the
        /// dialog closes, so a closed dialog is not kept referenced by SystemEvents.
        /// </summary>
        public SDialogForm()
        {
            InitializeComponent();
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            Closed += (s, e) => Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Acts only on resume, forcing a layout pass; other power mode changes are ignored.
            if (e.Mode == PowerModes.Resume)
            {

                UpdateLayout();

            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            if(type.Equals("Confirm") || type.Equals("Message"))
            {
                // Matches on the button caption. In Input mode the OK button never gets here, so
                // that dialog closes without a true result.
                if((sender as Button).Content.Equals("Yes") || (sender as Button).Content.Equals("OK"))
                {
                    var window = Window.GetWindow(this);
                    window.DialogResult = true;
                }
            }
            // Every click closes the window. When DialogResult was not set, as for No or Input's
            // OK, ShowDialog returns false.
            var win = Window.GetWindow(this);
            win.Close();
            
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // int.Parse of the configured value, so "16" gives 16. A missing or empty value uses
            // 14.
            if (!string.IsNullOrEmpty(SystemConfiguration.UserConfig["FONT_SIZE"]))
            {
                this.FontSize = int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
            }
            else
            {
                this.FontSize = 14;
            }
            // Font
            if (!Beans.AppTheme.Font.Equals("Roboto"))
            {
                this.FontFamily = new FontFamily(Beans.AppTheme.Font);
            }

            // Theme colours are turned into text and parsed back into brushes. ToString must
            // therefore give a form BrushConverter accepts, such as "#FF112233" or a named colour.
            BrushConverter bc = new BrushConverter();
            btnYes.FontSize = this.FontSize;
            btnYes.Background = (Brush)bc.ConvertFromString(Beans.AppTheme.ButtonColor.ToString());
            btnYes.Foreground = (Brush)bc.ConvertFromString(Beans.AppTheme.ButtonTextColor.ToString());
            btnNo.FontSize = this.FontSize;
            btnNo.Background = (Brush)bc.ConvertFromString(Beans.AppTheme.ButtonColor.ToString());
            btnNo.Foreground = (Brush)bc.ConvertFromString(Beans.AppTheme.ButtonTextColor.ToString());

            txtMessage.Text = message;
            lblMessage.Text = message;

            // Input layout: the label shows the prompt, the input box takes the reply, only an OK
            // button shows, and focus starts in the input box.
            if (type == "Input")
            {
                txtInput.Visibility = Visibility.Visible;
                lblMessage.Visibility = Visibility.Visible;
                txtMessage.Visibility = Visibility.Hidden;
                txtMessage.IsReadOnly = false;

                btnYes.Content = "OK";
                btnNo.Visibility = Visibility.Hidden;

                txtInput.Focus();

            }
            else
            {
                txtInput.Visibility = Visibility.Hidden;
                lblMessage.Visibility = Visibility.Hidden;
                txtMessage.Visibility = Visibility.Visible;
                txtMessage.IsReadOnly = true;

                // Confirm gets Yes and No; Message and any other type get only OK.
                if (type == "Confirm")
                {
                    btnYes.Content = "Yes";
                    btnNo.Visibility = Visibility.Visible;
                }
                else
                {
                    btnYes.Content = "OK";
                    btnNo.Visibility = Visibility.Hidden;
                }
                if (SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("YES")) // Enable Accessibility
                {
                    txtMessage.Focus();
                }
                // Clears the selection and puts the caret at the start of the message.
                txtMessage.Select(0, 0);

            }

            // This runs last, so with "NO" the Yes/OK button takes focus even in Input mode. With
            // "YES" the message box got focus above, and any other value leaves focus where the
            // earlier steps put it.
            if (SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("NO"))
            {
                btnYes.Focus();
            }


        }
    }
}
