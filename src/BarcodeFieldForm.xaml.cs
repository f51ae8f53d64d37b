/*
 * Builds a dialog that adds a barcode type or a barcode component. ShowData parses a JSON field
 * description (a built-in default when json is empty) into an Action and passes each field to
 * addField, which fills cboField and cboType. The caller must set type, and for components parent,
 * before ShowData runs, because addField calls type.Equals. Window_Loaded sends action 19 and sets
 * isNeedConfirm, so Window_Closing asks before a user close. The toolbar buttons and the error
 * path clear isNeedConfirm and close without asking, and Generate then sends the new item as
 * action 13 or 16.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Text;
using System.Windows.Controls;
using FlexiDesktop.Beans.Parser;
using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using Newtonsoft.Json;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for BarcodeFieldForm.xaml
    /// </summary>
    public partial class BarcodeFieldForm : Window
    {
        /// <summary>
        /// JSON text that ShowData parses; when it is null or empty, ShowData stores the built-in
        /// default here first.
        /// </summary>
        public string json;
        /// <summary>
        /// While true, Window_Closing asks for confirmation; Window_Loaded sets it, and the button
        /// and error paths clear it before they call Close.
        /// </summary>
        public bool isNeedConfirm;
        /// <summary>
        /// Compared with "BarcodeType" and "BarcodeComponent"; it picks the cboField source, the
        /// cboType default index, the action number and whether 'parent' is sent.
        /// </summary>
        public string type;

        //komponen
        public string parent;

        public BarcodeFieldForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles one field description and ignores n. Only a "textfield" with prompt "position",
        /// a "combo", or a field named "parent" changes the window; any other field has no effect.
        /// </summary>
        public void addField(int n, DFFProperty data, BarcodeRef[] listFieldName)
        {
            if (data.type.Equals("textfield", StringComparison.OrdinalIgnoreCase))
            {
                if (data.prompt.Equals("position", StringComparison.OrdinalIgnoreCase))
                {
                    // A barcode type can be placed against every reference name, while a component
                    // can only use the valid_reference entries of the reference whose name equals
                    // parent.
                    if(type.Equals("BarcodeType"))
                    {
                        for(int i = 0; i < listFieldName.Length; i++)
                        {
                            cboField.Items.Add(listFieldName[i].name);
                        }
                    }
                    else
                    {
                        //find valid validnames
                        for(int i = 0; i < listFieldName.Length; i++)
                        {
                            // Every matching reference is scanned, so if two references share the
                            // parent name, both lists are added and duplicates can appear.
                            if(listFieldName[i].name.Equals(parent))
                            {
                                if(listFieldName[i].valid_reference != null)
                                {
                                    for (int j = 0; j < listFieldName[i].valid_reference.Count; j++)
                                    {
                                        cboField.Items.Add(listFieldName[i].valid_reference[j]);
                                    }
                                }
                            }
                        }
                    }

                    // Preselects the first target; an empty list leaves cboField with no
                    // selection.
                    if (cboField.Items.Count > 0)
                    {
                        cboField.SelectedIndex = 0;
                    }
                }

            }
            else if (data.type.Equals("combo", StringComparison.OrdinalIgnoreCase))
            {
                for (int j = 0; j < data.options.Count; j++)
                {
                    // Spaces are stripped from each option, so "A B" is listed as "AB".
                    cboType.Items.Add(data.options[j].Replace(" ", ""));
                }
                // A type defaults to the first option and a component to the second.
                if(type.Equals("BarcodeType"))
                {
                    cboType.SelectedIndex = 0;
                }
                else
                {
                    cboType.SelectedIndex = 1;
                }
            }

            if(data.name.Equals("parent"))
            {
                txtParent.IsReadOnly = true;
                // A null parent shows as empty text.
                txtParent.Text = parent ?? "";
            }
        }

        public void ShowData()
        {
            if (string.IsNullOrEmpty(json))
            {
                json = "{ 'content' : { 'content' : { 'fields' : [\r\n" +
                    "                {'name':'nameTxtFieldBean','prompt':'Name','type':'text','lovstatement':'','listvalue':[''],'value':''},\r\n" +
                    "                {'name':'newFieldBeanType','prompt':'Field Bean Type','type':'list','lovstatement':'','listvalue':['Text,LOV,DFF'],'value':'Text'},\r\n" +
                    "                {'name':'newFieldPosition','prompt':'Position','type':'text','lovstatement':'','listvalue':[''],'value':''},\r\n" +
                    "                {'name':'generateBtn','prompt':'Generate','type':'button','lovstatement':'','listvalue':[''],'value':''},\r\n" +
                    "                {'name':'cancelGenerate','prompt':'Cancel','type':'button','lovstatement':'','listvalue':[''],'value':''}],\r\n" +
                    "                'validnames':['RFID.Device,RFID.LPN']\r\n" +
                    "                }}}";
            }
            try
            {
                // Dispatcher.Invoke runs the parsing and UI updates on the window's thread, and
                // exceptions thrown inside it reach the catch below.
                Dispatcher.Invoke(() =>
                {
                    // Text before the first brace is dropped so that a prefix does not break
                    // deserialization; when there is no brace at all, Substring gets -1, throws,
                    // and the catch handles it.
                    if(json[0] != '{')
                    {
                        json = json.Substring(json.IndexOf("{"));
                    }
                    FlexiDesktop.Beans.Parser.Action res = JsonConvert.DeserializeObject<FlexiDesktop.Beans.Parser.Action>(json);
                    for (int i = 0; i < res.content.content.fields.Length; i++)
                    {
                        // Fields are numbered from 1, and the same barcode_ref list goes with
                        // every field.
                        addField(i + 1, res.content.content.fields[i], res.content.content.barcode_ref);
                    }
                    txtName.Focus();
                });
            }

            catch (Exception ex)
            {
                Util.ShowDialog("Error", "Unexpected error " + ex.Message, "Message", null);
                LogUtil.error(ex.Message);

                // Confirmation is turned off so that closing after an error does not prompt, and
                // the shared reference is cleared.
                isNeedConfirm = false;
                Util.barcodeFieldForm.Close();
                Util.barcodeFieldForm = null;
            }
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            switch (((Button)e.Source).Name)
            {
                case "tbtnGenerate":
                    if (String.IsNullOrEmpty(txtName.Text))
                    {
                        Util.ShowDialog("Message", "Please fill name", "Message", null);
                        txtName.Focus();

                        return;
                    }

                    // A name is rejected if it is already a position target or if "*" plus the
                    // name is in the personalization form's listNewFields.
                    if (cboField.Items.Contains(txtName.Text) || Util.personalizationForm.listNewFields.Contains("*" + txtName.Text))
                    {
                        Util.ShowDialog("Message", "Field name already exists", "Message", null);
                        cboField.Focus();

                        return;
                    }

                    if (type.Equals("BarcodeType"))
                    {
                        // Action 13 creates a barcode type and action 16 creates a barcode
                        // component, and only a component carries 'parent'. Each value goes in as
                        // an escaped JSON string, so a quote typed into a field stays in its value.
                        sb.Append("'action':13,'content':{");
                    }
                    else
                    {
                        sb.Append("'action':16,'content':{");
                    }
                    sb.Append("'name':" + JsonConvert.ToString(txtName.Text) + ",");
                    sb.Append("'type':" + JsonConvert.ToString(cboType.Text) + ",");
                    if (type.Equals("BarcodeComponent"))
                    {
                        sb.Append("'parent':" + JsonConvert.ToString(parent) + ",");
                    }
                    // The position is the two combo texts joined by a space, so position "P" and
                    // field "F" give "P F".
                    sb.Append("'position':" + JsonConvert.ToString(cboPosition.Text + " " + cboField.Text));
                    sb.Append("}");

                    break;
                case "tbtnCancel":
                    Util.barPersonalizationForm.isNewField = false;
                    break;
            }
            // Both buttons reach this point. The form closes without a prompt and the shared
            // reference is cleared before the message goes out; for Cancel, sb is still empty, so
            // an empty string is sent.
            isNeedConfirm = false;
            Util.barcodeFieldForm.Close();
            Util.barcodeFieldForm = null;
            NETKeyListener.sendStringPers(sb.ToString());
            sb = null;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With isNeedConfirm false, the window closes without asking. Confirming clears the
            // shared reference and isNewField, and declining sets e.Cancel to keep the window
            // open.
            if (isNeedConfirm)
            {
                if (Util.ShowDialog("Confirm", "All changes will be cancelled, are you sure want to exit?", "Confirm", null))
                {
                    Util.barcodeFieldForm = null;
                    Util.barPersonalizationForm.isNewField = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Action 19 is sent as soon as the form loads, before any input.
            NETKeyListener.sendStringPers("'action':19");
            isNeedConfirm = true;
            // Shows parent again here; txtParent gets null if parent was not set.
            txtParent.Text = parent;
            cboPosition.SelectedIndex = 0;
        }
    }
}
