/*
 * A date/time entry field that combines a text box, a calendar popup and a clock, styled from
 * AppTheme and from the user's window-size and font-size settings. Callers construct it, call
 * Initialize with a type string, and then usually call setDateFormat and SetLabel. Later steps
 * check that type string for substrings such as "Req", "time" or "readonly". Picking a calendar
 * date writes the text in the stored format, merges in the clock's time when needed, and then
 * either focuses the text box or forwards the text through NETKeyListener when the box is
 * disabled. Hint, helper and colour values are change-notifying properties.
 */
using FlexiDesktop.Beans;
using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FlexiDesktop.Controls
{
    public partial class FlexiDateCustom : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// .NET custom format string read by the Text setter and the calendar handler; set through
        /// setDateFormat, and given a default by the calendar handler if it is still empty.
        /// </summary>
        public string format;
        /// <summary>
        /// Only stored and returned here; set true by SetReadonlyAndBackground for a "readonly"
        /// type, or through the ReadOnly property.
        /// </summary>
        private bool readOnly = false;
        /// <summary>
        /// Assigned by Initialize; SetLabel and the calendar handler call methods on it, so
        /// Initialize must run before either of them.
        /// </summary>
        private string type;
        private string _hint;
        private System.Windows.Media.Brush _hintTextColor;
        private System.Windows.Media.Brush helperTextColor;
        private string helperText;
        public string ControlName;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public FlexiDateCustom()
        {
            // The view model is assigned before InitializeComponent so bindings created while the
            // XAML loads resolve against it.
            this.DataContext = new PickersViewModel();
            InitializeComponent();
        }

        /// <summary>
        /// Order matters here. SetReadonlyAndBackground sets the foreground brush and then reads it
        /// to choose the read-only fill. ApplyCustomStyleSettings runs last, so under "Custom" and
        /// "Redwood" its white background replaces the yellow or gray fill set earlier.
        /// </summary>
        public void Initialize(string type)
        {
            this.type = type;
            ApplyLayout();
            ApplyFontSettings();
            ApplyStyleSettings(type);
            SetFloatingLabelAndAlignment();
            SetReadonlyAndBackground(type);
            ApplyCustomStyleSettings(type);
        }

        /// <summary>
        /// Splits the row into star-sized label and field columns plus one fixed pixel column. With
        /// a floating label, the label column gets no share and the hint carries the caption.
        /// Otherwise, on "Full Screen", 25 and 70 stars give the label about 26% and the field
        /// about 74% of the width left after the pixel column.
        /// </summary>
        private void ApplyLayout()
        {
            bool isFullScreen = SystemConfiguration.UserConfig["WINDOW_SIZE"].Equals("Full Screen");
            bool device = SystemConfiguration.UserConfig["WINDOW_SIZE"].Equals("Device");

            if (AppTheme.FloatingLabel)
            {
                col1.Width = new GridLength(0, GridUnitType.Star);
                col2.Width = new GridLength(isFullScreen ? 88 : 84, GridUnitType.Star);
                lbl.Visibility = Visibility.Hidden;
            }
            else
            {
                col1.Width = new GridLength(isFullScreen ? 25 : (device ? 35 : 21), GridUnitType.Star);
                col2.Width = new GridLength(isFullScreen ? 70 : (device ? 65 : 61), GridUnitType.Star);
                lbl.Visibility = Visibility.Visible;
            }
            // The third column is fixed at 10 pixels on "Device" and 30 pixels otherwise.
            col3.Width = new GridLength(device ? 10 : 30, GridUnitType.Pixel);
        }

        private void ApplyFontSettings()
        {
            // int.Parse throws if the FONT_SIZE setting is not an integer.
            int fontSize = int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
            // Fonts above 16 lift the floating hint further and shrink it to half scale: sizes 17
            // to 21 use offset -16, and 22 and up use -18. Sizes of 16 or less get no view margin
            // and a -13 offset.
            if (fontSize > 16)
            {
                if (fontSize > 16 && fontSize < 22)
                {
                    MaterialDesignThemes.Wpf.HintAssist.SetFloatingOffset(txt, new Point(1, -16));
                }
                else
                {
                    MaterialDesignThemes.Wpf.HintAssist.SetFloatingOffset(txt, new Point(1, -18));
                }
                MaterialDesignThemes.Wpf.TextFieldAssist.SetTextBoxViewMargin(txt, new Thickness(0, 5, 0, 5));
                MaterialDesignThemes.Wpf.HintAssist.SetFloatingScale(txt, 0.5);
            }
            else
            {
                MaterialDesignThemes.Wpf.TextFieldAssist.SetTextBoxViewMargin(txt, new Thickness(0));
                MaterialDesignThemes.Wpf.HintAssist.SetFloatingOffset(txt, new Point(1, -13));
            }
        }

        /// <summary>
        /// Maps the theme's text field style to a Material Design text box style; styles not
        /// listed, such as "Custom" or "Redwood", keep the style the XAML gave.
        /// </summary>
        private void ApplyStyleSettings(string type)
        {
            switch (AppTheme.TextFieldStyle)
            {
                case "Rounded Box":
                case "Talvilix":
                case "NewUI":
                    txt.Style = FindResource("MaterialDesignOutlinedTextBox") as Style;
                    txt.Padding = new Thickness(6);
                    break;
                case "Underline":
                    txt.Style = FindResource("MaterialDesignFloatingHintTextBox") as Style;
                    break;
            }

            // The yellow fill marks required fields only when the theme asks for it.
            if (type.Contains("Req") && AppTheme.RequiredField == "Yellow Background")
            {
                txt.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
            }
        }

        private void SetFloatingLabelAndAlignment()
        {
            Margin = AppTheme.FloatingLabel ? new Thickness(0, 8, 0, 7) : new Thickness(0, 0, 0, 5);
            // Any alignment value other than "Left" or "Right", including null, centres the label.
            lbl.HorizontalAlignment = AppTheme.Alignment switch
            {
                "Left" => HorizontalAlignment.Left,
                "Right" => HorizontalAlignment.Right,
                _ => HorizontalAlignment.Center
            };
        }

        /// <summary>
        /// Resets the colours, the read-only flag and the hint and helper texts to defaults first,
        /// so a repeated Initialize starts again from the defaults rather than keeping earlier
        /// results.
        /// </summary>
        private void SetReadonlyAndBackground(string type)
        {
            var brushConverter = new System.Windows.Media.BrushConverter();
            System.Windows.Media.Brush colorBrush = (System.Windows.Media.Brush)brushConverter.ConvertFromString(AppTheme.BodyTextColor.ToString());
            // One body-colour brush goes to the label, the text and the hint. The ToString output
            // of AppTheme.BodyTextColor must be something BrushConverter accepts, or
            // ConvertFromString throws.
            lbl.Foreground = txt.Foreground = HintTextColor = colorBrush;

            readOnly = false;
            HelperText = "";
            HintTextbox = "";


            //Required field indicator 

            if ((AppTheme.TextFieldStyle.Equals("Redwood") || AppTheme.TextFieldStyle.Equals("Talvilix") || AppTheme.TextFieldStyle.Equals("NewUI")) && type.Contains("Req"))
            {
                // These styles mark a required field with a black hint and "Required" helper text,
                // in place of the asterisk that SetLabel adds under other styles.
                HintTextColor = System.Windows.Media.Brushes.Black;
                HelperText = "Required";
            }


            if (AppTheme.TextFieldStyle.Equals("Talvilix"))
            {
                System.Windows.Media.Brush bodyColorBrush = (System.Windows.Media.Brush)brushConverter.ConvertFromString(AppTheme.BodyColor.ToString());
                // Under "Talvilix" the hint gets the theme body colour as its background.
                MaterialDesignThemes.Wpf.HintAssist.SetBackground(txt, bodyColorBrush);
            }




            // Set readonly

            if (type.ToLower() == "readonly")
            {
                // The lowercase comparison matches "readOnly", "READONLY" and so on. A white
                // foreground gets a gray fill so the text stays visible; any other foreground,
                // including a non-solid brush, gets light gray. The field decoration is then
                // hidden.
                txt.Background = ((txt.Foreground as System.Windows.Media.SolidColorBrush)?.Color == System.Windows.Media.Colors.White) ? System.Windows.Media.Brushes.Gray : (System.Windows.Media.Brush)brushConverter.ConvertFromString("#FFE0E0E0");
                readOnly = true;
                MaterialDesignThemes.Wpf.TextFieldAssist.SetDecorationVisibility(txt, Visibility.Hidden);
            }


        }

        /// <summary>
        /// For "Custom" and "Redwood", draws the frame with borderFilled instead of the text box's
        /// own border. For other styles, hides that frame and colours the lookup and clear buttons
        /// with the theme button colour. Last, it shows the clock column only for types containing
        /// "time".
        /// </summary>
        private void ApplyCustomStyleSettings(string type)
        {
            var brushConverter = new System.Windows.Media.BrushConverter();
            if (AppTheme.TextFieldStyle == "Custom" || AppTheme.TextFieldStyle == "Redwood")
            {
                txt.Padding = new Thickness(8, 0, 0, 0);
                txt.Background = System.Windows.Media.Brushes.White;
                borderFilled.BorderBrush = (System.Windows.Media.Brush)brushConverter.ConvertFromString("#FFB5B5B5");
                // This comparison is case-sensitive, so only the exact type "readOnly" gets the
                // light gray frame and button panel here.
                borderFilled.Background = pnlButtonInside.Background = type.Equals("readOnly") ? (System.Windows.Media.Brush)brushConverter.ConvertFromString("#FFE0E0E0") : System.Windows.Media.Brushes.White;
                lovIcon.Foreground = (System.Windows.Media.Brush)brushConverter.ConvertFromString(AppTheme.TextFieldStyle == "Redwood" ? "#FF007486" : "#FF616161");
                borderFilled.BorderThickness = new Thickness(1);
                txt.BorderThickness = new Thickness(0);
                colt2.Width = new GridLength(50, GridUnitType.Pixel);
                MaterialDesignThemes.Wpf.TextFieldAssist.SetDecorationVisibility(txt, Visibility.Hidden);
            }
            else
            {
                borderFilled.Background = System.Windows.Media.Brushes.Transparent;
                borderFilled.BorderBrush = System.Windows.Media.Brushes.Transparent;
                borderFilled.BorderThickness = new Thickness(0);
                MaterialDesignThemes.Wpf.TextFieldAssist.SetDecorationVisibility(txt, Visibility.Visible);
                // Every style in this branch except "Talvilix" and "NewUI" gets square corners;
                // those two keep their existing corner radius.
                if(AppTheme.TextFieldStyle != "Talvilix" && !AppTheme.TextFieldStyle.Equals("NewUI"))
                {
                    MaterialDesignThemes.Wpf.TextFieldAssist.SetTextFieldCornerRadius(txt, new CornerRadius(0));
                }
                System.Windows.Media.Brush colorBrush = (System.Windows.Media.Brush)brushConverter.ConvertFromString(AppTheme.ButtonColor.ToString());
                btnLov.Background = btnClear.Background = colorBrush;
                btnClear.Style = FindResource("MaterialDesignRaisedButton") as Style;
                
                colt2.Width = new GridLength(49, GridUnitType.Pixel);
            }

            // Contains is case-sensitive, so "time" must be lowercase in the type. The clock
            // column collapses to zero width whenever the clock is hidden.
            ClockControl.Visibility = type.Contains("time") ? Visibility.Visible : Visibility.Hidden;
            timeCol.Width = type.Contains("time") ? GridLength.Auto : new GridLength(0);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// This setter and the ones below raise PropertyChanged only when the value differs.
        /// Brushes are compared by reference, so a new brush of the same colour still notifies.
        /// </summary>
        public string HintTextbox
        {
            get { return _hint; }
            set
            {
                if (value != _hint)
                {
                    _hint = value;
                    OnPropertyChanged("HintTextbox");
                }
            }
        }

        public System.Windows.Media.Brush HintTextColor
        {
            get { return _hintTextColor; }
            set
            {
                if (value != _hintTextColor)
                {
                    _hintTextColor = value;
                    OnPropertyChanged("HintTextColor");
                }
            }
        }

        /// <summary>
        /// Rewrites uppercase day and year letters and am/pm markers into .NET form; for example,
        /// "DD/MM/YYYY hh:mm a" becomes "dd/MM/yyyy hh:mm tt". If "tt" is present the clock uses
        /// 12-hour mode; otherwise it uses 24-hour mode.
        /// </summary>
        public void setDateFormat(string format)
        {
            this.format = format.Replace("D", "d").Replace("Y", "y").Replace("am", "tt").Replace("pm", "tt").Replace("a", "tt").Replace("p", "tt");
            if(this.format.Contains("tt"))
            {
                ClockControl.Is24Hours = false;
            }
            else
            {
                ClockControl.Is24Hours = true;
            }
        }

        /// <summary>
        /// Focuses the control first, then the inner text box so the caret lands there.
        /// </summary>
        public void SetFocus()
        {
            this.Focus();
            txt.Focus();
        }

        /// <summary>
        /// Reads type, so Initialize must run first. With a floating label, the caption goes into
        /// the hint, with "*" added for "Req" or "pwtxt" types unless the style already shows
        /// "Required" helper text. Without a floating label, the caption goes into lbl, with " *"
        /// added only when RequiredField is "Label with Asterik".
        /// </summary>
        public void SetLabel(string content)
        {
            if (AppTheme.FloatingLabel)
            {
                HintTextbox = content; if (((type.IndexOf("Req") >= 0 || type.IndexOf("pwtxt") >= 0) && !AppTheme.TextFieldStyle.Equals("Redwood") && !AppTheme.TextFieldStyle.Equals("Talvilix") && !AppTheme.TextFieldStyle.Equals("NewUI")))
                {
                    HintTextbox += "*";
                }
                
            }
            else
            {
                lbl.Text = content;
                if (type.IndexOf("Req") >= 0 && AppTheme.RequiredField == "Label with Asterik")
                {
                    lbl.Text += " *";
                }
            }
        }

        /// <summary>
        /// Setting the text reformats any value DateTime.Parse can read (current culture) into the
        /// stored format; text it cannot parse is shown unchanged. With no format set,
        /// ToString(null) gives the general date-and-time pattern.
        /// </summary>
        public string Text
        {
            get
            {
                return txt.Text;
            }
            set
            {
                try
                {
                    txt.Text = DateTime.Parse(value).ToString(format);
                }
                catch
                {
                    txt.Text = value;
                }
            }
        }

        /// <summary>
        /// Only reads and writes the flag; it does not itself change the text box.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }
            set
            {
                readOnly = value;
            }
        }

        public string HelperText
        {
            get { return helperText; }
            set
            {
                if (value != helperText)
                {
                    helperText = value;
                    OnPropertyChanged("HelperText");
                }
            }
        }

        public System.Windows.Media.Brush HelperTextColor
        {
            get { return helperTextColor; }
            set
            {
                if (value != helperTextColor)
                {
                    helperTextColor = value;
                    OnPropertyChanged("HelperTextColor");
                }
            }
        }


        /// <summary>
        /// Writes the picked date with en-US formatting, using "MM/dd/yyyy HH:mm:ss" when no format
        /// is set. For "time" types, the time part then comes from the clock instead of the
        /// selected date's midnight.
        /// </summary>
        private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection picks nothing.
            if (!CalendarControl.SelectedDate.HasValue)
                return;
            datePopup.IsOpen = false;
            if (string.IsNullOrEmpty(format))
            {
                format = "MM/dd/yyyy HH:mm:ss";
            }
            string delimeter = " ";
            // A comma in the format makes the comma the separator between the date and time parts;
            // otherwise the first space is used.
            if (format.Contains(","))
            {//only support , for yyyy, mm, dd, time sepration.
                delimeter = ",";
            }
            txt.Text = (CalendarControl.SelectedDate.Value.ToString(format, new System.Globalization.CultureInfo("en-US")));
            // There are three cases: a format with a year but no separator in the text, a format
            // with a year and a separator, or a time-only format with no year.
            if (type.IndexOf("time") >= 0)
            {
                if (format.ToLower().Contains("yy") && txt.Text.IndexOf(delimeter) < 0)
                {
                    // With no delimiter the parts cannot be split, so the picked date with the
                    // clock's time of day takes the whole format.
                    txt.Text = CalendarControl.SelectedDate.Value.Date.Add(ClockControl.Time.TimeOfDay).ToString(format, new System.Globalization.CultureInfo("en-US"));
                }
                else if (format.ToLower().Contains("yy"))
                {
                    // Keeps the text up to the first separator and formats the clock time with the
                    // rest of the format. For example, "dd/MM/yyyy HH:mm" keeps the date and
                    // appends the clock time as "HH:mm". This ToString uses the current culture,
                    // whose time separator can be a dot, so dots become colons.
                    txt.Text = txt.Text.Substring(0, txt.Text.IndexOf(delimeter)) + delimeter + ClockControl.Time.ToString(format.Substring(format.IndexOf(delimeter) + 1)).Replace(".", ":");
                }
                else
                {
                    // Formats without a year are treated as time-only, so the whole text becomes
                    // the clock time.
                    txt.Text = ClockControl.Time.ToString(format).Replace(".", ":");
                }
            }

            // A disabled box cannot take focus, so the text is passed to NETKeyListener.sendString
            // along with the control's Name.
            if (!txt.IsEnabled)
            {
                NETKeyListener.sendString("15", txt.Text, this.Name);
            }
            else
            {
                txt.Focus();
            }
        }

        /// <summary>
        /// A right click selects the whole text.
        /// </summary>
        private void txt_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            txt.SelectAll();
        }

    }
}
