/*
 * Sets up a labelled combo box whose layout, styling and label text follow the user's window-size
 * and font-size settings and the application theme. Initialize must run first: it stores the type
 * string that SetLabel and adjustWidth read later, and it sets the grid column widths, hint
 * placement, colours and read-only state. Hint text, hint colour and helper text are
 * change-notifying properties, and Text reads and writes the combo's selected value.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

using FlexiDesktop.Beans;
using MaterialDesignThemes.Wpf;
using FlexiDesktop.Event;
using FlexiDesktop.Utils;

#endregion

namespace FlexiDesktop.Controls
{
    /// <summary>
    ///     Interaction logic for FlexiChoice.xaml
    /// </summary>
    public partial class FlexiChoice : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by OnPropertyChanged from the hint and helper property setters, and only when the
        /// new value differs from the stored one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public bool dirty;
        /// <summary>
        /// True only when Initialize received the type "readonly", or when the ReadOnly setter
        /// changes it; changing it later does not enable or disable the combo.
        /// </summary>
        private bool readOnly;
        /// <summary>
        /// Stored by Initialize and searched by SetLabel and adjustWidth for "Req" and "lov"; both
        /// methods throw if called before Initialize, because the field is still null then.
        /// </summary>
        private string type;

        public FlexiChoice()
        {
            InitializeComponent();
        }

        public void Initialize(string type)
        {
            // col1 holds the label and col2 the combo. Star widths are ratios, so in Full Screen
            // without a floating label the label gets 25/95 of the shared width and the combo gets
            // 70/95. With a floating label col1 is zero and the label is hidden, because the hint
            // inside the combo replaces it.
            if (SystemConfiguration.UserConfig["WINDOW_SIZE"].Equals("Full Screen"))
            {
                if (AppTheme.FloatingLabel)
                {
                    col1.Width = new GridLength(0, GridUnitType.Star);
                    col2.Width = new GridLength(88, GridUnitType.Star);
                    lbl.Visibility = Visibility.Collapsed;
                }
                else
                {
                    col1.Width = new GridLength(25, GridUnitType.Star);
                    col2.Width = new GridLength(70, GridUnitType.Star);
                    lbl.Visibility = Visibility.Visible;
                }

                col3.Width = new GridLength(30, GridUnitType.Pixel);
            }
            else if (SystemConfiguration.UserConfig["WINDOW_SIZE"].Equals("Device"))
            {
                if (AppTheme.FloatingLabel)
                {
                    col1.Width = new GridLength(0, GridUnitType.Star);
                    col2.Width = new GridLength(84, GridUnitType.Star);
                    lbl.Visibility = Visibility.Collapsed;
                }
                else
                {
                    col1.Width = new GridLength(35, GridUnitType.Star);
                    col2.Width = new GridLength(65, GridUnitType.Star);
                    lbl.Visibility = Visibility.Visible;
                }

                col3.Width = new GridLength(10, GridUnitType.Pixel);
            }
            else
            {
                if (AppTheme.FloatingLabel)
                {
                    col1.Width = new GridLength(0, GridUnitType.Star);
                    col2.Width = new GridLength(84, GridUnitType.Star);
                    lbl.Visibility = Visibility.Collapsed;
                }
                else
                {
                    col1.Width = new GridLength(21, GridUnitType.Star);
                    col2.Width = new GridLength(61, GridUnitType.Star);
                    lbl.Visibility = Visibility.Visible;
                }

                col3.Width = new GridLength(30, GridUnitType.Pixel);
            }

            HintAssist.SetIsFloating(combo, AppTheme.FloatingLabel);

            // Font size sets the floating hint offset. A size of 18 gives (1,-16) with a 5px top
            // and bottom view margin, 22 or more gives (1,-18), and 16 or less gives (1,-13) with
            // no margin. Only sizes above 16 shrink the floated hint to half scale.
            var fs = int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
            Point point;
            Thickness thickness;
            if (fs > 16)
            {
                if (fs > 16 && fs < 22)
                {
                    point = new Point(1, -16);
                }
                else
                {
                    point = new Point(1, -18);
                }

                thickness = new Thickness(0, 5, 0, 5);

                HintAssist.SetFloatingScale(combo, 0.50);
            }
            else
            {
                thickness = new Thickness(0);
                point = new Point(1, -13);
            }

            TextFieldAssist.SetTextBoxViewMargin(combo, thickness);
            HintAssist.SetFloatingOffset(combo, point);


            // Style names other than these four keep whatever style the XAML set.
            if (AppTheme.TextFieldStyle == "Rounded Box" || AppTheme.TextFieldStyle == "Flexipro" || AppTheme.TextFieldStyle.Equals("NewUI"))
            {
                combo.Style = FindResource("MaterialDesignOutlinedComboBox") as Style;
                combo.Padding = new Thickness(6);
            }
            else if (AppTheme.TextFieldStyle == "Underline")
            {
                combo.Style = FindResource("MaterialDesignFloatingHintComboBox") as Style;
            }

            // The "Req" test is case-sensitive, so a type containing "req" is not treated as
            // required here or in SetLabel.
            if (type.IndexOf("Req") >= 0 && AppTheme.RequiredField == "Yellow Background") combo.Background = new SolidColorBrush(Colors.Yellow);

            this.type = type;
            readOnly = false;

            var bc = new BrushConverter();
            lbl.Foreground = (Brush)bc.ConvertFromString(AppTheme.BodyTextColor.ToString());

            combo.Foreground = (Brush)bc.ConvertFromString(AppTheme.BodyTextColor.ToString());
           

            // The hint colour defaults to the body text colour. In the Redwood, Flexipro and NewUI
            // styles, required types switch it to black and show "Required" as helper text, which
            // is why SetLabel adds no asterisk for those styles.
            HintTextColor = combo.Foreground;
            HelperText = "";

            if (AppTheme.TextFieldStyle.Equals("Redwood") || AppTheme.TextFieldStyle.Equals("Flexipro") || AppTheme.TextFieldStyle.Equals("NewUI"))
            {
                if (type.IndexOf("Req") >= 0)
                {
                    HintTextColor = Brushes.Black;
                    HelperText = "Required";
                }
            }

            if (AppTheme.TextFieldStyle.Equals("Flexipro"))
            {
                // In the Flexipro style the hint background is painted with the theme's body
                // colour.
                var backgroundColor = (Brush)bc.ConvertFromString(AppTheme.BodyColor.ToString());
                HintAssist.SetBackground(combo, backgroundColor);
            }

            if (AppTheme.FloatingLabel)
                Margin = new Thickness(0, 8, 0, 7);
            else
                Margin = new Thickness(0, 0, 0, 5);

            HorizontalAlignment xAlignment;
            if (AppTheme.Alignment == "Left")
            {
                xAlignment = HorizontalAlignment.Left;
            }
            else if (AppTheme.Alignment == "Right")
            {
                xAlignment = HorizontalAlignment.Right;
            }
            else
            {
                xAlignment = HorizontalAlignment.Center;
            }

            lbl.HorizontalAlignment = xAlignment;

            // The type is compared after lowercasing, so "ReadOnly" also disables the combo and
            // greys it out. This runs after the required-field check, so a "pwtxt" type ends up
            // yellow no matter which required-field mode is set.
            switch (type.ToLower())
            {
                case "readonly":
                    combo.IsEnabled = false;
                    combo.Background = (Brush)bc.ConvertFromString("#FFE0E0E0");
                    readOnly = true;
                    break;
                case "pwtxt":
                    combo.Background = new SolidColorBrush(Colors.Yellow);
                    break;
            }

            // The extra colt2 column is 50px wide only for the Custom and Redwood styles and
            // collapses to zero for every other style.
            if ((AppTheme.TextFieldStyle == "Custom") || (AppTheme.TextFieldStyle == "Redwood"))
                colt2.Width = new GridLength(50, GridUnitType.Pixel);
            else
                colt2.Width = new GridLength(0, GridUnitType.Pixel);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,
                    new PropertyChangedEventArgs(propertyName));
        }

        private string _hint;

        public string HintTextbox
        {
            get => _hint;
            set
            {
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
            get => _hintTextColor;
            set
            {
                if (value != _hintTextColor)
                {
                    _hintTextColor = value;
                    OnPropertyChanged("HintTextColor");
                }
            }
        }

        public void SetFocus()
        {
            combo.Focus();
        }

        /// <summary>
        /// With a floating label the content becomes the combo's hint, with "*" appended for
        /// required types except in the styles that already show "Required" helper text. Without a
        /// floating label it goes into the side label, with " *" added only when the theme's
        /// required-field mode is the asterisk option.
        /// </summary>
        public void SetLabel(string content)
        {
            if (AppTheme.FloatingLabel)
            {
                HintTextbox = content;
                if (type.IndexOf("Req") >= 0)
                {
                    if (!AppTheme.TextFieldStyle.Equals("Redwood") && !AppTheme.TextFieldStyle.Equals("Flexipro") && !AppTheme.TextFieldStyle.Equals("NewUI"))
                    {
                        HintTextbox += "*";
                    }
                }    
            }
            else
            {
                lbl.Text = content;
                if (type.IndexOf("Req") >= 0)
                {
                    if (AppTheme.RequiredField == "Label with Asterik")
                    {
                        lbl.Text += " *";
                    }
                }
            }
        }
        

        /// <summary>
        /// Reads the selected value as a string, or "" when nothing is selected.
        /// </summary>
        public string Text
        {
            get => combo.SelectedValue?.ToString() ?? "";
            set => combo.SelectedValue = value;
        }

        /// <summary>
        /// Only stores the flag; the combo's enabled state is set by Initialize alone.
        /// </summary>
        public bool ReadOnly
        {
            get => readOnly;
            set => readOnly = value;
        }

        private string helperText;

        public string HelperText
        {
            get => helperText;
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
            get => helperTextColor;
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
        /// For types without "lov" this replaces the widths chosen by Initialize with a 150px label
        /// column and a combo that takes the remaining star width. The label column shrinks to 1px
        /// when the label is empty or contains "Text". Types containing "lov" keep their widths
        /// from Initialize.
        /// </summary>
        public void adjustWidth()
        {
            if (type.IndexOf("lov") < 0)
            {
                col1.Width = new GridLength(150, GridUnitType.Pixel);
                col2.Width = new GridLength(2, GridUnitType.Star);
                col3.Width = new GridLength(1, GridUnitType.Pixel);
                if (lbl.Text.Contains("Text") || String.IsNullOrEmpty(lbl.Text))
                {
                    col1.Width = new GridLength(1, GridUnitType.Pixel);
                }
                colt2.Width = new GridLength(1, GridUnitType.Pixel);
            }
        }

        public string ControlName;
    }
}
