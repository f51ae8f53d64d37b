/*
 * Moves a personalization field relative to another one. On load it reads
 * Util.personalizationForm.currentProperty and lists the other rows of addFieldOrdering in
 * cboField; Save sends action 11 with the name and the position text, then closes.
 */
using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for MoveForm.xaml
    /// </summary>
    public partial class MoveForm : Window
    {
        string currentField;
        public MoveForm()
        {
            InitializeComponent();
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)e.Source).Name)
            {
                case "tbtnSave":
                    // The position is the cboPosition text and the selected field joined by a
                    // space.
                    NETKeyListener.sendStringPers("'action':11, 'content':{'name':'" + currentField + "', 'position':'" + cboPosition.Text + " " + cboField.Text + "'}");
                    this.Close();
                    break;
                case "tbtnCancel":
                    this.Close();
                    break;

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The name that is sent has "*" and backspace characters removed; the title below
            // removes only "*".
            currentField = Util.personalizationForm.currentProperty.Replace("*", "").Replace("\b", "");

            Title = "Move Field - " + Util.personalizationForm.currentProperty.Replace("*", "");
            cboPosition.SelectedIndex = 0;
            for (int i = 0; i < Util.personalizationForm.addFieldOrdering.Rows.Count; i++)
            {
                // The field being moved is left out of the targets, and the listed names are
                // stripped of "*" and the Util.getDefaultValueAscii() text.
                if (!Util.personalizationForm.currentProperty.Replace("*", "").Equals(Util.personalizationForm.addFieldOrdering.Rows[i]["Name"]))
                {
                    cboField.Items.Add(Util.personalizationForm.addFieldOrdering.Rows[i]["Name"].ToString().Replace("*", "").Replace(Util.getDefaultValueAscii(), ""));
                }
            }
            cboField.SelectedIndex = 0;
        }
    }
}
