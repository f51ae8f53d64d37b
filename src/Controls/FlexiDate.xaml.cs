/*
 * Date entry control that wraps a Material Design date picker (txt) and a calendar dialog, and
 * styles both from AppTheme and SystemConfiguration.UserConfig. The constructor installs a
 * PickersViewModel as DataContext. Initialize(type) then sets layout, colours and hint state and
 * stores type, which SetLabel later reads, so Initialize must run before SetLabel. setDateFormat
 * fills the format field that the Text setter, the dialog closing handler and
 * txt_SelectedDateChanged all format dates with. The calendar dialog handlers pass the chosen date
 * through the view model's Date, and the hint and helper properties raise PropertyChanged for XAML
 * bindings.
 */
using FlexiDesktop.Beans;
using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using MaterialDesignThemes.Wpf;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FlexiDesktop.Controls
{
    public partial class FlexiDate : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private const string flexiPro = "Flexipro";
        private const string newUI = "NewUI";

        public FlexiDate()
        {
            // The view model set here is the object the calendar dialog handlers later cast
            // DataContext to, to read and write Date.
            DataContext = new PickersViewModel();
            InitializeComponent();
        }

        public string format;

        public void Initialize(string type)
        {
            string windowSize = SystemConfiguration.UserConfig["WINDOW_SIZE"];
            bool useFloatingLabel = AppTheme.FloatingLabel;

            switch (windowSize)
            {
                case "Full Screen":
                    // Widths are star ratios between the label and field columns. For example,
                    // Full Screen without a floating label gives 25:70, so the label gets 25/95 of
                    // the star space. With a floating label col1 collapses to 0 and the label is
                    // hidden, because the hint floats in the field instead.
                    col1.Width = new GridLength(useFloatingLabel ? 0 : 25, GridUnitType.Star);
                    col2.Width = new GridLength(useFloatingLabel ? 88 : 70, GridUnitType.Star);
                    col3.Width = new GridLength(30, GridUnitType.Pixel);
                    lbl.Visibility = useFloatingLabel ? Visibility.Hidden : Visibility.Visible;
                    break;
                case "Device":
                    col1.Width = new GridLength(useFloatingLabel ? 0 : 35, GridUnitType.Star);
                    col2.Width = new GridLength(useFloatingLabel ? 84 : 65, GridUnitType.Star);
                    col3.Width = new GridLength(10, GridUnitType.Pixel);
                    lbl.Visibility = useFloatingLabel ? Visibility.Hidden : Visibility.Visible;
                    break;
                default:
                    col1.Width = new GridLength(useFloatingLabel ? 0 : 21, GridUnitType.Star);
                    col2.Width = new GridLength(useFloatingLabel ? 84 : 61, GridUnitType.Star);
                    col3.Width = new GridLength(30, GridUnitType.Pixel);
                    lbl.Visibility = useFloatingLabel ? Visibility.Hidden : Visibility.Visible;
                    break;
            }

            // Configure floating hint and scaling
            HintAssist.SetIsFloating(txt, useFloatingLabel);
            HintAssist.SetFloatingHintHorizontalAlignment(txt, FloatingHintHorizontalAlignment.Left);

            // int.Parse throws FormatException if FONT_SIZE is not an integer.
            int fontSize = int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
            if (fontSize > 16)
            {
                // Larger fonts need the hint lifted further. At 20 the offset is -16, at 22 or
                // more it is -18, and above 16 the hint is scaled to half. At 16 or less the
                // offset stays at -13.
                HintAssist.SetFloatingOffset(txt, new Point(1, fontSize >= 22 ? -18 : -16));
                TextFieldAssist.SetTextBoxViewMargin(txt, new Thickness(0, 5, 0, 5));
                HintAssist.SetFloatingScale(txt, 0.5);
            }
            else
            {
                TextFieldAssist.SetTextBoxViewMargin(txt, new Thickness(0));
                HintAssist.SetFloatingOffset(txt, new Point(1, -13));
            }

            // Set text field style
            switch (AppTheme.TextFieldStyle)
            {
                // These three labels fall through to share the outlined picker style. Any style
                // not listed here keeps the style already on txt.
                case "Rounded Box":
                case flexiPro:
                case newUI:
                    txt.Style = this.FindResource("MaterialDesignOutlinedDatePicker") as Style;
                    txt.Padding = new Thickness(6);
                    break;
                case "Underline":
                    txt.Style = this.FindResource("MaterialDesignFloatingHintDatePicker") as Style;
                    break;
            }

            // Required field highlight
            if (type.IndexOf("Req") >= 0 && AppTheme.RequiredField == "Yellow Background")
            {
                // The Req checks are case-sensitive substring matches, so a type containing "Req"
                // qualifies and one containing only "req" does not.
                txt.Background = new SolidColorBrush(Colors.Yellow);
                borderDate.Background = new SolidColorBrush(Colors.Yellow);
            }

            // Set colors
            var converter = new BrushConverter();
            Brush bodyTextBrush = (Brush)converter.ConvertFromString(AppTheme.BodyTextColor.ToString());
            lbl.Foreground = bodyTextBrush;
            txt.Foreground = bodyTextBrush;
            txt.BorderBrush = (Brush)converter.ConvertFromString(AppTheme.BodyTextColor.ToString());

            if (AppTheme.TextFieldStyle.Equals(flexiPro) || AppTheme.TextFieldStyle.Equals(newUI))
            {
                // This overrides the body-colour border set just above for the two styles.
                txt.BorderBrush = Brushes.LightGray;
            }

            HintTextColor = bodyTextBrush;
            HelperText = "";

            // Extra styling overrides
            if (AppTheme.TextFieldStyle == "Redwood" || AppTheme.TextFieldStyle == flexiPro || AppTheme.TextFieldStyle == newUI)
            {
                if (type.IndexOf("Req") >= 0)
                {
                    // For these styles a required field is shown with black hint text and a
                    // "Required" helper text. SetLabel therefore skips the asterisk for them.
                    HintTextColor = Brushes.Black;
                    HelperText = "Required";
                }
            }

            HintBackColor = Brushes.Transparent;

            if (AppTheme.TextFieldStyle == flexiPro)
            {
                // For Flexipro the hint background, border background and HintBackColor all take
                // the body colour, replacing the transparent value and any yellow required
                // highlight.
                Brush bodyColorBrush = (Brush)converter.ConvertFromString(AppTheme.BodyColor.ToString());
                HintAssist.SetBackground(txt, bodyColorBrush);
                borderDate.Background = bodyColorBrush;
                HintBackColor = bodyColorBrush;
            }

            // Outer spacing
            this.Margin = useFloatingLabel ? new Thickness(0, 8, 0, 7) : new Thickness(0, 0, 0, 5);

            // Label alignment
            switch (AppTheme.Alignment)
            {
                case "Left":
                    lbl.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    lbl.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                default:
                    lbl.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
            }

            // Handle readonly state
            if (type.ToLower() == "readonly")
            {
                // Only an exact case-insensitive "readonly" type matches. A gray background is
                // chosen when the text is white, otherwise a light gray. The flag is only stored
                // and exposed through ReadOnly; this class does not use it to block edits.
                txt.Background = (txt.Foreground as SolidColorBrush)?.Color == Colors.White ? Brushes.Gray : (Brush)converter.ConvertFromString("#FFE0E0E0");
                readOnly = true;
                TextFieldAssist.SetDecorationVisibility(txt, Visibility.Hidden);
            }
            else
            {
                readOnly = false;
            }

            if (AppTheme.TextFieldStyle == "Custom" || AppTheme.TextFieldStyle == "Redwood")
            {
                // Custom and Redwood draw the outline with borderFilled and hide the Material
                // decoration. The extra colt2 column gets 1 pixel here and 0 in the other branch.
                txt.Padding = new Thickness(8, 0, 0, 0);
                txt.Background = Brushes.White;
                TextFieldAssist.SetDecorationVisibility(txt, Visibility.Hidden);
                borderFilled.BorderThickness = new Thickness(1);
                txt.BorderThickness = new Thickness(0);
                borderFilled.BorderBrush = (Brush)converter.ConvertFromString("#FFB5B5B5");
                colt2.Width = new GridLength(1, GridUnitType.Pixel);
            }
            else
            {
                borderFilled.Background = Brushes.Transparent;
                borderFilled.BorderBrush = Brushes.Transparent;
                borderFilled.BorderThickness = new Thickness(0);
                TextFieldAssist.SetDecorationVisibility(txt, Visibility.Visible);

                if (AppTheme.TextFieldStyle != flexiPro && AppTheme.TextFieldStyle != newUI)
                {
                    TextFieldAssist.SetTextFieldCornerRadius(txt, new CornerRadius(0));
                }

                colt2.Width = new GridLength(0, GridUnitType.Pixel);
            }

            // The hint stays empty until SetLabel supplies the label text.
            HintTextbox = "";
            this.type = type;
        }

        public void CalendarDialogOpenedEventHandler(object sender, DialogOpenedEventArgs eventArgs)
        {
            // The calendar opens showing the date last stored in the view model.
            Calendar.SelectedDate = ((PickersViewModel)DataContext).Date;
        }

        public void CalendarDialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs)
        {
            // Only a close carrying the parameter "1" applies a date. Any other parameter lets the
            // dialog close with nothing changed.
            if (!Equals(eventArgs.Parameter, "1"))
                return;

            if (Calendar.SelectedDate == null)
            {
                // Cancelling keeps the dialog open while no date is selected.
                eventArgs.Cancel();
                return;
            }

            ((PickersViewModel)DataContext).Date = (DateTime)Calendar.SelectedDate;
            // format must already be set by setDateFormat, or Replace is called on null. After
            // setDateFormat the replacements change nothing.
            txt.Text = (((PickersViewModel)DataContext).Date).ToString(format.Replace("D", "d").Replace("Y", "y"));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _hint;
        public string HintTextbox
        {
            get { return _hint; }
            set
            {
                // Notifications fire only on change. Brushes compare by reference, so a new brush
                // of the same colour still notifies.
                if (value != _hint)
                {
                    _hint = value;
                    OnPropertyChanged("HintTextbox");
                }
            }
        }

        private Brush _hintTextColor;
        public Brush HintTextColor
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

        private Brush _hintBackColor;
        public Brush HintBackColor
        {
            get { return _hintBackColor; }
            set
            {
                if (value != _hintBackColor)
                {
                    _hintBackColor = value;
                    OnPropertyChanged("HintBackColor");
                }
            }
        }

        public void setDateFormat(string format)
        {
            // Only D and Y are lowered, so "DD/MM/YYYY" becomes "dd/MM/yyyy". MM stays month,
            // whereas mm would mean minutes.
            this.format = format.Replace("D", "d").Replace("Y", "y");
            CultureInfo cI = CultureInfo.CreateSpecificCulture("en-US");
            cI.DateTimeFormat.ShortDatePattern = this.format;
            // This replaces the whole current thread's culture with en-US using this short date
            // pattern. Every culture-sensitive parse or format on that thread is affected,
            // including DateTime.Parse in the Text setter.
            System.Threading.Thread.CurrentThread.CurrentCulture = cI;
        }

        public void SetFocus()
        {
            // The UserControl is focused first, then keyboard focus is moved into the picker
            // itself.
            this.Focus();
            txt.Focus();
        }

        public void SetLabel(string content)
        {
            if (AppTheme.FloatingLabel)
            {
                HintTextbox = content;

                // SetLabel reads type, so Initialize must have run first. The asterisk is added
                // for required or pwtxt types only when the style has no "Required" helper text.
                if ((type.IndexOf("Req") >= 0 || type.IndexOf("pwtxt") >= 0) && (!AppTheme.TextFieldStyle.Equals("Redwood")
                                                                                  && !AppTheme.TextFieldStyle.Equals(flexiPro) && !AppTheme.TextFieldStyle.Equals(newUI)))
                    HintTextbox += "*";

            }
            else
            {
                lbl.Text = content;

                if (type.IndexOf("Req") >= 0 && AppTheme.RequiredField == "Label with Asterik")
                {
                    // The non-floating label gets an asterisk only when the theme's RequiredField
                    // setting asks for it.
                    lbl.Text += " *";
                }
            }
        }

        private string type;

        public string ControlName;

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
                    // The value is parsed with the thread culture and reformatted with format.
                    // Text that does not parse is shown unchanged instead of throwing.
                    txt.Text = DateTime.Parse(value).ToString(format);
                }
                catch (Exception)
                {
                    txt.Text = value;
                }


            }
        }

        private bool readOnly;
        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        public string tempValue;

        public string HelperText
        {
            get
            {
                return helperText;
            }
            set
            {
                if (value != helperText)
                {
                    helperText = value;
                    OnPropertyChanged("HelperText");
                }
            }
        }

        private Brush helperTextColor;
        public Brush HelperTextColor
        {
            get
            {
                return helperTextColor;
            }
            set
            {
                if (value != helperTextColor)
                {
                    helperTextColor = value;
                    OnPropertyChanged("HelperTextColor");
                }
            }
        }

        private string helperText;

        private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // After a calendar pick, focus goes back to the field.
            txt.Focus();
        }

        private void txt_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves the existing text in place.
            if (txt.SelectedDate.HasValue)
                txt.Text = txt.SelectedDate.Value.ToString(format);
        }

        private void txt_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter's key-up does not overwrite tempValue, so it keeps the text as it was before
            // Enter was released.
            if (e.Key != Key.Return)
                tempValue = txt.Text;
        }
    }
}
