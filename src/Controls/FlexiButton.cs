/*
 * A Material Design raised button that carries string and int metadata (action command, control
 * name, index, print command) and two public flags for other code to read. String content is
 * wrapped in a TextBlock so that setTextDecoration can underline or strike through the text.
 */
using FlexiDesktop.Beans;
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop.Controls
{
    public class FlexiButton : Button
    {
        string actionCommand;
        string controlName;
        int controlIndex;

        /// <summary>
        /// Plain public flags set and read directly by callers; nothing in this class reads them.
        /// </summary>
        public bool isAttachment = false;
        public bool isMulti = false;
        string printCommand;

        public FlexiButton()
        {
            // FindResource throws if the key is missing from the application resources, and the
            // as-cast leaves Style null if the resource is not a Style.
            Style = Application.Current.FindResource("MaterialDesignRaisedLightButton") as Style;
            MaterialDesignThemes.Wpf.ButtonAssist.SetCornerRadius(this, new System.Windows.CornerRadius(AppTheme.ButtonCornerRadius));
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent is string str)
            {
                // Assigning Content here re-enters this override with a TextBlock, which is not a
                // string, so it recurses only once.
                this.Content = new TextBlock { Text = str };
            }
        }

        public string ActionCommand
        {
            get { return actionCommand; }
            set { actionCommand = value; }
        }

        public string ControlName
        {
            get { return controlName; }
            set { controlName = value; }
        }

        public int ControlIndex
        {
            get { return controlIndex; }
            set { controlIndex = value; }
        }

        public string PrintCommand
        {
            get { return printCommand; }
            set
            {
                printCommand = value;
            }
        }

        public void setTextDecoration(string style)
        {
            TextBlock tb = null;
            // Content that is neither a TextBlock nor a string, such as an icon or panel, is left
            // untouched by the early return.
            if (this.Content is TextBlock)
            {
                tb = (TextBlock)this.Content;
            }
            else if (this.Content is string)
            {
                tb = new TextBlock { Text = (string)this.Content };
                this.Content = tb;
            }
            else
            {
                return;
            }

            // Comparison ignores case, so "Underline" and "UNDERLINE" both underline, while any
            // other value, including null, clears existing decorations.
            if (string.Equals(style, "underline", System.StringComparison.OrdinalIgnoreCase))
            {
                tb.TextDecorations = TextDecorations.Underline;
            }
            else if (string.Equals(style, "strikethrough", System.StringComparison.OrdinalIgnoreCase))
            {
                tb.TextDecorations = TextDecorations.Strikethrough;
            }
            else
            {
                tb.TextDecorations = null;
            }
        }
    }
}
