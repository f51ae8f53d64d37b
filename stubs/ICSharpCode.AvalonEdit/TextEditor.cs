// Stand-in for ICSharpCode.AvalonEdit (not served by any registry here): only the members FlexiDesktop uses; a
// code editor over a TextBox.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>A plain-text code editor with line numbers and room for more margins and line colouring.</summary>
    public class TextEditor : Control
    {
        static TextEditor()
        {
            BackgroundProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(Brushes.White));
        }

        public TextEditor()
        {
            // No theme template: the editor draws its own child.
            OverridesDefaultStyle = true;
            TextArea = new TextArea();
            TextArea.SetBinding(BackgroundProperty, new System.Windows.Data.Binding(nameof(Background)) { Source = this });
            AddLogicalChild(TextArea);
            AddVisualChild(TextArea);
            ApplyOptions();
        }

        public TextArea TextArea { get; }

        public TextDocument Document
        {
            get => TextArea.Document;
            set => TextArea.Document = value;
        }

        public string Text
        {
            get => TextArea.Document?.Text ?? "";
            set => TextArea.TextBox.Text = value ?? "";
        }

        public void AppendText(string textData)
        {
            TextArea.TextBox.AppendText(textData);
        }

        /// <summary>Scrolls the 1-based line into view.</summary>
        public void ScrollTo(int line, int column)
        {
            // The column argument is ignored in this stub, unlike AvalonEdit, which also brings
            // that column into view; only the line is scrolled to, and a line outside 1 to
            // LineCount scrolls nothing.
            TextBox textBox = TextArea.TextBox;
            textBox.UpdateLayout();
            if (line >= 1 && line <= textBox.LineCount)
                textBox.ScrollToLine(line - 1);
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(TextEditor), new PropertyMetadata(false, OnOptionChanged));

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public static readonly DependencyProperty ShowLineNumbersProperty = DependencyProperty.Register(
            nameof(ShowLineNumbers), typeof(bool), typeof(TextEditor), new PropertyMetadata(false, OnOptionChanged));

        public bool ShowLineNumbers
        {
            get => (bool)GetValue(ShowLineNumbersProperty);
            set => SetValue(ShowLineNumbersProperty, value);
        }

        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register(
            nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(TextEditor),
            new PropertyMetadata(ScrollBarVisibility.Auto, OnOptionChanged));

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
            set => SetValue(HorizontalScrollBarVisibilityProperty, value);
        }

        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register(
            nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(TextEditor),
            new PropertyMetadata(ScrollBarVisibility.Auto, OnOptionChanged));

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        private static void OnOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((TextEditor)d).ApplyOptions();

        private void ApplyOptions()
        {
            TextBox textBox = TextArea.TextBox;
            textBox.IsReadOnly = IsReadOnly;
            textBox.HorizontalScrollBarVisibility = HorizontalScrollBarVisibility;
            textBox.VerticalScrollBarVisibility = VerticalScrollBarVisibility;
            TextArea.LineNumberMargin.Visibility = ShowLineNumbers ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => TextArea;

        protected override System.Collections.IEnumerator LogicalChildren => new[] { TextArea }.GetEnumerator();

        protected override Size MeasureOverride(Size constraint)
        {
            TextArea.Measure(constraint);
            return TextArea.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            TextArea.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
