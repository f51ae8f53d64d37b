// Stand-in for the DevExpress RichEdit document API (XtraRichEdit, XtraRichEdit.API.Native/.Layout, Office.Utils;
// not served by any registry here): only the members FlexiDesktop calls, over a WPF RichTextBox.
using System;
using System.Windows.Controls;

namespace DevExpress.XtraRichEdit
{
    public enum RichEditViewType
    {
        PrintLayout,
        Draft,
        Simple
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>
    /// A part of the document in which positions are made.
    /// </summary>
    public class SubDocument
    {
        internal SubDocument(RichTextBox box)
        {
            Box = box;
        }

        internal RichTextBox Box { get; }

        public DocumentPosition CreatePosition(int start)
        {
            return new DocumentPosition(Box, start);
        }
    }

    public class Document : SubDocument
    {
        internal Document(RichTextBox box) : base(box)
        {
        }

        /// <summary>
        /// The caret, as its offset from the start of the document.
        /// </summary>
        public DocumentPosition CaretPosition
        {
            get { return new DocumentPosition(Box, Box.Document.ContentStart.GetOffsetToPosition(Box.CaretPosition)); }
        }
    }

    public class DocumentPosition
    {
        private readonly RichTextBox box;
        private readonly int offset;

        internal DocumentPosition(RichTextBox box, int offset)
        {
            this.box = box;
            this.offset = offset;
        }

        public int ToInt()
        {
            return offset;
        }

        /// <summary>
        /// Opens a change block on the document (closed by EndUpdateDocument) and returns the document.
        /// </summary>
        public SubDocument BeginUpdateDocument()
        {
            box.BeginChange();
            return new SubDocument(box);
        }

        public void EndUpdateDocument(SubDocument document)
        {
            box.EndChange();
        }
    }
}

namespace DevExpress.XtraRichEdit.API.Layout
{
    /// <summary>
    /// The laid-out document: one page as wide as the control and as high as the content, in documents
    /// units (1/300 inch).
    /// </summary>
    public class DocumentLayout
    {
        private const double DocumentsPerDip = 300.0 / 96.0;
        private readonly RichTextBox box;

        internal DocumentLayout(RichTextBox box)
        {
            this.box = box;
        }

        public int GetFormattedPageCount()
        {
            return 1;
        }

        public LayoutPage GetPage(int pageIndex)
        {
            if (pageIndex != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex));
            }
            box.UpdateLayout();
            return new LayoutPage(new System.Drawing.Rectangle(0, 0, (int)Math.Round(box.ExtentWidth * DocumentsPerDip), (int)Math.Round(box.ExtentHeight * DocumentsPerDip)));
        }
    }

    public class LayoutPage
    {
        internal LayoutPage(System.Drawing.Rectangle bounds)
        {
            Bounds = bounds;
        }

        public System.Drawing.Rectangle Bounds { get; }
    }
}

namespace DevExpress.Office.Utils
{
    public static class Units
    {
        /// <summary>
        /// Converts a point in documents units (1/300 inch) to pixels at the given resolution.
        /// </summary>
        public static System.Drawing.Point DocumentsToPixels(System.Drawing.Point point, float dpiX, float dpiY)
        {
            return new System.Drawing.Point((int)Math.Round(point.X * dpiX / 300f), (int)Math.Round(point.Y * dpiY / 300f));
        }
    }
}
