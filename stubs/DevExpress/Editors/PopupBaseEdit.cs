// Stand-in for DevExpress WPF Editors (not served by any registry here): only the members FlexiDesktop calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Editors
{
    public delegate void ClosingPopupEventHandler(object sender, ClosingPopupEventArgs e);

    public class ClosingPopupEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A button editor whose button opens a popup below it. PopupClosing is raised when the popup closes,
    /// while its content is still there to read.
    /// </summary>
    public class PopupBaseEdit : ButtonEdit
    {
        private Popup popup;
        private bool accepted;

        public event ClosingPopupEventHandler PopupClosing;

        internal Popup Popup
        {
            get { return popup; }
        }

        public void ShowPopup()
        {
            if (popup == null)
            {
                popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
                popup.Closed += (sender, e) =>
                {
                    CommitPopupContent();
                    PopupClosing?.Invoke(this, new ClosingPopupEventArgs());
                    if (accepted)
                    {
                        AcceptPopupValue();
                    }
                };
            }
            accepted = false;
            popup.Child = CreatePopupContent();
            popup.IsOpen = true;
        }

        /// <summary>
        /// Closes the popup; accept tells whether the popup's value is taken into EditValue.
        /// </summary>
        protected void ClosePopup(bool accept)
        {
            accepted = accept;
            popup.IsOpen = false;
        }

        protected virtual UIElement CreatePopupContent()
        {
            return new Border();
        }

        /// <summary>
        /// Commits what is typed in the popup to the popup's own editors, before PopupClosing is raised.
        /// </summary>
        protected virtual void CommitPopupContent()
        {
        }

        protected virtual void AcceptPopupValue()
        {
        }

        protected override void OnDefaultButtonClick()
        {
            ShowPopup();
        }
    }

    /// <summary>
    /// A button editor whose popup holds a multi-line TextEdit with an OK button.
    /// </summary>
    public class MemoEdit : PopupBaseEdit
    {
        private TextEdit popupEdit;

        protected override UIElement CreatePopupContent()
        {
            popupEdit = new TextEdit { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, EditValue = EditValue, Width = Math.Max(ActualWidth, 300), Height = 200 };
            popupEdit.ApplyTemplate();
            popupEdit.CaretIndex = CaretIndex;
            popupEdit.SelectionStart = SelectionStart;
            popupEdit.SelectionLength = SelectionLength;
            Button ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(12, 2, 12, 2), Margin = new Thickness(3) };
            ok.Click += (sender, e) => ClosePopup(true);
            DockPanel.SetDock(ok, Dock.Bottom);
            DockPanel panel = new DockPanel();
            panel.Children.Add(ok);
            panel.Children.Add(popupEdit);
            popupEdit.Loaded += (sender, e) => popupEdit.FocusEditor();
            return new Border { Child = panel, Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) };
        }

        protected override void CommitPopupContent()
        {
            popupEdit.CommitText();
        }

        protected override void AcceptPopupValue()
        {
            EditValue = popupEdit.EditValue;
        }
    }

    /// <summary>
    /// The editor that ComboBoxEditSettings creates: a WPF ComboBox whose selected value is EditValue.
    /// </summary>
    internal class ComboBoxEdit : BaseEdit
    {
        private readonly Settings.LookUpEditSettingsBase settings;
        private ComboBox comboBox;

        public ComboBoxEdit(Settings.LookUpEditSettingsBase settings)
        {
            this.settings = settings;
        }

        protected override UIElement CreateEditorContent()
        {
            comboBox = new ComboBox { DisplayMemberPath = settings.DisplayMember, SelectedValuePath = settings.ValueMember };
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding(nameof(settings.ItemsSource)) { Source = settings });
            comboBox.SetBinding(string.IsNullOrEmpty(settings.ValueMember) ? Selector.SelectedItemProperty : Selector.SelectedValueProperty,
                new System.Windows.Data.Binding(nameof(EditValue)) { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            return comboBox;
        }

        internal override void FocusEditor()
        {
            comboBox?.Focus();
        }
    }
}
