using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// Interaction logic for FlexiCard.xaml
    /// </summary>
    public partial class FlexiCard : UserControl
    {
        public string[] ColumnTypes { get; set; }
        public string[] Columns { get; set; }

        /// <summary>
        /// Dictionary that stores references to TextBox controls by their ID.
        /// </summary>
        private readonly Dictionary<string, TextBox> _textBoxes = new Dictionary<string, TextBox>();

        /// <summary>
        /// Get a read-only view of the TextBox controls mapped by their ID.
        /// </summary>
        public IReadOnlyDictionary<string, TextBox> TextBoxes => _textBoxes;

        /// <summary>
        /// Returns the internal ListView control.
        /// </summary>
        /// <returns>The ListView used in this FlexiCard UI component.</returns>
        public ListView GetItemControl()
        {
            return this.listView;
        }

        public FlexiCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event handler for the Previous button. Sends an event to navigate to the previous item.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // Sends code "96" with an empty value, keyed by this control's Name rather than by a
            // row.
            NETKeyListener.sendString("96", "", this.Name);
        }

        /// <summary>
        /// Event handler for the Next button. Sends an event to navigate to the next item.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            NETKeyListener.sendString("97", "", this.Name);
        }

        /// <summary>
        /// Event handler for the selection changed event of the ListView.
        /// If selection changes, sends an event with the new selected item's ID.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Selection changed event arguments.</param>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also fires when the selection is cleared; only a selected ExpandableList sends "99"
            // with its RowId, so deselecting sends nothing.
            if (listView.SelectedItem is Beans.Parser.ExpandableList selectedItem)
            {
                NETKeyListener.sendString("99", "", selectedItem.RowId);
            }
        }

        /// <summary>
        /// Event handler for the CheckBox checked event.
        /// Selects the corresponding ListView item.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Selecting the row here raises SelectionChanged, which is what sends the "99" event;
            // checking a box sends nothing by itself.
            if (sender is CheckBox checkBox && checkBox.DataContext is Beans.Parser.ExpandableList item)
            {
                listView.SelectedItem = item;
            }
        }

        /// <summary>
        /// Event handler for the Show Detail button click.
        /// Toggles the ShowDetail property on the related item.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnShowDetail_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Beans.Parser.ExpandableList item)
            {
                // Only flips the item's flag; whatever binds to ShowDetail shows or hides the
                // detail.
                item.ShowDetail = !item.ShowDetail;
            }
        }

        /// <summary>
        /// Event handler for KeyDown events on the TextBox.
        /// Handles Tab and Enter keys to move cursor and send input text.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Key event arguments.</param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // KeyDown runs before the key is applied, so this holds the text as it was before this
            // keystroke. On Tab or Enter that is the full entered text.
            Util.gridTextBoxValue = tb.Text;

            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                // Marked handled so Tab does not move focus and Enter gets no default handling;
                // the server event decides where the cursor goes.
                e.Handled = true;

                // Assumes the TextBox is bound to a DynamicField; any other DataContext throws
                // InvalidCastException.
                Beans.DynamicField field = (Beans.DynamicField)tb.DataContext;

                // Recording the field as the previous cursor lets TextBox_GotFocus recognise the
                // refocus on a ROW field and skip sending "54".
                Util.render.previousCursorControlName = field.Name;
                Util.isTextboxInput = true;
                Util.isTabTextboxInput = false;
                Util.lastGridTextBox = tb;

                NETKeyListener.sendString("15", Util.gridTextBoxValue, field.Name);
            }
        }

        /// <summary>
        /// Event handler for focus events on the TextBox.
        /// Marks textbox input state and sends a focus notification.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Nothing is sent when focus lands on the field that is already current.
            if (!Util.render.currentFieldName.Equals(((TextBox)sender).Tag))
            {
                string controlTag = ((TextBox)sender).Tag?.ToString() ?? "";

                // With an empty or missing Tag, Contains("") is always true, so any previous name
                // containing "ROW" takes this early return.
                if (Util.render.previousCursorControlName.Contains(controlTag) && Util.render.previousCursorControlName.Contains("ROW"))
                {
                    Util.isTextboxClicked = true;
                    return;
                }

                Util.lastGridTextBox = (TextBox)sender;
                Util.isTextboxInput = true;

                // The value sent with "54" comes from the current FlexiText if there is one,
                // otherwise from the last grid text captured on KeyDown.
                if (Util.render.currentField is FlexiText flexiText)
                {
                    NETKeyListener.sendString("54", flexiText.Text, ((TextBox)sender).Tag?.ToString() ?? "");
                }
                else
                {
                    NETKeyListener.sendString("54", Util.gridTextBoxValue, ((TextBox)sender).Tag?.ToString() ?? "");
                }
            }
        }

        /// <summary>
        /// Event handler that stores textboxes in a dictionary when they are loaded.
        /// This supports finding textboxes by their identifier.
        /// </summary>
        /// <param name="sender">Source of the event (TextBox).</param>
        /// <param name="e">Event arguments.</param>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Only string Tags are indexed. A later TextBox with the same Tag, or a reload of the
            // same one, replaces the entry instead of throwing.
            if (sender is TextBox textBox && textBox.Tag is string id)
            {
                _textBoxes[id] = textBox;
            }
        }
    }
}
