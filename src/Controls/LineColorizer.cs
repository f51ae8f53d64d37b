using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System.Windows.Media;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// Gives one document line a background colour; DebuggerForm adds one per breakpoint (yellow)
    /// and one for the current line (red) to the editor's line transformers.
    /// </summary>
    public class LineColorizer : DocumentColorizingTransformer
    {
        int lineNumber;
        Brush background;

        /// <param name="lineNumber">1-based line number.</param>
        public LineColorizer(int lineNumber, Brush background)
        {
            this.lineNumber = lineNumber;
            this.background = background;
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            if (line.LineNumber == lineNumber)
            {
                ChangeLinePart(line.Offset, line.EndOffset, element => element.TextRunProperties.SetBackgroundBrush(background));
            }
        }
    }
}
