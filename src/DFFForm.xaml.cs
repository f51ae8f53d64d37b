/*
 * Collects a new field definition from the user and passes it on as a message. ShowData parses a
 * JSON field list on the UI thread and hands each field to addField, which fills the field-name
 * and type combo boxes. Window_Loaded sends action 10 and sets isNeedConfirm. ToolbarButton_Click
 * either checks the name and sends an action 8 message, or cancels. Both paths clear isNeedConfirm
 * before closing the window shared through Util.dffForm, so Window_Closing asks nothing then.
 * Closing the window any other way while isNeedConfirm is set asks the user for confirmation
 * first.
 */
using FlexiDesktop.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Text;
using FlexiDesktop.Beans.Parser;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for DFFForm.xaml
    /// </summary>
    public partial class DFFForm : Window
    {
        /// <summary>
        /// JSON text of the field list. It may carry leading text before the first '{', which
        /// ShowData cuts off. When it is null or empty, ShowData puts a built-in list in its place.
        /// </summary>
        public string json;
        /// <summary>
        /// True from Window_Loaded until a toolbar button or a ShowData error closes the window;
        /// while it is true, Window_Closing asks before letting the window close.
        /// </summary>
        public bool isNeedConfirm = false;

        public DFFForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only two kinds of field change the form. A textfield whose prompt is "position" loads
        /// the names in listFieldName into cboField, and a combo loads its options into cboType. In
        /// both cases the first entry is then selected. Any other type is ignored. Items are
        /// appended to what the combo already holds, not put in its place.
        /// </summary>
        public void addField(int n, DFFProperty data, List<string> listFieldName)
        {
            if (data.type.Equals("textfield", StringComparison.OrdinalIgnoreCase))
            {
                if (data.prompt.Equals("position", StringComparison.OrdinalIgnoreCase))
                {
                    for (int i = 0; i < listFieldName.Count; i++)
                    {
                        cboField.Items.Add(listFieldName[i]);
                    }
                    // Select the first item in the list
                    cboField.SelectedIndex = 0;
                }
            }
            else if (data.type.Equals("combo", StringComparison.OrdinalIgnoreCase))
            {
                for (int i = 0; i < data.options.Count; i++)
                {
                    cboType.Items.Add(data.options[i]);
                }
                cboType.SelectedIndex = 0;
            }
        }   

        /// <summary>
        /// Parses json and fills the form. On any failure, such as JSON that does not match the
        /// expected shape or that contains no '{', it shows and logs the error, then closes and
        /// forgets the shared Util.dffForm window without the confirmation prompt.
        /// </summary>
        public void ShowData()
        {
            if (string.IsNullOrEmpty(json))
            {
                json = @"{ 'fields' : [
                {'name':'nameTxtFieldBean','prompt':'Name','type':'text','lovstatement':'','listvalue':[''],'value':''},
                {'name':'newFieldBeanType','prompt':'Field Bean Type','type':'list','lovstatement':'','listvalue':['Text,LOV,DFF'],'value':'Text'},
                {'name':'newFieldPosition','prompt':'Position','type':'text','lovstatement':'','listvalue':[''],'value':''},
                {'name':'generateBtn','prompt':'Generate','type':'button','lovstatement':'','listvalue':[''],'value':''},
                {'name':'cancelGenerate','prompt':'Cancel','type':'button','lovstatement':'','listvalue':[''],'value':''}],
                'validnames':['RFID.Device,RFID.LPN']
                }";
            }
            
            try
            {

                
                // Dispatcher.Invoke runs the parsing synchronously on the window's UI thread,
                // because addField touches controls; an exception thrown inside comes back out of
                // Invoke into the catch below.
                Dispatcher.Invoke(new System.Action(() => {                 
                    // Drops anything before the first brace, so "OK {..}" becomes "{..}"; with no
                    // brace at all, IndexOf gives -1 and Substring throws into the catch.
                    if (json[0] != '{')
                    {
                        json = json.Substring(json.IndexOf("{"));
                    }
                   
                    Beans.Parser.Action response = JsonConvert.DeserializeObject<Beans.Parser.Action>(json);
                    // Each field is passed with its 1-based position and with the list of valid
                    // names, which addField uses to fill cboField.
                    for (int i = 0; i < response.content.content.fields.Length; i++)
                    {
                      addField(i+1, response.content.content.fields[i], response.content.content.valid_names);
                    }

                    txtName.Focus();
                }));
                
                // Sets the wait cursor for the whole application; it stays until other code sets
                // Mouse.OverrideCursor again.
                Mouse.OverrideCursor = Cursors.Wait;
                
            }
            catch (Exception ex)
            {
                Util.ShowDialog("Error", "Unexpected error " + ex.Message, "Message");
                LogUtil.error(ex.Message);
                // Cleared first so the Close below does not raise the confirmation prompt in
                // Window_Closing.
                isNeedConfirm = false;
                Util.dffForm.Close();
                Util.dffForm = null;
            }
        }

        /// <summary>
        /// Handles both toolbar buttons by name. Generate leaves the window open when the name is
        /// missing or already taken. Otherwise both buttons end in the same steps: clear
        /// isNeedConfirm, close and forget the shared window, then send output.
        /// </summary>
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder output = new StringBuilder();
            switch (((Button)e.Source).Name)
            {
                case "tbtnGenerate":

                    if (string.IsNullOrEmpty(txtName.Text))
                    {
                        Util.ShowDialog("Message", "Please fill name", "Message");
                        txtName.Focus();
                        return;
                    }    
                    else
                    {
                        
                        // A name is taken when it is already one of the listed fields, or when it
                        // appears with a '*' in front among the personalization form's new fields;
                        // "Qty" clashes with a stored "*Qty".
                        if (cboField.Items.Contains(txtName.Text) || Util.personalizationForm.listNewFields.Contains("*" + txtName.Text))
                        {
                            Util.ShowDialog("Message", "Field name already exists", "Message");
                            cboField.Focus();
                            return;
                        }    
                        else
                        {
                            // Builds the body of an action 8 message, the values written as JSON
                            // strings. For name "Qty", type "Text", position "After" and field
                            // "Lot" it gives
                            // 'action':8,'content':{'name':"Qty",'type':"Text",'position':"After
                            // Lot"}.
                            output.Append("'action':8,'content':{");
                            output.Append("'name':" + JsonConvert.ToString(txtName.Text) + ",");
                            output.Append("'type':" + JsonConvert.ToString(cboType.Text) + ",");
                            output.Append("'position':" + JsonConvert.ToString(cboPosition.Text + " " + cboField.Text));
                            output.Append("}");
                        }    
                    }

                    break;
                case "tbtnCancel":
                    // Tells the personalization form that no new field is being added.
                    Util.personalizationForm.isNewField = false;

                    break;
            }

            // Cleared before Close so Window_Closing lets the window go without asking.
            isNeedConfirm = false;
            
            Util.dffForm.Close();
            Util.dffForm = null;

            // Sent only after the window is closed. After Cancel, output is still empty, so an
            // empty string is sent.
            Event.NETKeyListener.sendStringPers(output.ToString());
            output = null;
        }

        /// <summary>
        /// Asks only while isNeedConfirm is still set, that is, when the window is closed without a
        /// toolbar button. Yes forgets the shared window and clears isNewField, as Cancel does. No
        /// cancels the close and keeps the form open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {          
            
            if (isNeedConfirm)
            {
                if (Util.ShowDialog("Confirm", "All changes will be cancelled, are you sure want to exit?", "Confirm"))
                {
                    Util.dffForm = null;
                    Util.personalizationForm.isNewField = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sends action 10 once the window is shown. From then on, closing the window needs
            // confirmation. The first position option is selected by default.
            Event.NETKeyListener.sendStringPers("'action':10");
            isNeedConfirm = true;
            cboPosition.SelectedIndex = 0;            
        }
    }
}
