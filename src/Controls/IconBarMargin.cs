using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// The breakpoint strip left of the editor. A click on a line toggles its number in
    /// breakpointList, which DebuggerForm sends with each step; each breakpoint line gets a dot
    /// here and a text marker behind its text.
    /// </summary>
    public class IconBarMargin : AbstractMargin
    {
        /// <summary>
        /// 1-based line numbers that carry a breakpoint.
        /// </summary>
        public List<short> breakpointList = new List<short>();

        IconBarManager manager;
        TextEditor textEditor;
        TextMarkerService textMarkerService;

        public IconBarMargin(IconBarManager manager, TextEditor textEditor, TextMarkerService textMarkerService)
        {
            this.manager = manager;
            this.textEditor = textEditor;
            this.textMarkerService = textMarkerService;
            textEditor.TextArea.TextView.BackgroundRenderers.Add(textMarkerService);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(18, 0);
        }

        protected override void OnTextViewChanged(TextView oldTextView, TextView newTextView)
        {
            if (oldTextView != null)
            {
                oldTextView.VisualLinesChanged -= TextView_VisualLinesChanged;
            }
            if (newTextView != null)
            {
                newTextView.VisualLinesChanged += TextView_VisualLinesChanged;
            }
            base.OnTextViewChanged(oldTextView, newTextView);
        }

        /// <summary>
        /// The form fills breakpointList itself when new text arrives, so the markers follow the
        /// list each time the shown lines are worked out anew.
        /// </summary>
        void TextView_VisualLinesChanged(object sender, System.EventArgs e)
        {
            UpdateMarkers();
        }

        void UpdateMarkers()
        {
            TextDocument document = textEditor.Document;
            textMarkerService.RemoveAll();
            foreach (short lineNumber in breakpointList)
            {
                if (lineNumber >= 1 && lineNumber <= document.LineCount)
                {
                    DocumentLine line = document.GetLineByNumber(lineNumber);
                    textMarkerService.Create(line.Offset, line.Length).BackgroundColor = Color.FromArgb(0x80, 0xFF, 0xFF, 0x00);
                }
            }
            textEditor.TextArea.TextView.InvalidateLayer(textMarkerService.Layer);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The background makes the whole strip clickable.
            drawingContext.DrawRectangle(SystemColors.ControlBrush, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height));
            if (TextView == null)
            {
                return;
            }

            foreach (VisualLine line in TextView.VisualLines)
            {
                if (breakpointList.Contains((short)line.FirstDocumentLine.LineNumber))
                {
                    double radius = System.Math.Min(RenderSize.Width, line.Height) / 2 - 2;
                    drawingContext.DrawEllipse(Brushes.Red, null,
                        new Point(RenderSize.Width / 2, line.VisualTop - TextView.VerticalOffset + line.Height / 2), radius, radius);
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (TextView == null)
            {
                return;
            }

            VisualLine line = TextView.GetVisualLineFromVisualTop(e.GetPosition(this).Y + TextView.VerticalOffset);
            if (line != null)
            {
                manager.ToggleBreakpoint(breakpointList, (short)line.FirstDocumentLine.LineNumber);
                UpdateMarkers();
                InvalidateVisual();
                e.Handled = true;
            }
        }
    }
}
