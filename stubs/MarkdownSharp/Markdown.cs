// Stand-in for MarkdownSharp (not served by any registry here): only the members FlexiDesktop uses; the
// conversion hands on to Markdig with its plain CommonMark pipeline (no table extension, like MarkdownSharp).
namespace MarkdownSharp
{
    public class Markdown
    {
        /// <summary>Converts Markdown text to HTML.</summary>
        public string Transform(string text)
        {
            return global::Markdig.Markdown.ToHtml(text ?? "");
        }
    }
}
