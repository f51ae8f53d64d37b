// Stand-in for ICSharpCode.AvalonEdit (not served by any registry here): the rendering API that FlexiDesktop's
// editor helpers (line colouring, margins, markers) use.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>The layers a background renderer can draw in.</summary>
    public enum KnownLayer
    {
        Background,
        Selection,
        Text,
        Caret
    }

    /// <summary>A document line as shown on screen.</summary>
    public sealed class VisualLine
    {
        internal VisualLine(DocumentLine documentLine, double visualTop, double height)
        {
            FirstDocumentLine = documentLine;
            VisualTop = visualTop;
            Height = height;
        }

        public DocumentLine FirstDocumentLine { get; }

        public DocumentLine LastDocumentLine => FirstDocumentLine;

        public int StartOffset => FirstDocumentLine.Offset;

        /// <summary>Top of the line from the top of the document; subtract TextView.VerticalOffset for the screen.</summary>
        public double VisualTop { get; }

        public double Height { get; }
    }

    /// <summary>The brushes of a piece of a line.</summary>
    public sealed class VisualLineElementTextRunProperties
    {
        public Brush BackgroundBrush { get; private set; }

        public Brush ForegroundBrush { get; private set; }

        public void SetBackgroundBrush(Brush value) => BackgroundBrush = value;

        /// <summary>Kept, but not drawn: the text itself is drawn by a TextBox in one colour.</summary>
        public void SetForegroundBrush(Brush value) => ForegroundBrush = value;

        internal VisualLineElementTextRunProperties Clone() => (VisualLineElementTextRunProperties)MemberwiseClone();
    }

    /// <summary>A piece of a line that line transformers colour.</summary>
    public class VisualLineElement
    {
        internal VisualLineElement(int relativeTextOffset, int documentLength)
        {
            RelativeTextOffset = relativeTextOffset;
            DocumentLength = documentLength;
        }

        /// <summary>Offset from the start of the line.</summary>
        public int RelativeTextOffset { get; private set; }

        public int DocumentLength { get; private set; }

        public VisualLineElementTextRunProperties TextRunProperties { get; private set; } = new VisualLineElementTextRunProperties();

        public Brush BackgroundBrush
        {
            get => TextRunProperties.BackgroundBrush;
            set => TextRunProperties.SetBackgroundBrush(value);
        }

        /// <summary>Ends this element at relativeOffset and returns the rest as a new element.</summary>
        internal VisualLineElement Split(int relativeOffset)
        {
            var rest = new VisualLineElement(relativeOffset, RelativeTextOffset + DocumentLength - relativeOffset)
            {
                TextRunProperties = TextRunProperties.Clone()
            };
            DocumentLength = relativeOffset - RelativeTextOffset;
            return rest;
        }
    }

    /// <summary>What a line transformer works on.</summary>
    public interface ITextRunConstructionContext
    {
        TextDocument Document { get; }

        TextView TextView { get; }

        VisualLine VisualLine { get; }
    }

    internal sealed class TextRunConstructionContext : ITextRunConstructionContext
    {
        public TextDocument Document { get; set; }

        public TextView TextView { get; set; }

        public VisualLine VisualLine { get; set; }
    }

    /// <summary>Changes the elements of each shown line before it is drawn.</summary>
    public interface IVisualLineTransformer
    {
        void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements);
    }

    /// <summary>Draws on the text view behind the text.</summary>
    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }

        void Draw(TextView textView, DrawingContext drawingContext);
    }

    /// <summary>A line transformer that colours parts of document lines.</summary>
    public abstract class DocumentColorizingTransformer : IVisualLineTransformer
    {
        private IList<VisualLineElement> currentElements;

        protected ITextRunConstructionContext CurrentContext { get; private set; }

        public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
        {
            CurrentContext = context;
            currentElements = elements;
            try
            {
                ColorizeLine(context.VisualLine.FirstDocumentLine);
            }
            finally
            {
                CurrentContext = null;
                currentElements = null;
            }
        }

        /// <summary>Called for each shown line.</summary>
        protected abstract void ColorizeLine(DocumentLine line);

        /// <summary>Applies action to the part of the current line between the two document offsets.</summary>
        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            int lineStart = CurrentContext.VisualLine.StartOffset;
            int start = startOffset - lineStart, end = endOffset - lineStart;
            for (int i = 0; i < currentElements.Count; i++)
            {
                VisualLineElement element = currentElements[i];
                int elementStart = element.RelativeTextOffset, elementEnd = elementStart + element.DocumentLength;
                bool overlaps = element.DocumentLength == 0
                    ? start <= elementStart && elementStart <= end
                    : elementStart < end && elementEnd > start;
                if (!overlaps)
                    continue;
                if (elementStart < start)
                {
                    // The part from start on is taken in the next turn.
                    currentElements.Insert(i + 1, element.Split(start));
                    continue;
                }
                if (elementEnd > end)
                    currentElements.Insert(i + 1, element.Split(end));
                action(element);
            }
        }
    }
}
