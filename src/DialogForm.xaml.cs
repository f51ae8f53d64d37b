/*
 * Shows a message or a one-line prompt and reports the user's answer through NETKeyListener.
 * Window_Loaded applies the user configuration and theme, removes the title-bar system menu,
 * builds one button per entry in options, and picks message or input mode from type. btn_Click
 * sends action 51 with the typed text in input mode, or action 48 or 50 for the chosen option. It
 * then sets Util.isButtonAction and closes the dialog. Window_PreviewKeyDown lets Ctrl+letter and
 * function keys press the matching button. The message box grows with its text, up to the screen
 * height.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using FlexiDesktop.Beans;
using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using Newtonsoft.Json;



namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for DialogForm.xaml
    /// </summary>
    public partial class DialogForm : Window
    {

        /// <summary>
        /// Text shown either in the read-only message box or as the label above the input box.
        /// </summary>
        public string message;
        /// <summary>
        /// Labels for the buttons, one each and in order; null leaves a single OK button.
        /// </summary>
        public string[] options;
        private string title;
        /// <summary>
        /// Tag of the pressed button as text, set in btn_Click.
        /// </summary>
        private string action;
        /// <summary>
        /// Any non-empty value puts the dialog in input mode instead of message mode.
        /// </summary>
        public string type;

        /// <summary>
        /// Win32 index of the window style value and the style bit for the title-bar system menu;
        /// Window_Loaded uses them to remove that menu and its close button.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public DialogForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gives callers the panel that holds the option buttons.
        /// </summary>
        public Panel GetPanel()
        {
            return panel1;
        }

        /// <summary>
        /// A FLOW_DIRECTION of "RTL" mirrors the layout, any other value forces left-to-right, and
        /// a null value leaves the direction as it is.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {           
            if (SystemConfiguration.UserConfig["FLOW_DIRECTION"] != null)
            {
                if (SystemConfiguration.UserConfig["FLOW_DIRECTION"].Equals("RTL")){                   
                    FlowDirection = FlowDirection.RightToLeft;                  
                }
                else
                {                    
                    FlowDirection = FlowDirection.LeftToRight;    
                }
            }

            var hWnd = new WindowInteropHelper(this).Handle;

            // Clears only the system-menu bit and keeps every other style bit, so the title bar
            // loses its system menu and close button.
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) & ~WS_SYSMENU);

            // FONT_SIZE must parse as an integer, or int.Parse throws. The font family is changed
            // only when the theme names a font other than Roboto.
            FontSize = int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
            if (!AppTheme.Font.Equals("Roboto"))
            {
                FontFamily = new System.Windows.Media.FontFamily(AppTheme.Font);
            }

            // Turns the theme colours' string forms into brushes for the buttons.
            System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();

            
            btn1.FontSize = FontSize;
            btn1.Background = (System.Windows.Media.Brush)bc.ConvertFromString(AppTheme.ButtonColor.ToString());
            btn1.Foreground = (System.Windows.Media.Brush)bc.ConvertFromString(AppTheme.ButtonTextColor.ToString());

            if (options!=null)
            {               

                // The first option reuses the existing first child of panel1. Each later option
                // gets a new 300 by 40 button with the same styling and the same click and key
                // handlers. Tags are 1-based, so options Yes and No give Tags 1 and 2, which
                // btn_Click sends as the action.
                for (int i = 0; i < options.Length; i++)
                {
                    if (i == 0)
                    {                        
                        ((Button)panel1.Children[i]).Content = options[i];
                        ((Button)panel1.Children[i]).Tag = i + 1;
                    }
                    else
                    {
                        Button btn = new Button();

                        btn.Name = "btn" + (i + 1).ToString();
                        
                        btn.FontSize = FontSize;
                        btn.Background = (System.Windows.Media.Brush)bc.ConvertFromString(AppTheme.ButtonColor.ToString());
                        btn.Foreground = (System.Windows.Media.Brush)bc.ConvertFromString(AppTheme.ButtonTextColor.ToString());
                        btn.Tag = i + 1;   
                        btn.Content = options[i];
                        btn.Width = 300;
                        btn.Height = 40;
                        btn.Click += new RoutedEventHandler(btn_Click);
                        btn.KeyDown += Button_KeyDown;

                        btn.Margin = new Thickness(74, 0, 74, 5);
                        panel1.Children.Add(btn);
                    }
                }
            }
            else
            {
                btn1.Content = "OK";                
            }

            // Input mode: the message becomes the label. A message that mentions "password" in any
            // letter case switches to the masked box, which then takes focus.
            if (!String.IsNullOrEmpty(type))
            {
                lblMessage.Visibility = Visibility.Visible;
                lblMessage.Text = message;
                txtMessage.Visibility = Visibility.Hidden;
                txtMessage.IsReadOnly = false;

                if (lblMessage.Text.ToLower().Contains("password"))
                {
                    txtInput.Visibility= Visibility.Hidden;
                    txtInputPw.Visibility = Visibility.Visible;
                    txtInputPw.Focus();
                }
                else
                {
                    txtInput.Visibility = Visibility.Visible;
                    txtInputPw.Visibility = Visibility.Hidden;
                    txtInput.Focus();
                }
                
                
            }
            else
            {
                // Message mode: both input boxes are hidden, and the message goes in the read-only
                // box with the caret at its start and nothing selected.
                txtInput.Visibility = Visibility.Hidden;
                txtInputPw.Visibility = Visibility.Hidden;
                lblMessage.Visibility = Visibility.Hidden;
                txtMessage.Text = message;
                txtMessage.Visibility = Visibility.Visible;
                txtMessage.IsReadOnly = true;
                
                txtMessage.Select(0, 0);

                // Focus goes to the message box only when ACCESSIBILITY is YES; otherwise the
                // first button takes it.
                if (SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("YES")) //If config accessibility is true, set focus on message box
                {
                    txtMessage.Focus();
                }           
                else
                {   
                    btn1.Focus();
                }

            }
            
          
        }
        /// <summary>
        /// Marks Return as handled on the added buttons so the key stops bubbling up to the window.
        /// </summary>
        private void Button_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
                
        }
        /// <summary>
        /// Sends the user's answer and closes the dialog. In input mode the typed text, or the
        /// password when the label mentions "password", goes as action 51; if both boxes are empty,
        /// action 51 is sent with no value. In message mode, the option's Tag or its function-key
        /// name is sent. Window_PreviewKeyDown also calls this with a null event argument, which is
        /// not used here.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(type))
            {

                if (!string.IsNullOrEmpty(txtInput.Text) || !String.IsNullOrEmpty(txtInputPw.Password))
                {
                    if (lblMessage.Text.ToLower().Contains("password")){
                        NETKeyListener.sendString("51", txtInputPw.Password);
                    }
                    else
                    {
                        NETKeyListener.sendString("51", txtInput.Text); 
                    }
                    
                }
                else
                {
                    NETKeyListener.sendAction("51");
                }
                
            }
            else
            {
                title = this.Title;
                // The Tag is turned into text by appending an empty string, so a null Tag gives an
                // empty action.
                action = ((FrameworkElement)sender).Tag + string.Empty;
                string text = ((ContentControl)sender).Content?.ToString() ?? "";
                // An option labelled with a function key, such as "F5: Save", sends the key name
                // before the first colon as action 48; every other option is sent as action 50
                // with its Tag and the window title.
                string[] values = text.Split(':');
                // Answering Yes to a message that mentions continuing an old session clears
                // Util.isLoginPage.
                if (text.Equals("Yes") && message.ToLower().IndexOf("continue old session") >= 0)
                {
                    Util.isLoginPage = false;
                }
                
                if (text.Contains("F1:") || text.Contains("F2:") || text.Contains("F3:") || 
                                    text.Contains("F4:") || text.Contains("F5:") || text.Contains("F6:") || 
                                    text.Contains("F7:") || text.Contains("F8:") || text.Contains("F9:") || 
                                    text.Contains("F10:") || text.Contains("F11:") || text.Contains("F12:"))
                {
                    // values[0] is the text before the first colon with any Ctrl- prefix removed,
                    // so "Ctrl-F5: Save" sends F5.
                    NETKeyListener.sendString("48", "", values[0].Replace("Ctrl-", ""));
                }
                else
                {                    
                    NETKeyListener.sendString("50", action, Title);
                }
                    
            }

            // Set on every path before the dialog closes.
            Util.isButtonAction = true;
            Close();
        }
        

        /// <summary>
        /// Ctrl with a letter, or any of F1 to F12 with or without Ctrl, acts as a shortcut and is
        /// kept from the focused control. Ctrl+C and Ctrl+V pass through so copying and pasting
        /// still work. A key presses every button whose label contains "Ctrl-" plus the key name,
        /// or the key name plus a colon; Ctrl+S matches "Ctrl-S" and F5 matches "F5: Save". With no
        /// children in the panel, the key name is sent as action 48 and the dialog closes.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs keyevent)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || (keyevent.Key >= Key.F1 && keyevent.Key <= Key.F12))
            {
                if (keyevent.Key != Key.C && keyevent.Key != Key.V)
                {
                    if ((keyevent.Key >= Key.A && keyevent.Key <= Key.Z) || (keyevent.Key >= Key.F1 && keyevent.Key <= Key.F12))
                    {
                        keyevent.Handled = true;
                        if (panel1.Children.Count > 0)
                        {
                            for (int i = 0; i < panel1.Children.Count; i++)
                            {
                                if (panel1.Children[i] is Button)
                                {
                                    if (((Button)panel1.Children[i]).Content.ToString().Contains("Ctrl-" + keyevent.Key.ToString()) || ((Button)panel1.Children[i]).Content.ToString().Contains(keyevent.Key.ToString() + ":"))
                                    {
                                        btn_Click(panel1.Children[i], null);
                                    }

                                }
                            }
                        }
                        else
                        {
                            NETKeyListener.sendString("48", "", keyevent.Key.ToString());
                            this.Close();
                        }
                    }
                }
            }
           
        }

        /// <summary>
        /// Resizes the message box to fit its wrapped text, but never taller than the primary
        /// screen height less 40 per panel child; on a 1080-high screen with three buttons the cap
        /// is 960.
        /// </summary>
        private void txtMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox txtbox)
            {
                // Calculate the height needed to fit the text
                double textHeight = GetTextHeight(txtbox.Text, txtbox.FontFamily, txtbox.FontSize, txtbox.ActualWidth);
                double availableScreenHeight = SystemParameters.PrimaryScreenHeight - (panel1.Children.Count * 40); // Subtract space for the buttons

                txtbox.Height = Math.Min(textHeight, availableScreenHeight);
            }
        }

        /// <summary>
        /// Measures the text in a wrapping TextBlock of the box's width with unlimited space, then
        /// adds 70 to the measured height; three 20-high lines give 130.
        /// </summary>
        private double GetTextHeight(string text, System.Windows.Media.FontFamily fontFamily, double fontSize, double textBoxWidth)
        {
            TextBlock textBlock = new TextBlock
            {
                Text = text,
                FontFamily = fontFamily,
                FontSize = fontSize,
                TextWrapping = TextWrapping.Wrap,
                Width = textBoxWidth
            };
            
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));           

            return textBlock.DesiredSize.Height + 70 ;
        }
    }
}
