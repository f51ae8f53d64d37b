// Stand-in for DevExpress WPF Editors (not served by any registry here): only the members FlexiDesktop calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// A text editor over a WPF TextBox whose Text is bound to EditValue (committed on Enter or when focus leaves).
    /// </summary>
    public class TextEditBase : BaseEdit
    {
        public static readonly DependencyProperty EditNonEditableTemplateProperty = DependencyProperty.Register(
            nameof(EditNonEditableTemplate), typeof(ControlTemplate), typeof(TextEditBase),
            new PropertyMetadata(null, (d, e) => ((TextEditBase)d).Rebuild()));

        private TextBox textBox;
        private int caretIndex;
        private int selectionStart;
        private int selectionLength;

        public ControlTemplate EditNonEditableTemplate
        {
            get { return (ControlTemplate)GetValue(EditNonEditableTemplateProperty); }
            set { SetValue(EditNonEditableTemplateProperty, value); }
        }

        public int CaretIndex
        {
            get { return textBox?.CaretIndex ?? caretIndex; }
            set { caretIndex = value; if (textBox != null) textBox.CaretIndex = value; }
        }

        public int SelectionStart
        {
            get { return textBox?.SelectionStart ?? selectionStart; }
            set { selectionStart = value; if (textBox != null) textBox.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return textBox?.SelectionLength ?? selectionLength; }
            set { selectionLength = value; if (textBox != null) textBox.SelectionLength = value; }
        }

        /// <summary>
        /// TextWrapping and AcceptsReturn are internal plain properties in this stub, and they are
        /// read only when the editor content is built. In DevExpress, TextEditBase exposes both as
        /// public dependency properties.
        /// </summary>
        internal TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;

        internal bool AcceptsReturn { get; set; }

        /// <summary>
        /// False shows the text read-only in EditNonEditableTemplate (or DisplayTemplate).
        /// </summary>
        protected virtual bool IsTextEditableCore
        {
            get { return true; }
        }

        /// <summary>
        /// Writes the typed text into EditValue now, without waiting for focus to leave.
        /// </summary>
        internal void CommitText()
        {
            textBox?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        internal override void FocusEditor()
        {
            textBox?.Focus();
        }

        protected override UIElement CreateEditorContent()
        {
            if (!IsTextEditableCore)
            {
                textBox = null;
                return CreateDisplayElement(EditNonEditableTemplate ?? DisplayTemplate);
            }

            textBox = new TextBox { TextWrapping = TextWrapping, AcceptsReturn = AcceptsReturn, BorderThickness = new Thickness(0) };
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(EditValue)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            textBox.Select(selectionStart, selectionLength);
            textBox.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter && !textBox.AcceptsReturn)
                {
                    CommitText();
                }
            };
            return textBox;
        }
    }

    public class TextEdit : TextEditBase
    {
    }

    /// <summary>
    /// A text editor with a button at its right that raises DefaultButtonClick.
    /// </summary>
    public class ButtonEdit : TextEdit
    {
        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(
            nameof(IsTextEditable), typeof(bool), typeof(ButtonEdit),
            new PropertyMetadata(true, (d, e) => ((ButtonEdit)d).Rebuild()));

        public static readonly RoutedEvent DefaultButtonClickEvent = EventManager.RegisterRoutedEvent(
            nameof(DefaultButtonClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonEdit));

        public bool IsTextEditable
        {
            get { return (bool)GetValue(IsTextEditableProperty); }
            set { SetValue(IsTextEditableProperty, value); }
        }

        public event RoutedEventHandler DefaultButtonClick
        {
            add { AddHandler(DefaultButtonClickEvent, value); }
            remove { RemoveHandler(DefaultButtonClickEvent, value); }
        }

        protected override bool IsTextEditableCore
        {
            get { return IsTextEditable; }
        }

        protected override UIElement CreateEditorContent()
        {
            Button button = new Button { Content = "...", Padding = new Thickness(4, 0, 4, 0), Focusable = false };
            button.Click += (sender, e) =>
            {
                e.Handled = true;
                OnDefaultButtonClick();
            };
            DockPanel.SetDock(button, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(button);
            panel.Children.Add(base.CreateEditorContent());
            return panel;
        }

        protected virtual void OnDefaultButtonClick()
        {
            RaiseEvent(new RoutedEventArgs(DefaultButtonClickEvent, this));
        }
    }
}
