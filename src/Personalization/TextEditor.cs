using DevExpress.Xpf.Editors;
using System.Windows;

namespace FlexiDesktop.Personalization
{
    public class TextEditor : ButtonEdit
    {
        public TextEditor()
        {
            this.DefaultButtonClick += TextEditor_DefaultButtonClick;
        }
        private void TextEditor_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Every click opens a new modal, maximized editor, and nothing from it is written back
            // to this edit's value.
            EditorForm editorForm = new EditorForm()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowState = WindowState.Maximized
            };
            editorForm.ShowDialog();
        }
    }
}
