using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// A coloured span of the document, drawn behind its text.
    /// </summary>
    public class TextMarker : TextSegment
    {
        public Color? BackgroundColor { get; set; }
    }

    /// <summary>
    /// Keeps the text markers of one document and draws them as a background renderer of the
    /// editor's text view.
    /// </summary>
    public class TextMarkerService : IBackgroundRenderer
    {
        TextDocument document;
        List<TextMarker> markers = new List<TextMarker>();

        public TextMarkerService(TextDocument document)
        {
            this.document = document;
        }

        public KnownLayer Layer
        {
            get { return KnownLayer.Selection; }
        }

        public TextMarker Create(int startOffset, int length)
        {
            TextMarker marker = new TextMarker { StartOffset = startOffset, Length = length };
            markers.Add(marker);
            return marker;
        }

        public void RemoveAll()
        {
            markers.Clear();
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            foreach (TextMarker marker in markers)
            {
                // Markers left beyond the end of a shortened text are not drawn.
                if (marker.BackgroundColor == null || marker.EndOffset > document.TextLength)
                {
                    continue;
                }

                SolidColorBrush brush = new SolidColorBrush(marker.BackgroundColor.Value);
                brush.Freeze();
                foreach (Rect rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, marker, true))
                {
                    drawingContext.DrawRectangle(brush, null, rect);
                }
            }
        }
    }
}
