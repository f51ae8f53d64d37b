/*
 * A WPF input field that shows either a plain TextBox (txt) or a PasswordBox (txtPw) and styles
 * both from the static AppTheme settings and the UserConfig entries. Initialize must run first: it
 * stores the type string and calls setRender. SetFocus, SetLabel, Text, adjustWidth and the
 * right-click handler read that string, which is null until then. Hint, helper text and their
 * brushes are properties that raise PropertyChanged, so the XAML can bind to them. The list button
 * sends the value of the render's current field through NETKeyListener. A long right press on a
 * username field on the login page can fill credentials read from an encrypted file.
 */
namespace FlexiDesktop.Controls
{
    public partial class FlexiText : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public bool dirty;
        /// <summary>
        /// Set by Initialize alongside txt.IsReadOnly; the ReadOnly property only stores this flag
        /// and does not change txt itself.
        /// </summary>
        private bool readOnly;
        /// <summary>
        /// The type string passed to Initialize. Some checks look for a substring (lov, Req, pwtxt,
        /// case-sensitive); Initialize also compares the whole lower-cased value against readonly,
        /// pwtxt and multitxt.
        /// </summary>
        private string type;
        private string _hint;
        private System.Windows.Media.Brush _hintTextColor;
        /// <summary>
        /// Helper text for txt, with a separate value for txtPw below; setRender sets both to
        /// Required together for required fields in some styles.
        /// </summary>
        private string helperText = null;
        private string helperTextPw = null;
        private System.Windows.Media.Brush helperTextColor;
        public string ControlName = null;
        public string rawData;
        public bool isScanned;
        /// <summary>
        /// Started on a right press and stopped on release; whether a press counts as long is
        /// decided on release from _mouseDownTime.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _longPressTimer;
        private System.DateTime _mouseDownTime;
        /// <summary>
        /// Serves both as the timer interval and as the minimum hold time: a right press released
        /// after 999 ms does nothing, one released after 1000 ms or more is a long press.
        /// </summary>
        private const double LongPressThresholdMs = 1000.0;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Hooks the preview events on the control itself. Preview events tunnel from the root
        /// down, so these handlers see input for txt and txtPw before the inner boxes do.
        /// </summary>
        public FlexiText()
        {
            this.InitializeComponent();
            this._longPressTimer = new System.Windows.Threading.DispatcherTimer();
            this._longPressTimer.Interval = System.TimeSpan.FromMilliseconds(LongPressThresholdMs);
            // The Tick handler is empty, so the timer itself triggers nothing; the long-press
            // action runs from PreviewMouseUp.
            this._longPressTimer.Tick += new System.EventHandler(this.LongPressTimer_Tick);
            this.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.FlexiText_PreviewTextInput);
            this.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LongPressButton_PreviewMouseDown);
            this.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(this.LongPressButton_PreviewMouseUp);
        }

        /// <summary>
        /// A lone FS, GS or RS is appended to the end of txt whatever the caret position or
        /// selection. Text longer than one character, or anything typed while Ctrl, Shift or Alt is
        /// held, is left for the normal input path.
        /// </summary>
        private void FlexiText_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Handle FS(28), GS(29), RS(30) typed without modifier keys before any system processing
            if (!System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift) && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt))
            {
                if (e.TextComposition.Text.Length == 1 && (System.Convert.ToChar(e.TextComposition.Text) == 28 || System.Convert.ToChar(e.TextComposition.Text) == 29 || System.Convert.ToChar(e.TextComposition.Text) == 30))
                {
                    // sender is this control, because the handler is attached to its own
                    // PreviewTextInput.
                    FlexiDesktop.Controls.FlexiText flexiText = sender as FlexiDesktop.Controls.FlexiText;
                    flexiText.txt.Text += System.Convert.ToChar(e.TextComposition.Text);
                    // Putting the caret at the end and scrolling there keeps the appended
                    // character in view in the single-line, non-wrapping box.
                    flexiText.txt.CaretIndex = flexiText.txt.Text.Length;
                    flexiText.txt.ScrollToEnd();
                    // Marking the event handled stops the TextBox from inserting the same
                    // character a second time.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Resets the field for a type string and lays it out from the theme and window size. Each
        /// call starts from defaults (hint cleared, txt enabled and editable, single-line, txtPw
        /// hidden), so a reused control does not keep an earlier type's state.
        /// </summary>
        public void Initialize(string type)
        {
            // A type containing lov, matched case-sensitively, gets a list button; the theme's
            // LOVIcon setting picks which icon changes.
            if (type.IndexOf("lov") >= 0)
            {
                if (FlexiDesktop.Beans.AppTheme.LOVIcon == "Arrow")
                {
                    searchIcon.Kind = (MaterialDesignThemes.Wpf.PackIconKind)563;
                }
                else
                {
                    lovIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.MagnifyPlusOutline;
                }
            }

            // Adjust column widths based on user config and theme
            if (FlexiDesktop.Utils.SystemConfiguration.UserConfig["WINDOW_SIZE"].Equals("Full Screen"))
            {
                if (FlexiDesktop.Beans.AppTheme.FloatingLabel)
                {
                    // With a floating label the caption is drawn inside the box as a hint, so the
                    // label column shrinks to zero stars and lbl is hidden. With a fixed label in
                    // Full Screen, col1:col2 is 25:70, so the caption gets about 26% of the width
                    // left after col3's 30 pixels.
                    this.col1.Width = new System.Windows.GridLength(0.0, System.Windows.GridUnitType.Star);
                    this.col2.Width = new System.Windows.GridLength(88.0, System.Windows.GridUnitType.Star);
                    this.lbl.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.col1.Width = new System.Windows.GridLength(25.0, System.Windows.GridUnitType.Star);
                    this.col2.Width = new System.Windows.GridLength(70.0, System.Windows.GridUnitType.Star);
                    this.lbl.Visibility = System.Windows.Visibility.Visible;
                }
                this.col3.Width = new System.Windows.GridLength(30.0, System.Windows.GridUnitType.Pixel);
            }
            else if (FlexiDesktop.Utils.SystemConfiguration.UserConfig["WINDOW_SIZE"].Equals("Device"))
            {
                if (FlexiDesktop.Beans.AppTheme.FloatingLabel)
                {
                    this.col1.Width = new System.Windows.GridLength(0.0, System.Windows.GridUnitType.Star);
                    this.col2.Width = new System.Windows.GridLength(84.0, System.Windows.GridUnitType.Star);
                    this.lbl.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    // In Device size with a fixed label, the 35:65 split gives the caption 35% of
                    // the width left after col3's 10 pixels.
                    this.col1.Width = new System.Windows.GridLength(35.0, System.Windows.GridUnitType.Star);
                    this.col2.Width = new System.Windows.GridLength(65.0, System.Windows.GridUnitType.Star);
                    this.lbl.Visibility = System.Windows.Visibility.Visible;
                }
                this.col3.Width = new System.Windows.GridLength(10.0, System.Windows.GridUnitType.Pixel);
            }
            else
            {
                if (FlexiDesktop.Beans.AppTheme.FloatingLabel)
                {
                    this.col1.Width = new System.Windows.GridLength(0.0, System.Windows.GridUnitType.Star);
                    this.col2.Width = new System.Windows.GridLength(84.0, System.Windows.GridUnitType.Star);
                    this.lbl.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    // With any other window size and a fixed label, 21:61 gives the caption about
                    // 26% of the width.
                    this.col1.Width = new System.Windows.GridLength(21.0, System.Windows.GridUnitType.Star);
                    this.col2.Width = new System.Windows.GridLength(61.0, System.Windows.GridUnitType.Star);
                    this.lbl.Visibility = System.Windows.Visibility.Visible;
                }
                this.col3.Width = new System.Windows.GridLength(30.0, System.Windows.GridUnitType.Pixel);
            }

            // Hint, helper text and hint colour are cleared here before setRender runs. For
            // required or password fields in the Redwood, Flexipro and NewUI styles, setRender
            // then sets helper text to Required and the hint colour to black.
            this.HintTextbox = "";
            this.type = type;
            this.txt.IsEnabled = true;
            this.txt.IsReadOnly = false;
            this.readOnly = false;
            // BodyTextColor goes through its string form, so it must be text BrushConverter can
            // parse, such as a colour name or #hex value; otherwise ConvertFromString throws. One
            // brush colours the label, the caret and the hint.
            System.Windows.Media.Brush brush = new System.Windows.Media.BrushConverter().ConvertFromString(FlexiDesktop.Beans.AppTheme.BodyTextColor.ToString()) as System.Windows.Media.Brush;
            this.lbl.Foreground = brush;
            this.txt.CaretBrush = brush;
            this.HintTextColor = this.txt.CaretBrush;
            this.HelperText = string.Empty;
            this.HelperTextPw = string.Empty;

            // txt is styled for every type. txtPw is styled only when the lower-cased type
            // contains pw; otherwise it keeps its XAML style.
            this.setRender(this.txt, type);
            if (type.ToLower().IndexOf("pw") >= 0)
            {
                this.setRender(this.txtPw, type);
            }

            if (FlexiDesktop.Beans.AppTheme.FloatingLabel)
            {
                this.Margin = new System.Windows.Thickness(0.0, 8.0, 0.0, 10.0);
            }
            else
            {
                this.Margin = new System.Windows.Thickness(0.0, 0.0, 0.0, 5.0);
            }

            // Every type starts with txt visible, txtPw hidden, both buttons enabled and a single
            // non-wrapping line; the type switch below changes only what differs.
            this.txtPw.Visibility = System.Windows.Visibility.Hidden;
            this.txt.Visibility = System.Windows.Visibility.Visible;
            this.btnLov.IsEnabled = true;
            this.btnAttachment.IsEnabled = true;
            this.txt.AcceptsReturn = false;
            this.txt.TextWrapping = System.Windows.TextWrapping.NoWrap;
            this.txt.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            this.txt.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            this.txt.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.txtPw.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

            if (FlexiDesktop.Beans.AppTheme.Alignment == "Left")
            {
                this.lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
            else if (FlexiDesktop.Beans.AppTheme.Alignment == "Right")
            {
                this.lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
            else
            {
                this.lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            }

            // Compares the whole lower-cased type, unlike the substring checks elsewhere in this
            // control. A type such as txtReq or lov matches none of the three cases and stays a
            // plain single-line field.
            string typeStr = type.ToLower();
            if (typeStr == "readonly")
            {
                this.txt.IsReadOnly = true;
                // Read-only boxes get a light grey background, so a white foreground gets Gray
                // instead to stay readable. A foreground that is not a SolidColorBrush gives null
                // here, which is not equal to White, so it takes the light grey branch.
                if ((this.txt.Foreground as System.Windows.Media.SolidColorBrush)?.Color == System.Windows.Media.Colors.White)
                {
                    this.txt.Background = System.Windows.Media.Brushes.Gray;
                }
                else
                {
                    this.txt.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FFE0E0E0") as System.Windows.Media.Brush;
                }
                this.readOnly = true;
                MaterialDesignThemes.Wpf.TextFieldAssist.SetDecorationVisibility(this.txt, System.Windows.Visibility.Hidden);
            }
            else if (typeStr == "pwtxt")
            {
                this.txtPw.Visibility = System.Windows.Visibility.Visible;
                this.txt.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (typeStr == "multitxt")
            {
                // multitxt wraps and scrolls vertically inside a fixed 80-unit height.
                // AcceptsReturn stays false from above, so Enter does not insert a line break.
                this.txt.TextWrapping = System.Windows.TextWrapping.Wrap;
                this.txt.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;
                this.txt.Height = 80.0;
                this.txt.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            }

            // In the Custom style the clear button takes the place of the list button; other
            // styles show btnLov. Fields without lov hide all three buttons.
            if (type.IndexOf("lov") >= 0)
            {
                this.btnAttachment.Visibility = System.Windows.Visibility.Hidden;
                if (FlexiDesktop.Beans.AppTheme.TextFieldStyle == "Custom")
                {
                    this.btnLov.Visibility = System.Windows.Visibility.Hidden;
                    this.btnClear.Visibility = System.Windows.Visibility.Visible;
                    this.lovIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.MagnifyPlusOutline;
                }
                else
                {
                    this.btnLov.Visibility = System.Windows.Visibility.Visible;
                    this.btnClear.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                this.btnAttachment.Visibility = System.Windows.Visibility.Hidden;
                this.btnLov.Visibility = System.Windows.Visibility.Hidden;
                this.btnClear.Visibility = System.Windows.Visibility.Hidden;
            }

            this.colt3.Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Pixel);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged only when the string actually changes. SetLabel first assigns the
        /// hint and then may append an asterisk, which raises a second notification.
        /// </summary>
        public string HintTextbox
        {
            get
            {
                return this._hint;
            }
            set
            {
                if (value != this._hint)
                {
                    this._hint = value;
                    this.OnPropertyChanged("HintTextbox");
                }
            }
        }

        /// <summary>
        /// Brush has no equality operator, so != compares references; a new brush of the same
        /// colour still counts as a change and notifies.
        /// </summary>
        public System.Windows.Media.Brush HintTextColor
        {
            get
            {
                return this._hintTextColor;
            }
            set
            {
                if (value != this._hintTextColor)
                {
                    this._hintTextColor = value;
                    this.OnPropertyChanged("HintTextColor");
                }
            }
        }

        /// <summary>
        /// Focuses the box that holds the value: txtPw when the type contains pwtxt, txt otherwise.
        /// </summary>
        public void SetFocus()
        {
            if (this.type.IndexOf("pwtxt") >= 0)
            {
                this.txtPw.Focus();
                return;
            }
            this.txt.Focus();
        }

        /// <summary>
        /// With floating labels the caption becomes the hint inside the box. For type txtReq and
        /// caption Name, the Underline style gives hint Name*, while Flexipro gives NAME with no
        /// asterisk. Those styles mark required fields with the Required helper text from setRender
        /// instead of an asterisk.
        /// </summary>
        public void SetLabel(string content)
        {
            if (FlexiDesktop.Beans.AppTheme.FloatingLabel)
            {
                if (FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Flexipro") || FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("NewUI"))
                {
                    content = content.ToUpper();
                }
                this.HintTextbox = content;
                if ((this.type.IndexOf("Req") >= 0 || this.type.IndexOf("pwtxt") >= 0) && (!FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Redwood") && !FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Flexipro") && !FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("NewUI")))
                {
                    this.HintTextbox += "*";
                    return;
                }
            }
            else
            {
                // Without floating labels the caption goes into lbl, and the RequiredField setting
                // decides whether required or password fields get a space and an asterisk.
                this.lbl.Text = content;
                if (this.type.IndexOf("Req") >= 0 || this.type.IndexOf("pwtxt") >= 0)
                {
                    if (FlexiDesktop.Beans.AppTheme.RequiredField == "Label with Asterik")
                    {
                        this.lbl.Text += " *";
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes the PasswordBox for pwtxt types, so callers get and set the password as
        /// a plain string through the same property as ordinary text.
        /// </summary>
        public string Text
        {
            get
            {
                if (this.type.IndexOf("pwtxt") < 0)
                {
                    return this.txt.Text;
                }
                return this.txtPw.Password;
            }
            set
            {
                if (this.type.IndexOf("pwtxt") < 0)
                {
                    this.txt.Text = value;
                    return;
                }
                this.txtPw.Password = value;
            }
        }

        /// <summary>
        /// Setting this only stores the flag; it does not make txt read-only or grey. Initialize
        /// does that for the readonly type.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return this.readOnly;
            }
            set
            {
                this.readOnly = value;
            }
        }

        public string HelperText
        {
            get
            {
                return this.helperText;
            }
            set
            {
                if (value != this.helperText)
                {
                    this.helperText = value;
                    this.OnPropertyChanged("HelperText");
                }
            }
        }

        public string HelperTextPw
        {
            get
            {
                return this.helperTextPw;
            }
            set
            {
                if (value != this.helperTextPw)
                {
                    this.helperTextPw = value;
                    this.OnPropertyChanged("HelperTextPw");
                }
            }
        }

        /// <summary>
        /// Compared by reference like HintTextColor, so assigning an equal but new brush still
        /// raises PropertyChanged.
        /// </summary>
        public System.Windows.Media.Brush HelperTextColor
        {
            get
            {
                return this.helperTextColor;
            }
            set
            {
                if (value != this.helperTextColor)
                {
                    this.helperTextColor = value;
                    this.OnPropertyChanged("HelperTextColor");
                }
            }
        }

        /// <summary>
        /// Switches to a fixed 150-pixel label column, with the text column taking the remaining
        /// star width; Flexipro lov fields keep their columns. A lov field in the Underline style
        /// keeps colt2 at the 49 pixels setRender gave it, while a field without lov gets 1 pixel.
        /// </summary>
        public void adjustWidth()
        {
            // Flexipro narrows col3 to one pixel whatever the type.
            if (FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Flexipro"))
            {
                this.col3.Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Pixel);
            }

            if (this.type.IndexOf("lov") < 0 || !FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Flexipro"))
            {
                this.col1.Width = new System.Windows.GridLength(150.0, System.Windows.GridUnitType.Pixel);
                this.col2.Width = new System.Windows.GridLength(2.0, System.Windows.GridUnitType.Star);
                // Inside this block the Flexipro case can only occur without lov, so this test is
                // true exactly for types without lov.
                if (FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Flexipro") || this.type.IndexOf("lov") < 0)
                {
                    this.colt2.Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Pixel);
                }
            }

            // Contains is case-sensitive. A caption with the substring Text, or an empty caption,
            // collapses the label column to one pixel and overrides the 150 set above.
            if (this.lbl.Text.Contains("Text") || string.IsNullOrEmpty(this.lbl.Text))
            {
                this.col1.Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// When lovIcon shows Delete the button clears the field: it empties txt and sends CLEAR
        /// with this control's Name. Otherwise it sends code 28 with the current field's value, or
        /// with an empty value when no field is current.
        /// </summary>
        private void btnLov_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.lovIcon.Kind == MaterialDesignThemes.Wpf.PackIconKind.Delete)
            {
                this.txt.Text = "";
                FlexiDesktop.Event.NETKeyListener.sendString("CLEAR", "", this.Name);
                return;
            }
            // The current field's Name is stored as previousCursorControlName before anything is
            // sent.
            if (FlexiDesktop.Utils.Util.render.currentField != null)
            {
                FlexiDesktop.Utils.Util.render.previousCursorControlName = FlexiDesktop.Utils.Util.render.currentField.Name;
                string text = "";
                // The value sent depends on the current field's kind: a FlexiButton's content, a
                // FlexiText's Text, or a choice field's selected value after its drop-down is
                // closed. Any other kind sends an empty string.
                if (FlexiDesktop.Utils.Util.render.currentField is FlexiDesktop.Controls.FlexiButton)
                {
                    text = (FlexiDesktop.Utils.Util.render.currentField as FlexiDesktop.Controls.FlexiButton).Content?.ToString() ?? "";
                }
                else if (FlexiDesktop.Utils.Util.render.currentField is FlexiDesktop.Controls.FlexiText)
                {
                    text = (FlexiDesktop.Utils.Util.render.currentField as FlexiDesktop.Controls.FlexiText).Text;
                }
                else if (FlexiDesktop.Utils.Util.render.currentField.Tag.Equals("choice"))
                {
                    (FlexiDesktop.Utils.Util.render.currentField as FlexiDesktop.Controls.FlexiChoice).combo.IsDropDownOpen = false;
                    if ((FlexiDesktop.Utils.Util.render.currentField as FlexiDesktop.Controls.FlexiChoice).combo.SelectedValue != null)
                    {
                        text = (FlexiDesktop.Utils.Util.render.currentField as FlexiDesktop.Controls.FlexiChoice).combo.SelectedValue.ToString();
                    }
                }
                // This is a separate if, outside the chain above, so a FlexiDate's text replaces
                // whatever value the chain produced.
                if (FlexiDesktop.Utils.Util.render.currentField is FlexiDesktop.Controls.FlexiDate)
                {
                    text = ((FlexiDesktop.Utils.Util.render.currentField as FlexiDesktop.Controls.FlexiDate).Text ?? "");
                }
                // With ACCESSIBILITY set to YES, the speech announcement uses lbl's caption before
                // the list request is sent.
                if (FlexiDesktop.Utils.SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("YES"))
                {
                    FlexiDesktop.Utils.Util.speechSynthesizer.Speak("Opening " + this.lbl.Text + " list");
                }
                FlexiDesktop.Event.NETKeyListener.sendString("28", text ?? "", this.Name);
                return;
            }
            FlexiDesktop.Event.NETKeyListener.sendString("28", "", this.Name);
        }

        /// <summary>
        /// A right press selects the whole content of whichever box holds the value. The same press
        /// also reaches the long-press handlers wired in the constructor.
        /// </summary>
        private void txt_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.type.IndexOf("pwtxt") < 0)
            {
                this.txt.SelectAll();
                return;
            }
            this.txtPw.SelectAll();
        }

        /// <summary>
        /// Styles one inner box, txt or txtPw. It also sets parts shared by both boxes: the control
        /// margin, the frame border, the buttons and the colt2 width. When Initialize calls it for
        /// both boxes, the later call's values stay for those shared parts.
        /// </summary>
        private void setRender(System.Windows.Controls.Control txt, string type)
        {
            System.Windows.Media.BrushConverter brushConverter = new System.Windows.Media.BrushConverter();
            MaterialDesignThemes.Wpf.HintAssist.SetIsFloating(txt, FlexiDesktop.Beans.AppTheme.FloatingLabel);
            MaterialDesignThemes.Wpf.HintAssist.SetFloatingHintHorizontalAlignment(txt, MaterialDesignThemes.Wpf.FloatingHintHorizontalAlignment.Left);

            // FONT_SIZE must be an integer string, or int.Parse throws. Size 14 gives no view
            // margin and a hint offset of -13; 18 gives half-scale hints with offset -16; 22 or
            // more gives offset -18.
            int fontSize = int.Parse(FlexiDesktop.Utils.SystemConfiguration.UserConfig["FONT_SIZE"]);
            if (fontSize > 16)
            {
                MaterialDesignThemes.Wpf.TextFieldAssist.SetTextBoxViewMargin(txt, new System.Windows.Thickness(0.0, 5.0, 0.0, 5.0));
                MaterialDesignThemes.Wpf.HintAssist.SetFloatingScale(txt, 0.5);
                if (fontSize > 16 && fontSize < 22)
                {
                    MaterialDesignThemes.Wpf.HintAssist.SetFloatingOffset(txt, new System.Windows.Point(1.0, -16.0));
                }
                else
                {
                    MaterialDesignThemes.Wpf.HintAssist.SetFloatingOffset(txt, new System.Windows.Point(1.0, -18.0));
                }
            }
            else
            {
                MaterialDesignThemes.Wpf.TextFieldAssist.SetTextBoxViewMargin(txt, new System.Windows.Thickness(0.0));
                MaterialDesignThemes.Wpf.HintAssist.SetFloatingOffset(txt, new System.Windows.Point(1.0, -13.0));
            }

            // Rounded Box, Flexipro and NewUI use the outlined MaterialDesign styles, picking the
            // TextBox or PasswordBox resource to match the box; FindResource throws if a key is
            // missing.
            if (FlexiDesktop.Beans.AppTheme.TextFieldStyle == "Rounded Box" || FlexiDesktop.Beans.AppTheme.TextFieldStyle == "Flexipro" || FlexiDesktop.Beans.AppTheme.TextFieldStyle == "NewUI")
            {
                if (txt is System.Windows.Controls.TextBox)
                {
                    txt.Style = (System.Windows.Style)this.FindResource("MaterialDesignOutlinedTextBox");
                }
                else
                {
                    txt.Style = (System.Windows.Style)this.FindResource("MaterialDesignOutlinedPasswordBox");
                }
                txt.Padding = new System.Windows.Thickness(6.0);
                // The multitxt box is 80 units tall, so its floating hint is moved further up, to
                // -37, replacing the offset set from the font size.
                if (type == "multitxt")
                {
                    MaterialDesignThemes.Wpf.HintAssist.SetFloatingOffset(txt, new System.Windows.Point(1.0, -37.0));
                }
            }
            else if (FlexiDesktop.Beans.AppTheme.TextFieldStyle == "Underline")
            {
                if (txt is System.Windows.Controls.TextBox)
                {
                    txt.Style = (System.Windows.Style)this.FindResource("MaterialDesignFloatingHintTextBox");
                }
                else
                {
                    txt.Style = (System.Windows.Style)this.FindResource("MaterialDesignFloatingHintPasswordBox");
                }
            }

            // Required and password fields turn yellow when RequiredField is Yellow Background.
            // The Custom and Redwood branch below sets txt.Background to white, replacing this.
            if ((type.IndexOf("Req") >= 0 || type.IndexOf("pwtxt") >= 0) && FlexiDesktop.Beans.AppTheme.RequiredField == "Yellow Background")
            {
                txt.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
            }

            txt.Foreground = brushConverter.ConvertFromString(FlexiDesktop.Beans.AppTheme.BodyTextColor.ToString()) as System.Windows.Media.Brush;

            // In these three styles a required field is shown by a black hint and Required helper
            // text; this is why SetLabel leaves out the asterisk for them.
            if (FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Redwood") || FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Flexipro") || FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("NewUI"))
            {
                if (type.IndexOf("Req") >= 0 || type.IndexOf("pwtxt") >= 0)
                {
                    HintTextColor = System.Windows.Media.Brushes.Black;
                    HelperText = "Required";
                    HelperTextPw = "Required";
                }
            }

            if (FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Flexipro"))
            {
                // Flexipro gives the floating hint the body colour as its background, so the hint
                // covers the outline where they cross.
                System.Windows.Media.Brush background = brushConverter.ConvertFromString(FlexiDesktop.Beans.AppTheme.BodyColor.ToString()) as System.Windows.Media.Brush;
                MaterialDesignThemes.Wpf.HintAssist.SetBackground(txt, background);
            }

            // Only the PasswordBox caret is coloured here; Initialize sets txt's caret brush.
            if (txt is System.Windows.Controls.PasswordBox)
            {
                this.txtPw.CaretBrush = brushConverter.ConvertFromString(FlexiDesktop.Beans.AppTheme.BodyTextColor.ToString()) as System.Windows.Media.Brush;
            }
            txt.BorderBrush = brushConverter.ConvertFromString(FlexiDesktop.Beans.AppTheme.BodyTextColor.ToString()) as System.Windows.Media.Brush;

            // Flexipro and NewUI replace the body-colour border set just above with light grey.
            if (FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("Flexipro") || FlexiDesktop.Beans.AppTheme.TextFieldStyle.Equals("NewUI"))
            {
                txt.BorderBrush = System.Windows.Media.Brushes.LightGray;
            }

            if (FlexiDesktop.Beans.AppTheme.FloatingLabel)
            {
                this.Margin = new System.Windows.Thickness(0.0, 8.0, 0.0, 10.0);
            }
            else
            {
                this.Margin = new System.Windows.Thickness(0.0, 0.0, 0.0, 5.0);
            }

            // Three layout families follow. Custom and Redwood draw their own white bordered frame
            // and return early with colt2 at 50 pixels whatever the type. Flexipro and NewUI use a
            // transparent frame with flat buttons. Any other style keeps the MaterialDesign
            // underline with raised buttons in ButtonColor. Only the last two reach the colt2
            // sizing at the end.
            if (FlexiDesktop.Beans.AppTheme.TextFieldStyle == "Custom" || FlexiDesktop.Beans.AppTheme.TextFieldStyle == "Redwood")
            {
                txt.Padding = new System.Windows.Thickness(8.0, 0.0, 0.0, 0.0);
                txt.Background = System.Windows.Media.Brushes.White;
                MaterialDesignThemes.Wpf.TextFieldAssist.SetDecorationVisibility(txt, System.Windows.Visibility.Hidden);
                this.borderFilled.BorderThickness = new System.Windows.Thickness(1.0);
                txt.BorderThickness = new System.Windows.Thickness(0.0);
                this.btnAttachment.BorderThickness = new System.Windows.Thickness(0.0, 0.0, 0.0, 2.0);
                this.btnLov.BorderThickness = new System.Windows.Thickness(0.0, 0.0, 0.0, 2.0);
                this.btnClear.BorderThickness = new System.Windows.Thickness(0.0, 0.0, 0.0, 2.0);
                this.borderFilled.BorderBrush = brushConverter.ConvertFromString("#FFB5B5B5") as System.Windows.Media.Brush;
                
                // An exact, case-sensitive match on readOnly greys the frame and the button panel
                // with the same #FFE0E0E0 that Initialize uses for a read-only box.
                if (type.Equals("readOnly"))
                {
                    this.borderFilled.Background = brushConverter.ConvertFromString("#FFE0E0E0") as System.Windows.Media.Brush;
                    this.pnlButtonInside.Background = brushConverter.ConvertFromString("#FFE0E0E0") as System.Windows.Media.Brush;
                }
                else
                {
                    this.borderFilled.Background = System.Windows.Media.Brushes.White;
                    this.pnlButtonInside.Background = System.Windows.Media.Brushes.White;
                }
                
                if (FlexiDesktop.Beans.AppTheme.TextFieldStyle == "Redwood")
                {
                    this.lovIcon.Foreground = brushConverter.ConvertFromString("#FF007486") as System.Windows.Media.Brush;
                    this.searchIcon.Foreground = brushConverter.ConvertFromString("#FF007486") as System.Windows.Media.Brush;
                    this.attachIcon.Foreground = brushConverter.ConvertFromString("#FF007486") as System.Windows.Media.Brush;
                }
                else
                {
                    this.lovIcon.Foreground = brushConverter.ConvertFromString("#FF616161") as System.Windows.Media.Brush;
                    this.searchIcon.Foreground = brushConverter.ConvertFromString("#FF616161") as System.Windows.Media.Brush;
                    this.attachIcon.Foreground = brushConverter.ConvertFromString("#FF616161") as System.Windows.Media.Brush;
                }
                this.colt2.Width = new System.Windows.GridLength(50.0, System.Windows.GridUnitType.Pixel);
                return;
            }
            else if (FlexiDesktop.Beans.AppTheme.TextFieldStyle == "Flexipro" || FlexiDesktop.Beans.AppTheme.TextFieldStyle == "NewUI")
            {
                txt.BorderThickness = new System.Windows.Thickness(0.0);
                this.borderFilled.Background= System.Windows.Media.Brushes.Transparent;
                this.borderFilled.BorderBrush = System.Windows.Media.Brushes.LightGray;
                this.borderFilled.BorderThickness = new System.Windows.Thickness(1.0);
                MaterialDesignThemes.Wpf.TextFieldAssist.SetDecorationVisibility(txt, System.Windows.Visibility.Hidden);
                // Both boxes have their underline hidden here, whichever one this call is styling.
                MaterialDesignThemes.Wpf.TextFieldAssist.SetDecorationVisibility(txtPw, System.Windows.Visibility.Hidden);
                this.btnLov.Style = (System.Windows.Style)this.FindResource("MaterialDesignFlatSecondaryButton");
                this.btnClear.Style = (System.Windows.Style)this.FindResource("MaterialDesignFlatSecondaryButton");
                this.btnAttachment.Style = (System.Windows.Style)this.FindResource("MaterialDesignFlatSecondaryButton");
                this.btnLov.Background = System.Windows.Media.Brushes.Transparent;
                this.btnAttachment.Background = System.Windows.Media.Brushes.Transparent;
                this.btnClear.Background = System.Windows.Media.Brushes.Transparent;
            }
            else
            {
                this.gridFilled.Background = System.Windows.Media.Brushes.Transparent;
                this.borderFilled.Background = System.Windows.Media.Brushes.Transparent;
                this.borderFilled.BorderBrush = System.Windows.Media.Brushes.Transparent;
                this.borderFilled.BorderThickness = new System.Windows.Thickness(0.0);
                MaterialDesignThemes.Wpf.TextFieldAssist.SetDecorationVisibility(txt, System.Windows.Visibility.Visible);
                MaterialDesignThemes.Wpf.TextFieldAssist.SetDecorationVisibility(txtPw, System.Windows.Visibility.Visible);
                this.btnLov.Background = brushConverter.ConvertFromString(FlexiDesktop.Beans.AppTheme.ButtonColor.ToString()) as System.Windows.Media.Brush;
                this.btnAttachment.Background = brushConverter.ConvertFromString(FlexiDesktop.Beans.AppTheme.ButtonColor.ToString()) as System.Windows.Media.Brush;
                this.btnClear.Background = brushConverter.ConvertFromString(FlexiDesktop.Beans.AppTheme.ButtonColor.ToString()) as System.Windows.Media.Brush;
                this.btnAttachment.Style = (System.Windows.Style)this.FindResource("MaterialDesignRaisedButton");
                this.btnLov.Style = (System.Windows.Style)this.FindResource("MaterialDesignRaisedButton");
                this.btnClear.Style = (System.Windows.Style)this.FindResource("MaterialDesignRaisedButton");
                MaterialDesignThemes.Wpf.TextFieldAssist.SetTextFieldCornerRadius(txt, new System.Windows.CornerRadius(0.0));
                MaterialDesignThemes.Wpf.TextFieldAssist.SetTextFieldCornerRadius(txtPw, new System.Windows.CornerRadius(0.0));
            }

            // Only lov types reserve a 49-pixel column for the list button; other types collapse
            // it to zero.
            if (type.IndexOf("lov") < 0)
            {
                this.colt2.Width = new System.Windows.GridLength(0.0, System.Windows.GridUnitType.Pixel);
                return;
            }
            this.colt2.Width = new System.Windows.GridLength(49.0, System.Windows.GridUnitType.Pixel);
        }

        /// <summary>
        /// Records the press time only for the right button and only while Util.isStorePassword is
        /// set; a release without a matching press here compares against an older time.
        /// </summary>
        private void LongPressButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Right && FlexiDesktop.Utils.Util.isStorePassword)
            {
                this._mouseDownTime = System.DateTime.Now;
                this._longPressTimer.Start();
            }
        }

        /// <summary>
        /// For a right press held at least LongPressThresholdMs, this offers to fill stored
        /// credentials. It applies only on the login page, only before isSendPassword is set, and
        /// only if enclog.txt exists. The name test is a lower-cased substring match, so a control
        /// named TextUser1 or UserName qualifies.
        /// </summary>
        private void LongPressButton_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Right && FlexiDesktop.Utils.Util.isStorePassword)
            {
                this._longPressTimer.Stop();
                if ((System.DateTime.Now - this._mouseDownTime).TotalMilliseconds >= LongPressThresholdMs)
                {
                    if ((this.Name.ToLower().IndexOf("username") >= 0 || this.Name.ToLower().IndexOf("textuser") >= 0) && FlexiDesktop.Utils.Util.isLoginPage && !FlexiDesktop.Utils.Util.isSendPassword && System.IO.File.Exists(FlexiDesktop.Utils.SystemConfiguration.GetApplicationData() + "enclog.txt"))
                    {
                        if (System.Windows.MessageBox.Show("Auto fill username and password", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                        {
                            string[] credentials;
                            try
                            {
                                // The decrypted text is split at the first colon only, so a
                                // password containing colons stays whole; user1:a:b gives user
                                // user1 and password a:b.
                                credentials = FlexiDesktop.Utils.Util.DecryptCipherTextToPlainText(System.IO.File.ReadAllText(FlexiDesktop.Utils.SystemConfiguration.GetApplicationData() + "enclog.txt")).Split(new char[] { ':' }, 2);
                            }
                            catch
                            {
                                // A file that does not decrypt (one written before it was encrypted)
                                // fills nothing; the next sign-on rewrites it.
                                credentials = new string[0];
                            }
                            // Fewer than two parts (no colon, or a failed decrypt) fill nothing.
                            // Only the username is sent, with code 15 and this control's Name; the
                            // password is kept in Util.password.
                            if (credentials.Length > 1)
                            {
                                FlexiDesktop.Utils.Util.password = credentials[1];
                                FlexiDesktop.Event.NETKeyListener.sendString("15", credentials[0], this.Name);
                                // Once this flag is set, later long presses do not offer the fill
                                // again.
                                FlexiDesktop.Utils.Util.isSendPassword = true;
                            }
                        }
                    }
                }
            }
        }

        private void LongPressTimer_Tick(object sender, System.EventArgs e)
        {
        }
    }
}
