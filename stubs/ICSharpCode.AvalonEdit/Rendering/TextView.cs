// Stand-in for ICSharpCode.AvalonEdit (not served by any registry here): the rendering API that FlexiDesktop's
// editor helpers (line colouring, margins, markers) use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>
    /// Lies behind the editor's TextBox: it works out where the shown lines are, draws the backgrounds that
    /// the line transformers give them and the background renderers, and tells margins when the lines move.
    /// </summary>
    public class TextView : FrameworkElement
    {
        private readonly TextBox textBox;
        private readonly ObservableCollection<IVisualLineTransformer> lineTransformers = new ObservableCollection<IVisualLineTransformer>();
        private readonly ObservableCollection<IBackgroundRenderer> backgroundRenderers = new ObservableCollection<IBackgroundRenderer>();
        private ReadOnlyCollection<VisualLine> visualLines = new ReadOnlyCollection<VisualLine>(new VisualLine[0]);
        private bool redrawPending;

        internal TextView(TextBox textBox)
        {
            this.textBox = textBox;
            IsHitTestVisible = false;
            lineTransformers.CollectionChanged += (sender, e) => InvalidateVisual();
            backgroundRenderers.CollectionChanged += (sender, e) => InvalidateVisual();
            textBox.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((sender, e) => Redraw()));
            textBox.TextChanged += (sender, e) => Redraw();
            SizeChanged += (sender, e) => Redraw();
        }

        public TextDocument Document { get; internal set; }

        public IList<IVisualLineTransformer> LineTransformers => lineTransformers;

        public IList<IBackgroundRenderer> BackgroundRenderers => backgroundRenderers;

        /// <summary>The lines on screen, from top to bottom.</summary>
        public ReadOnlyCollection<VisualLine> VisualLines => visualLines;

        public double VerticalOffset => textBox.VerticalOffset;

        public double HorizontalOffset => textBox.HorizontalOffset;

        /// <summary>Raised after the shown lines were worked out anew (scrolling, text changes, resizing).</summary>
        public event EventHandler VisualLinesChanged;

        /// <summary>The shown line at the given height from the top of the document, or null.</summary>
        public VisualLine GetVisualLineFromVisualTop(double visualTop)
        {
            foreach (VisualLine line in visualLines)
                if (visualTop >= line.VisualTop && visualTop < line.VisualTop + line.Height)
                    return line;
            return null;
        }

        /// <summary>The shown line of the given document line number, or null when it is off screen.</summary>
        public VisualLine GetVisualLine(int documentLineNumber)
        {
            foreach (VisualLine line in visualLines)
                if (line.FirstDocumentLine.LineNumber == documentLineNumber)
                    return line;
            return null;
        }

        public void InvalidateLayer(KnownLayer knownLayer) => InvalidateVisual();

        /// <summary>Works the shown lines out anew once the TextBox has been laid out, then draws.</summary>
        public void Redraw()
        {
            if (redrawPending)
                return;
            redrawPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                redrawPending = false;
                visualLines = CountVisualLines();
                InvalidateVisual();
                VisualLinesChanged?.Invoke(this, EventArgs.Empty);
            }));
        }

        private ReadOnlyCollection<VisualLine> CountVisualLines()
        {
            var lines = new List<VisualLine>();
            int first = textBox.GetFirstVisibleLineIndex(), last = textBox.GetLastVisibleLineIndex();
            if (Document == null || first < 0)
                return lines.AsReadOnly();
            for (int i = first; i <= last && i < Document.LineCount; i++)
            {
                Rect rect = GetCharacterRect(Document.GetLineByNumber(i + 1).Offset);
                if (!rect.IsEmpty)
                    lines.Add(new VisualLine(Document.GetLineByNumber(i + 1), rect.Top + VerticalOffset, rect.Height));
            }
            return lines.AsReadOnly();
        }

        /// <summary>Where the character at the document offset is drawn, in this view's coordinates.</summary>
        internal Rect GetCharacterRect(int offset)
        {
            return textBox.GetRectFromCharacterIndex(Math.Min(offset, textBox.Text.Length));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            foreach (VisualLine line in visualLines)
            {
                if (line.FirstDocumentLine.IsDeleted)
                    continue;
                var elements = new List<VisualLineElement> { new VisualLineElement(0, line.FirstDocumentLine.Length) };
                var context = new TextRunConstructionContext { Document = Document, TextView = this, VisualLine = line };
                foreach (IVisualLineTransformer transformer in lineTransformers)
                    transformer.Transform(context, elements);
                foreach (VisualLineElement element in elements)
                {
                    if (element.BackgroundBrush == null)
                        continue;
                    int end = element.RelativeTextOffset + element.DocumentLength;
                    // A part that reaches the end of the line is coloured to the right edge.
                    double left = element.RelativeTextOffset == 0 ? 0 : GetCharacterRect(line.StartOffset + element.RelativeTextOffset).Left;
                    double right = end == line.FirstDocumentLine.Length ? ActualWidth : GetCharacterRect(line.StartOffset + end).Left;
                    if (right > left)
                        drawingContext.DrawRectangle(element.BackgroundBrush, null,
                            new Rect(left, line.VisualTop - VerticalOffset, right - left, line.Height));
                }
            }
            foreach (IBackgroundRenderer renderer in backgroundRenderers)
                renderer.Draw(this, drawingContext);
        }
    }

    /// <summary>Rectangles covering a document span on screen.</summary>
    public static class BackgroundGeometryBuilder
    {
        public static IEnumerable<Rect> GetRectsForSegment(TextView textView, ISegment segment, bool extendToFullWidthAtLineEnd = false)
        {
            foreach (VisualLine line in textView.VisualLines)
            {
                int start = Math.Max(segment.Offset, line.StartOffset);
                int end = Math.Min(segment.EndOffset, line.FirstDocumentLine.EndOffset);
                if (start > end || (start == end && segment.Length > 0))
                    continue;
                double left = textView.GetCharacterRect(start).Left;
                double right = extendToFullWidthAtLineEnd && end == line.FirstDocumentLine.EndOffset
                    ? textView.ActualWidth
                    : textView.GetCharacterRect(end).Left;
                yield return new Rect(left, line.VisualTop - textView.VerticalOffset, Math.Max(0, right - left), line.Height);
            }
        }
    }
}
