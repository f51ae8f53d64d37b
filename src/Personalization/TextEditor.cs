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
            // Every click opens a new modal, maximized editor on this edit's value; its Save writes
            // the text back to this edit.
            EditorForm editorForm = new EditorForm()
            {
                baseEdit = this,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowState = WindowState.Maximized
            };
            editorForm.getEditor().AppendText(EditValue?.ToString() ?? "");
            editorForm.ShowDialog();
        }
    }
}
