using System.Windows.Controls;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// Prompt, centre prompt and blank line label. It is itself the TextBlock, so callers can set
    /// lbl.Text or cast it to TextBlock.
    /// </summary>
    public class FlexiLabel : TextBlock
    {
        public TextBlock lbl
        {
            get { return this; }
        }
    }
}
