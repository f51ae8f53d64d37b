// Stand-in for ICSharpCode.AvalonEdit (not served by any registry here): the document API that FlexiDesktop's
// editor helpers use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A text span in a document.</summary>
    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }

        int EndOffset { get; }
    }

    /// <summary>A span that its owner moves by setting its offsets.</summary>
    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }

        public int Length { get; set; }

        public int EndOffset
        {
            get => StartOffset + Length;
            set => Length = value - StartOffset;
        }

        int ISegment.Offset => StartOffset;
    }

    /// <summary>
    /// One line of a document as it was when the lines were last counted; a change of the text marks the
    /// lines counted before it as deleted.
    /// </summary>
    public sealed class DocumentLine : ISegment
    {
        private readonly TextDocument document;
        private readonly int version;

        internal DocumentLine(TextDocument document, int version, int lineNumber, int offset, int length, int delimiterLength)
        {
            this.document = document;
            this.version = version;
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
            DelimiterLength = delimiterLength;
        }

        /// <summary>1-based.</summary>
        public int LineNumber { get; }

        public int Offset { get; }

        /// <summary>Without the line break.</summary>
        public int Length { get; }

        public int EndOffset => Offset + Length;

        public int DelimiterLength { get; }

        public int TotalLength => Length + DelimiterLength;

        /// <summary>
        /// Every change of the text raises Version, so each line counted before it reads as
        /// deleted, unlike AvalonEdit, where a DocumentLine stays valid across edits and is deleted
        /// only when its own line is removed.
        /// </summary>
        public bool IsDeleted => version != document.Version;
    }

    /// <summary>The text of an editor, with access by line and offset.</summary>
    public sealed class TextDocument
    {
        private string text = "";
        private ReadOnlyCollection<DocumentLine> lines;

        public TextDocument()
        {
        }

        public TextDocument(string initialText)
        {
            text = initialText ?? "";
        }

        public event EventHandler TextChanged;

        internal int Version { get; private set; }

        public string Text
        {
            get => text;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (value == text)
                    return;
                text = value;
                Version++;
                lines = null;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int TextLength => text.Length;

        public IList<DocumentLine> Lines => lines ?? (lines = CountLines());

        public int LineCount => Lines.Count;

        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > LineCount)
                throw new ArgumentOutOfRangeException(nameof(number), number, "Value must be between 1 and " + LineCount);
            return Lines[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > text.Length)
                throw new ArgumentOutOfRangeException(nameof(offset), offset, "Value must be between 0 and " + text.Length);
            foreach (DocumentLine line in Lines)
                if (offset <= line.EndOffset)
                    return line;
            return Lines[Lines.Count - 1];
        }

        public string GetText(int offset, int length) => text.Substring(offset, length);

        public string GetText(ISegment segment) => GetText(segment.Offset, segment.Length);

        public void Insert(int offset, string insertedText) => Replace(offset, 0, insertedText);

        public void Remove(int offset, int length) => Replace(offset, length, "");

        /// <summary>
        /// This rebuilds the whole text, so any edit marks every line as deleted; a null newText
        /// counts as empty here, whereas AvalonEdit throws ArgumentNullException.
        /// </summary>
        public void Replace(int offset, int length, string newText)
        {
            Text = text.Substring(0, offset) + (newText ?? "") + text.Substring(offset + length);
        }

        private ReadOnlyCollection<DocumentLine> CountLines()
        {
            var counted = new List<DocumentLine>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\r' && text[i] != '\n')
                    continue;
                int delimiter = text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ? 2 : 1;
                counted.Add(new DocumentLine(this, Version, counted.Count + 1, start, i - start, delimiter));
                i += delimiter - 1;
                start = i + 1;
            }
            counted.Add(new DocumentLine(this, Version, counted.Count + 1, start, text.Length - start, 0));
            return counted.AsReadOnly();
        }
    }
}
