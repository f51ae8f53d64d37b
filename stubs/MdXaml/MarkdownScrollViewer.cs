// Stand-in for MdXaml (not served by any registry here): FlexiDesktop only imports the namespace, so this
// holds one viewer; its conversion hands on to Markdig.Wpf.
using System.Windows;
using System.Windows.Controls;

namespace MdXaml
{
    /// <summary>Shows its Markdown text as a flow document.</summary>
    public class MarkdownScrollViewer : FlowDocumentScrollViewer
    {
        public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register(
            nameof(Markdown), typeof(string), typeof(MarkdownScrollViewer),
            new PropertyMetadata(null, (d, e) => ((MarkdownScrollViewer)d).Document = Markdig.Wpf.Markdown.ToFlowDocument((string)e.NewValue ?? "")));

        public string Markdown
        {
            get => (string)GetValue(MarkdownProperty);
            set => SetValue(MarkdownProperty, value);
        }
    }
}
