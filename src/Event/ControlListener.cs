using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using FlexiDesktop.Controls;
using FlexiDesktop.Utils;
using Microsoft.Win32;

namespace FlexiDesktop.Event
{
    /// <summary>
    /// Mouse, click and focus events of the page controls that BeanPool creates; the keys of text
    /// fields and choices go to NETKeyListener. A press sends code "99" with the name of the
    /// control pressed, as the toggle button, the card row and the Logout button do.
    /// </summary>
    public class ControlListener
    {
        /// <summary>
        /// Click of a button, check box, radio or toggle button, and mouse down on a choice.
        /// </summary>
        public void onClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement control = getControl(sender);
            if (control is FlexiChoice)
            {
                // The choice becomes the current field; its value is sent on Tab or Enter by
                // NETKeyListener.Flexichoice_KeyUp, once the user has chosen.
                setCurrentField(control);
            }
            else if (control is FlexiToggleButton)
            {
                // FlexiToggleButton.tb_Click sends its own "99".
            }
            else if (control is FlexiButton button)
            {
                if ("Signature".Equals(button.Tag))
                {
                    // SignatureForm sends the drawn signature as an attachment for this button.
                    SignatureForm signatureForm = new SignatureForm();
                    signatureForm.name = button.Name;
                    signatureForm.Owner = Util.uiForm;
                    signatureForm.ShowDialog();
                }
                else if ("Document".Equals(button.Tag) || button.isAttachment)
                {
                    sendDocument(button);
                }
                else
                {
                    // As the LOV button does, the value of the current field goes with the press.
                    NETKeyListener.sendString("99", getValue(Util.render.currentField), button.Name);
                }
            }
            else
            {
                // Check box and radio button send whether they are now checked.
                NETKeyListener.sendString("99", (((ToggleButton)sender).IsChecked == true).ToString().ToLower(), control.Name);
            }
        }

        /// <summary>
        /// Keys on a button or a choice. Enter is not handled here: on a button it raises Click, and
        /// on a choice NETKeyListener sends it. Escape and function keys send what they send from
        /// a text field; on a choice Escape only closes the drop-down.
        /// </summary>
        public void control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && !(sender is FlexiChoice))
            {
                NETKeyListener.sendString("1", "", "");
            }
            else if (e.SystemKey == Key.F10)
            {
                NETKeyListener.sendString("48", "", Key.F10.ToString());
            }
            else if (e.Key >= Key.F1 && e.Key <= Key.F12)
            {
                NETKeyListener.sendString("48", "", e.Key.ToString());
            }
        }

        /// <summary>
        /// Got focus makes the control the current field; lost focus makes it the previous cursor
        /// control, which goes as "source" with the next message.
        /// </summary>
        public void control_LostFocus(object sender, RoutedEventArgs e)
        {
            FrameworkElement control = getControl(sender);
            if (e.RoutedEvent == UIElement.GotFocusEvent)
            {
                setCurrentField(control);
            }
            else
            {
                Util.render.previousCursorControlName = control.Name;
            }
        }

        /// <summary>
        /// Enter on a date sends its text, as a date picked in FlexiDateCustom does.
        /// </summary>
        public void datekeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FrameworkElement control = getControl(sender);
                setCurrentField(control);
                NETKeyListener.sendString("15", getValue(control), control.Name);
            }
        }

        /// <summary>
        /// A mouse press in a text field or a date makes it the current field.
        /// </summary>
        public void textbox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            setCurrentField(getControl(sender));
        }

        /// <summary>
        /// A row selected in a table sends the current cell's text with the row's id, as a card
        /// row sends its RowId.
        /// </summary>
        public void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (e.AddedCells.Count == 0)
            {
                return;
            }
            DataGrid dataGrid = (DataGrid)sender;
            // The current cell is the one clicked; a row selected from the scroll bar has none.
            DataGridCellInfo cell = e.AddedCells.Contains(dataGrid.CurrentCell) ? dataGrid.CurrentCell : e.AddedCells[0];
            string value = cell.Column.GetCellContent(cell.Item) is TextBlock text ? text.Text : "";
            NETKeyListener.sendString("99", value, ((FlexiDataGrid)dataGrid.Tag).fields[dataGrid.Items.IndexOf(cell.Item)].properties.id);
        }

        /// <summary>
        /// Moving into a table's cells makes the table the current field.
        /// </summary>
        public void dataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            setCurrentField((FlexiDataGrid)((DataGrid)sender).Tag);
        }

        /// <summary>
        /// ChooseForm asks for the kind of document, then the chosen files are sent as attachments
        /// for the button.
        /// </summary>
        private static void sendDocument(FlexiButton button)
        {
            ChooseForm chooseForm = new ChooseForm();
            chooseForm.Owner = Util.uiForm;
            if (chooseForm.ShowDialog() != true)
            {
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = button.isMulti;
            if ("image".Equals(chooseForm.attachmentType))
            {
                openFileDialog.Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
            }
            if (openFileDialog.ShowDialog() == true)
            {
                NETKeyListener.sendAttachment(openFileDialog.FileNames, "", button.Name);
            }
        }

        /// <summary>
        /// BeanPool wires some events on the inner part of a user control (FlexiText.txt and txtPw,
        /// FlexiRadioButton.rdoButton, FlexiToggleButton.tb); the page control is the user control
        /// around it.
        /// </summary>
        private static FrameworkElement getControl(object sender)
        {
            FrameworkElement control = (FrameworkElement)sender;
            if (sender is TextBox || sender is PasswordBox || (sender is ToggleButton && !(sender is CheckBox)))
            {
                while (!(control is UserControl) && control.Parent is FrameworkElement parent)
                {
                    control = parent;
                }
            }
            return control;
        }

        private static void setCurrentField(FrameworkElement control)
        {
            Util.render.currentField = control;
            Util.render.currentFieldName = control.Name;
        }

        /// <summary>
        /// The value a field sends: the text of a text field, date or choice, else "".
        /// </summary>
        private static string getValue(FrameworkElement field)
        {
            if (field is FlexiText text)
            {
                return text.Text;
            }
            else if (field is FlexiChoice choice)
            {
                return choice.Text;
            }
            else if (field is FlexiDate date)
            {
                return date.Text;
            }
            else if (field is FlexiDateCustom dateCustom)
            {
                return dateCustom.Text;
            }
            return "";
        }
    }
}
