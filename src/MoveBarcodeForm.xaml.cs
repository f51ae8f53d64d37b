/*
 * Dialog that moves a barcode type or component relative to another one. On load it fills cboField
 * from barPersonalizationForm's group ordering for types or its field ordering for components,
 * leaving out currentField. Save sends action 14 for a type, or action 17 with the form's
 * currentParent for a component, then closes. The caller sets currentField and type before the
 * window loads, because both are dereferenced here.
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
    /// Interaction logic for MoveBarcodeForm.xaml
    /// </summary>
    public partial class MoveBarcodeForm : Window
    {
        /// <summary>
        /// May contain "*" marks; they are removed for the title and the comparisons but sent
        /// unchanged.
        /// </summary>
        public string currentField;
        public string type;
        public MoveBarcodeForm()
        {
            InitializeComponent();
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)e.Source).Name)
            {
                case "tbtnSave":
                    if (type.Equals("BarcodeType"))
                    {
                        // The position is the cboPosition text, a space, and the target in
                        // cboField.
                        NETKeyListener.sendStringPers("'action':14, 'content':{'name':'" + currentField + "', 'position':'" + cboPosition.Text + " " + cboField.Text + "'}");
                    }
                    else
                    {
                        NETKeyListener.sendStringPers("'action':17, 'content':{'name':'"+ currentField + "', 'position':'"+cboPosition.Text+" "+cboField.Text + "', 'parent':'" + Util.barPersonalizationForm.currentParent+ "'}");
                    }
                    this.Close();
                    break;
                case "tbtnCancel":
                    this.Close();
                    break;

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Move Field - " + currentField.Replace("*", "");
            if (type.Equals("BarcodeType"))
            {
                for (int i = 0; i < Util.barPersonalizationForm.addGroupOrdering.Rows.Count; i++)
                {
                    // Rows whose Name equals currentField without "*" are left out; names that are
                    // added have "*" and the Util.getDefaultValueAscii() text removed.
                    if (!currentField.Replace("*", "").Equals(Util.barPersonalizationForm.addGroupOrdering.Rows[i]["Name"]))
                    {
                        cboField.Items.Add(Util.barPersonalizationForm.addGroupOrdering.Rows[i]["Name"].ToString().Replace("*", "").Replace(Util.getDefaultValueAscii(), ""));
                    }
                }
            }
            else
            {
                for (int i = 0; i < Util.barPersonalizationForm.addFieldOrdering.Rows.Count; i++)
                {
                    if (!currentField.Replace("*", "").Equals(Util.barPersonalizationForm.addFieldOrdering.Rows[i]["Name"]))
                    {
                        cboField.Items.Add(Util.barPersonalizationForm.addFieldOrdering.Rows[i]["Name"].ToString().Replace("*", "").Replace(Util.getDefaultValueAscii(), ""));
                    }
                }
            }
            // Preselects the first target only when there is one.
            if (cboField.Items.Count > 0)
            {
                cboField.SelectedIndex = 0;
            }
        }
    }
}
