// Stand-in for ICSharpCode.AvalonEdit (not served by any registry here): the editing area API that FlexiDesktop
// and its editor helpers use.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>A strip left of the text that draws something for each shown line.</summary>
    public abstract class AbstractMargin : FrameworkElement
    {
        private TextView textView;

        /// <summary>Set when the margin is put into TextArea.LeftMargins.</summary>
        public TextView TextView
        {
            get => textView;
            set
            {
                if (textView == value)
                    return;
                TextView old = textView;
                textView = value;
                OnTextViewChanged(old, value);
            }
        }

        public TextDocument Document => textView?.Document;

        /// <summary>By default the margin draws itself again whenever the shown lines change.</summary>
        protected virtual void OnTextViewChanged(TextView oldTextView, TextView newTextView)
        {
            if (oldTextView != null)
                oldTextView.VisualLinesChanged -= TextViewVisualLinesChanged;
            if (newTextView != null)
                newTextView.VisualLinesChanged += TextViewVisualLinesChanged;
            InvalidateMeasure();
            InvalidateVisual();
        }

        private void TextViewVisualLinesChanged(object sender, System.EventArgs e)
        {
            InvalidateMeasure();
            InvalidateVisual();
        }
    }

    /// <summary>The numbers of the shown lines.</summary>
    internal sealed class LineNumberMargin : AbstractMargin
    {
        private FormattedText Format(string text)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(TextElement.GetFontFamily(this), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                TextElement.GetFontSize(this), Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            int lineCount = Document?.LineCount ?? 1;
            return new Size(Format(new string('9', lineCount.ToString().Length)).Width + 8, 0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (TextView == null)
                return;
            foreach (VisualLine line in TextView.VisualLines)
            {
                FormattedText text = Format(line.FirstDocumentLine.LineNumber.ToString(CultureInfo.CurrentCulture));
                drawingContext.DrawText(text, new Point(RenderSize.Width - 4 - text.Width, line.VisualTop - TextView.VerticalOffset));
            }
        }
    }

    /// <summary>
    /// The text (in a TextBox), the TextView behind it and the LeftMargins beside it. LeftMargins starts
    /// with the line number margin, which TextEditor.ShowLineNumbers shows or hides.
    /// </summary>
    public class TextArea : Control
    {
        private readonly DockPanel root = new DockPanel();
        private readonly StackPanel marginPanel = new StackPanel { Orientation = Orientation.Horizontal };
        private TextDocument document;

        /// <summary>
        /// Internal here, so code outside this assembly cannot create a TextArea, unlike
        /// AvalonEdit, whose TextArea has a public constructor.
        /// </summary>
        internal TextArea()
        {
            // No theme template: the area draws its own child.
            OverridesDefaultStyle = true;
            // Typing, the caret and the text itself are left to a WPF TextBox, with the TextView
            // only behind it; AvalonEdit has no TextBox and draws the text in its own TextView.
            TextBox = new TextBox
            {
                AcceptsReturn = true,
                AcceptsTab = true,
                TextWrapping = TextWrapping.NoWrap,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0)
            };
            TextView = new TextView(TextBox);
            LineNumberMargin = new LineNumberMargin();
            LeftMargins.CollectionChanged += LeftMarginsChanged;
            // The line number margin is in LeftMargins from the start here, whereas AvalonEdit's
            // TextArea starts with no margins and TextEditor adds it when ShowLineNumbers is set.
            LeftMargins.Add(LineNumberMargin);

            DockPanel.SetDock(marginPanel, Dock.Left);
            root.Children.Add(marginPanel);
            var textGrid = new Grid { ClipToBounds = true };
            textGrid.Children.Add(TextView);
            textGrid.Children.Add(TextBox);
            root.Children.Add(textGrid);
            root.SetBinding(Panel.BackgroundProperty, new System.Windows.Data.Binding(nameof(Background)) { Source = this });
            AddLogicalChild(root);
            AddVisualChild(root);

            TextBox.TextChanged += (sender, e) =>
            {
                if (document != null)
                    document.Text = TextBox.Text;
            };
            Document = new TextDocument();
        }

        internal TextBox TextBox { get; }

        internal LineNumberMargin LineNumberMargin { get; }

        public TextView TextView { get; }

        public ObservableCollection<UIElement> LeftMargins { get; } = new ObservableCollection<UIElement>();

        public TextDocument Document
        {
            get => document;
            set
            {
                if (document != null)
                    document.TextChanged -= DocumentTextChanged;
                document = value;
                TextView.Document = value;
                if (document != null)
                    document.TextChanged += DocumentTextChanged;
                DocumentTextChanged(this, System.EventArgs.Empty);
            }
        }

        private void DocumentTextChanged(object sender, System.EventArgs e)
        {
            string text = document?.Text ?? "";
            if (TextBox.Text != text)
                TextBox.Text = text;
            LineNumberMargin.InvalidateMeasure();
        }

        private void LeftMarginsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (UIElement margin in marginPanel.Children)
                if (margin is AbstractMargin abstractMargin && !LeftMargins.Contains(margin))
                    abstractMargin.TextView = null;
            marginPanel.Children.Clear();
            foreach (UIElement margin in LeftMargins)
            {
                marginPanel.Children.Add(margin);
                if (margin is AbstractMargin abstractMargin)
                    abstractMargin.TextView = TextView;
            }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => root;

        protected override System.Collections.IEnumerator LogicalChildren => new[] { root }.GetEnumerator();

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
