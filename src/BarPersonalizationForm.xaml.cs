/*
 * Edits personalization settings in two DevExpress property grids: propertyGrid2 lists category
 * properties from the Action JSON, and fieldPropertyGrid2 shows the child fields of the category
 * selected there. ShowData fills headerModel and detailModel, whose value and attribute
 * dictionaries share "category^label" keys. It also fills listProperty, which turns those keys
 * into host property ids. Cell edits go through the CellValueChanged handlers into
 * listFieldChanged and out through NETKeyListener.sendStringPers, while toolbar buttons, menu
 * items and function keys send other action codes and close via CloseObject.
 * isActiveInPropertyDefinitions picks the grid most methods act on, and Window_Loaded must run
 * first because it creates the collections the rest reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Mvvm.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.PropertyGrid;
using FlexiDesktop.Beans.Parser;
using FlexiDesktop.Controls;
using FlexiDesktop.Event;
using FlexiDesktop.Personalization;
using FlexiDesktop.Utils;
using Action = FlexiDesktop.Beans.Parser.Action;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using Popup = System.Windows.Controls.Primitives.Popup;
using PropertyAttributes = FlexiDesktop.Personalization.PropertyAttributes;

namespace FlexiDesktop
{
    public partial class BarPersonalizationForm : Window
    {
        public string currentLevel;
        /// <summary>
        /// Raw JSON of the personalization page. When it is set before loading, Window_Loaded shows
        /// it at once; when it is empty, Window_Loaded sends action 12 instead, and ShowData reads
        /// the JSON from a fixed file path and deserializes it into action itself.
        /// </summary>
        public string json;
        /// <summary>
        /// Pending edits, keyed by the host property id from listProperty and holding the new value
        /// as text. Every writer calls Get first and then either sets or adds, because Add on a
        /// NameValueCollection would append a second comma-joined value under an existing key.
        /// ChangePersMode, EnableExpressScanning and SaveData serialize it in insertion order.
        /// </summary>
        public NameValueCollection listFieldChanged;
        /// <summary>
        /// Maps each grid key "category^label", with '*' removed, to the property id the host
        /// knows; ShowData clears and rebuilds it, and the lookups for edits, revert and default
        /// values all go through it.
        /// </summary>
        public NameValueCollection listProperty;
        /// <summary>
        /// Keys name fields that open the LovForm picker: Tab or Return on such a field, or a cell
        /// edit while isActivateLov is set, leads to ActivateLovField. SaveData also requires
        /// values for keys containing "Application" or "Title" when hasDff is set.
        /// </summary>
        public NameValueCollection listLovField;
        /// <summary>
        /// Child Field arrays of each page category, keyed by category id with '*' removed;
        /// propertyGrid_SelectionChanged rebuilds the detail grid from the entry of the selected
        /// category.
        /// </summary>
        public Dictionary<string, Field[]> listComponent;
        /// <summary>
        /// True while the header grid is focused or has a selection, false after the detail grid
        /// gains focus or the header grid loses it. ActivateLovField, setDefaultValue, the context
        /// menu, F1 and the Tab/Return handling choose headerModel or detailModel from it.
        /// </summary>
        private bool isActiveInPropertyDefinitions;
        public bool isNeedCancel;
        /// <summary>
        /// Results of the picker: after LovForm closes, ActivateLovField reads lovValueLevel for
        /// the header grid and lovValueDFF for the detail grid.
        /// </summary>
        public string lovValueLevel;
        public string lovValueDFF;
        public bool isNewField;
        public string dffAppId;
        public string dffTitleId;
        public NameValueCollection listDffField;
        public bool hasDff;
        /// <summary>
        /// Set by Tab or Return on a field listed in listLovField; the next cell edit clears it and
        /// opens the picker once.
        /// </summary>
        public bool isActivateLov;
        /// <summary>
        /// Set by Tab or Return on other fields. While it is set, the cell-changed handlers send
        /// the value even for Editor or lov rows, and the selection handlers move focus to the
        /// stored next row and clear it.
        /// </summary>
        public bool isMoveNext;
        public ArrayList listNewFields;
        public ArrayList listFieldName;
        /// <summary>
        /// Key "category^label" of the selected row, or empty when a non-field row is selected in
        /// the detail grid; revert, copy, delete and setDefaultValue all act on it.
        /// </summary>
        public string currentProperty;
        public string currentPropertyCategory;
        /// <summary>
        /// Row that focus should move to after an edit, set by the CellValueChanged handlers from
        /// the row after the edited one; Tab and Return do nothing until it has a category.
        /// </summary>
        private string currentCursorField;
        private string currentCursorFieldCategory;
        /// <summary>
        /// Category whose fields the detail grid shows. ShowData sets it to empty, so the first
        /// header selection always differs and triggers a rebuild; new components and deletes made
        /// from the header grid use it as the parent name.
        /// </summary>
        public string currentParent;
        /// <summary>
        /// One row per detail field added by ShowData, holding category text, field category and
        /// tab count.
        /// </summary>
        public DataTable listAllProperty;
        /// <summary>
        /// One row per distinct field category in first-seen order, with a 1-based Order, the full
        /// category text and an IsCustom flag; addGroupOrdering holds the same for header
        /// categories.
        /// </summary>
        public DataTable addFieldOrdering;
        public DataTable addGroupOrdering;
        public DataTable category;
        public bool isOfflineMode;
        public Action action;
        public bool isLevelChanged;
        public bool isReload;
        public string lastValue;
        /// <summary>
        /// headerModel holds the header grid's values and attributes, detailModel the detail
        /// grid's; each gets a new instance when ShowData runs, and detailModel again whenever
        /// another category is loaded.
        /// </summary>
        public PersonalizationModel headerModel;
        public PersonalizationModel detailModel;
        /// <summary>
        /// MemoEdit currently open in a grid cell, set by propertyGrid_ShownEditor and cleared by
        /// propertyGrid_HiddenEditor; Window_Activated reopens its popup while it is set.
        /// </summary>
        private MemoEdit memoEdit;

        public BarPersonalizationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised only through OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Opens the LovForm picker for the selected row when its key, built from the row's
        /// category, '^' and its path, is listed in listLovField. For keys containing "Value" it
        /// first sends the level and value. After the modal picker closes, the header branch writes
        /// lovValueLevel into the second header variable unless the level is Site, and the other
        /// branch stores lovValueDFF under the key and updates listFieldChanged only where an entry
        /// already exists.
        /// </summary>
        public void ActivateLovField()
        {
            var field = string.Empty;

            if (isActiveInPropertyDefinitions)
            {
                // The header category can carry leading backspaces from ShowData and is used as is
                // here, while the detail category below has tabs and '*' removed.
                if (propertyGrid2.SelectedPropertyPath != null)
                    field = headerModel.Attributes[propertyGrid2.SelectedPropertyPath].Category + "^" + propertyGrid2.SelectedPropertyPath.Replace("*", "");
            }
            else
            {
                if (fieldPropertyGrid2.SelectedPropertyPath != null)
                    field = detailModel.Attributes[fieldPropertyGrid2.SelectedPropertyPath].Category.Replace("\t", "").Replace("*", "") + "^" + fieldPropertyGrid2.SelectedPropertyPath.Replace("*", "");
            }

            if (!string.IsNullOrEmpty(field) && listLovField.Get(field) != null)
            {
                // Contains checks anywhere in the key, so any field whose category or label
                // includes "Value" takes this path.
                if (field.Contains("Value"))
                {
                    var level = string.Empty;

                    // The level and value are the first two header variables, as in SaveData.
                    // Any level other than Responsibility, Organization or User is treated as
                    // Site. For Site, no level and value message (action 2) is sent before the
                    // picker opens.
                    switch (headerModel.Variables[headerModel.Variables.ElementAt(0).Key].ToString())
                    {
                        case "Responsibility":
                            level = "Responsibility";
                            break;
                        case "Organization":
                            level = "Organization";
                            break;
                        case "User":
                            level = "User";
                            break;
                        default:
                            level = "Site";
                            break;
                    }

                    if (!level.Equals("Site"))
                    {
                        // JsonConvert.ToString quotes and escapes the value, so a value of ab"c
                        // goes out as "ab\"c" inside the content object, while the level is placed
                        // in single quotes.
                        NETKeyListener.sendStringPers("'action':2, 'content':{'level':'" + level + "','value':" + JsonConvert.ToString(headerModel.Variables[headerModel.Variables.ElementAt(1).Key] + "") + "}");
                    }
                }

                // A new picker replaces whatever Util.lovForm held on every call.
                Util.lovForm = new LovForm();
                Util.lovForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                // Equals compares the stored object with the string, so only a level stored as
                // exactly "Site" leaves the picker without a level.
                if (!headerModel.Variables[headerModel.Variables.ElementAt(0).Key].Equals("Site"))
                {
                    Util.lovForm.level = headerModel.Variables[headerModel.Variables.ElementAt(0).Key].ToString();
                }

                // ShowDialog blocks until the picker closes, so lovValueLevel and lovValueDFF are
                // read only after it returns.
                Util.lovForm.ShowDialog();

                if (isActiveInPropertyDefinitions)
                {
                    if (!headerModel.Variables[headerModel.Variables.ElementAt(0).Key].Equals("Site"))
                    {
                        headerModel.Variables[headerModel.Variables.ElementAt(1).Key] = lovValueLevel;
                    }
                }
                else
                {
                    headerModel.Variables[field] = lovValueDFF;

                    // Only a change already recorded for this field is updated; a pick without an
                    // earlier edit adds nothing to listFieldChanged.
                    if (listFieldChanged != null)
                    {
                        if (listFieldChanged.Get(listProperty[field]) != null)
                        {
                            listFieldChanged[listProperty[field]] = lovValueDFF + string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a "@{CHG_OFFLINE," or "@{CHG_ONLINE," message holding Level, Value and every
        /// pending change whose key lacks OfflineModeFlag. Example with Level User, Value 42 and
        /// changes A=1, B=2: "@{CHG_ONLINE,User,42,A", field delimiter, "1", row delimiter, "B",
        /// field delimiter, "2", end marker, with the delimiters and marker taken from Util. It
        /// goes through sendString rather than sendStringPers.
        /// </summary>
        private void ChangePersMode(bool isOffline)
        {
            var builder = new StringBuilder();

            if (isOffline)
            {
                builder.Append("@{CHG_OFFLINE,");
            }
            else
            {
                builder.Append("@{CHG_ONLINE,");
            }

            // Reads the variables named "Level" and "Value" directly, whereas ActivateLovField and
            // SaveData take the first two header variables by position.
            builder.Append(headerModel.Variables["Level"]).Append(",").Append(headerModel.Variables["Value"]).Append(",");

            for (var x = 0; x < listFieldChanged.Count; x++)
            {
                if (!listFieldChanged.GetKey(x).Contains("OfflineModeFlag"))
                {
                    // The row delimiter follows every pair except the one at the last index.
                    if (x == listFieldChanged.Count - 1)
                    {
                        // '*' is removed from keys before sending.
                        builder.Append(listFieldChanged.GetKey(x).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[x]);
                    }
                    else
                    {
                        builder.Append(listFieldChanged.GetKey(x).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[x]).Append(Util.getDelimiterRowPers());
                    }
                }
            }

            builder.Append(Util.getEndAsciiPers());

            NETKeyListener.sendString(builder.ToString());

            builder = null;
        }

        /// <summary>
        /// Resets the form's state: it clears and drops the change, property, LOV, new-field and
        /// name lists and the property and field-ordering tables, closes the window held in
        /// Util.barPersonalizationForm and clears that reference. Afterwards, handlers that check
        /// listFieldChanged for null stop recording edits.
        /// </summary>
        private void CloseObject()
        {
            isNeedCancel = false;

            if (listProperty != null)
            {
                listProperty.Clear();
            }

            listProperty = null;

            if (listFieldChanged != null)
            {
                listFieldChanged.Clear();
            }

            listFieldChanged = null;

            if (listLovField != null)
            {
                listLovField.Clear();
            }

            listLovField = null;

            if (listNewFields != null)
            {
                listNewFields.Clear();
            }

            listNewFields = null;

            // Util.barPersonalizationForm may be this window; Close runs before the reference is
            // cleared below, and Window_Closing does not cancel it.
            if (Util.barPersonalizationForm != null) Util.barPersonalizationForm.Close();

            if (listAllProperty != null)
            {
                listAllProperty.Clear();
            }

            listAllProperty = null;

            if (addFieldOrdering != null)
            {
                addFieldOrdering.Clear();
            }

            addFieldOrdering = null;

            if (listFieldName != null)
            {
                listFieldName.Clear();
            }

            listFieldName = null;
            Util.barPersonalizationForm = null;
        }

        /// <summary>
        /// Builds the same Level, Value and change list as ChangePersMode, headed "@{REFRESH,"
        /// instead, and sends it with sendString. fieldPropertyGrid_CellValueChanged calls it when
        /// the edited key contains "Show Express Scan Properties".
        /// </summary>
        private void EnableExpressScanning(string value)
        {
            var pers = new StringBuilder();

            pers.Append("@{REFRESH,");
            pers.Append(headerModel.Variables["Level"]).Append(",").Append(headerModel.Variables["Value"]).Append(",");

            for (var x = 0; x < listFieldChanged.Count; x++)
            {
                if (!listFieldChanged.GetKey(x).Contains("OfflineModeFlag"))
                {
                    if (x == listFieldChanged.Count - 1)
                    {
                        pers.Append(listFieldChanged.GetKey(x).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[x]);
                    }
                    else
                    {
                        pers.Append(listFieldChanged.GetKey(x).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[x]).Append(Util.getDelimiterRowPers());
                    }
                }
            }

            pers.Append(Util.getEndAsciiPers());

            NETKeyListener.sendString(pers.ToString());

            pers = null;
        }

        /// <summary>
        /// Marks the detail grid as the active one.
        /// </summary>
        private void fieldPropertyGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            isActiveInPropertyDefinitions = false;
        }

        /// <summary>
        /// Handles an edit in the detail grid. It normalizes the row path into a model key, records
        /// the new text in listFieldChanged under the host id, opens the picker if one is pending
        /// and stars the row's display name. For rows other than Editor or lov, or while isMoveNext
        /// is set, it stores the value, sends action 6 and moves focus to the next row. Any
        /// exception is caught and discarded, which ends the handler with whatever steps ran before
        /// it.
        /// </summary>
        private void fieldPropertyGrid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                // The grid path is stripped of '<', '>', '*' and backspaces so it matches the
                // "category^label" keys; a path of "Scan^Timeout*" becomes "Scan^Timeout".
                var key = (e.Row.FullPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");

                // Rows without an attribute entry, such as category rows, skip all work.
                if (detailModel.Attributes.ContainsKey(key))
                {
                    if (listFieldChanged != null)
                    {
                        // The Get check chooses between replacing a recorded change and adding the
                        // first one, so each host id keeps a single value.
                        if (listFieldChanged.Get(listProperty[key]) != null)
                        {
                            // A null new value is stored as an empty string, as everywhere in this
                            // form.
                            listFieldChanged[listProperty[key]] = ((e.NewValue)?.ToString()) + string.Empty;
                        }
                        else
                        {
                            listFieldChanged.Add(listProperty[key] + string.Empty, ((e.NewValue)?.ToString()) + string.Empty);
                        }

                        if (isActivateLov)
                        {
                            isActivateLov = false;
                            ActivateLovField();
                        }
                    }

                    // Index was set by ShowData or the category rebuild; -1 or a value past the
                    // grid's definitions skips the marking and sending.
                    var index = detailModel.Attributes[key].Index;

                    if (index != -1 && index <= fieldPropertyGrid2.PropertyDefinitions.Count - 1)
                    {
                        // Old '*' and backspaces are removed before one '*' is appended, so
                        // repeated edits leave "Timeout*" rather than "Timeout**".
                        detailModel.Attributes[key].DisplayName = detailModel.Attributes[key].DisplayName.Replace("*", "").Replace("\b", "") + "*";

                        // Editor and lov rows are sent only when Tab or Return has set isMoveNext;
                        // other types are sent on every change.
                        if ((!(detailModel.Attributes[key].Type ?? "").Equals("Editor") && !(detailModel.Attributes[key].Type ?? "").Equals("lov")) || isMoveNext)
                        {
                            // JObject.ToString gives indented text: a '{' line, a line such as
                            // "value": "5", and a '}' line; dropping the first and last character
                            // leaves the quoted pair, which is spliced after property_name. Going
                            // through JObject escapes quotes and backslashes in the value.
                            var newValue = new JObject(new JProperty("value", (((e.NewValue)?.ToString()) + string.Empty))).ToString()
                                .Substring(1);
                            newValue = newValue.Substring(0, newValue.Length - 1);

                            // The model keeps the text form of the value, even for rows that
                            // ShowData filled with a checked flag.
                            detailModel.Variables[key] = ((e.NewValue)?.ToString()) + string.Empty;

                            NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + detailModel.Attributes[key].ID + "'," + newValue + "}");

                            // The next row is found by position in the attribute dictionary's
                            // insertion order, and its key is split on '^' into category and
                            // field. The last row has no next row, so focus stays on it.
                            if (index + 1 < detailModel.Attributes.Count)
                            {
                                var keySplit = detailModel.Attributes.ElementAt(index + 1).Key.Split('^');

                                // The stored target has '*' removed, matching the normalized key
                                // that fieldPropertyGrid_SelectionChanged compares it with.
                                currentCursorField = keySplit[1].Replace("*", "");
                                currentCursorFieldCategory = keySplit[0].Replace("*", "");

                                // SetFocusOnProperty changes the selection, which raises
                                // fieldPropertyGrid_SelectionChanged while the target is stored.
                                SetFocusOnProperty(ref fieldPropertyGrid2, currentCursorField, currentCursorFieldCategory, index + 1);
                            }
                        }
                    }

                    // lastValue keeps the last edited text; fieldPropertyGrid_SelectionChanged
                    // clears it when another detail row is selected.
                    lastValue = ((e.NewValue)?.ToString()) + string.Empty;

                    if (key.Contains("Show Express Scan Properties"))
                    {
                        EnableExpressScanning(((e.NewValue)?.ToString()) + string.Empty);
                    }

                    detailModel.SelectedObj.Refresh();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Follows the detail grid's selection. A field row becomes currentProperty with its
        /// category and updates the caption; a row that is not a field clears currentProperty and
        /// stores its normalized path as the category. When isMoveNext is set and a row other than
        /// the target got selected, focus goes back to the target and the flag is cleared first, so
        /// the selection change raised by that call does not repeat it.
        /// </summary>
        private void fieldPropertyGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var key = (fieldPropertyGrid2.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
            if (detailModel.Attributes.ContainsKey(key))
            {
                if (fieldPropertyGrid2.SelectedPropertyPath != null)
                {
                    if (!string.IsNullOrEmpty(currentProperty))
                    {
                        // Clearing needs the detail grid to be active; a selection change while
                        // the header grid is active leaves lastValue as it is.
                        if (!currentProperty.Equals(key) && !isActiveInPropertyDefinitions)
                        { 
                            lastValue = "";
                        }
                    }

                    currentProperty = key;
                    // The caption shows the full "category^label" key.
                    fieldDetailsLabel.Text = "Field Details > " + key;
                    currentPropertyCategory = detailModel.Attributes[key].Category.Replace("*", "").Replace("\b", "");
                }

                if (!string.IsNullOrEmpty(currentCursorField))
                {
                    if (!key.Equals(currentCursorField))
                    {
                        if (isMoveNext)
                        {
                            isMoveNext = false;
                            SetFocusOnProperty(ref fieldPropertyGrid2, currentCursorField, currentCursorFieldCategory, detailModel.Attributes[key].Index);
                        }
                    }
                }
            }
            else
            {
                currentProperty = string.Empty;
                currentPropertyCategory = key;
            }
        }

        /// <summary>
        /// Runs the context-menu command named by the clicked item's header: Delete, Copy Field
        /// Name or Move Field; other headers do nothing. With the header grid active it works on
        /// currentParent, otherwise on currentPropertyCategory.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var name = string.Empty;

            if (!string.IsNullOrEmpty(currentProperty))
            {
                // A '^' in position 0 or absent leaves the whole property name. Otherwise name is
                // the part before the first '^'.
                if (currentProperty.IndexOf("^") > 0)
                {
                    name = currentProperty.Substring(0, currentProperty.IndexOf("^"));
                }
                else
                {
                    name = currentProperty;
                }
            }
            else
            {
                currentProperty = "";
            }

            switch (((MenuItem)e.Source).Header as string)
            {
                case "Delete":
                    if (isActiveInPropertyDefinitions)
                    {
                        // Delete sends action 15 with the header category or action 18 with the
                        // detail category, then hides the global form instead of closing it.
                        NETKeyListener.sendStringPers("'action':15, 'content':{'name':'" + currentParent.Replace("*", "") + "'}");
                    }
                    else
                    {
                        NETKeyListener.sendStringPers("'action':18, 'content':{'name':'" + currentPropertyCategory.Replace("*", "") + "'}");
                    }

                    // ArrayList.Remove does nothing when the name is absent, and name is empty
                    // when no row is selected.
                    listNewFields.Remove(name);
                    isNewField = true;

                    Util.isNeedCloseBarPers = true;
                    Util.barPersonalizationForm.isNeedCancel = false;
                    Util.barPersonalizationForm.Hide();
                    break;
                case "Copy Field Name":
                    // Copies the full key with '*' removed, for example "Scan^Timeout".
                    Clipboard.SetText(currentProperty.Replace("*", ""));
                    break;
                case "Move Field":
                    // MoveBarcodeForm gets the header category as a BarcodeType or the detail
                    // category as a BarcodeComponent and runs modally.
                    var moveBarcodeForm = new MoveBarcodeForm();
                    moveBarcodeForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                    if (isActiveInPropertyDefinitions)
                    {
                        moveBarcodeForm.currentField = currentParent.Replace("*", "");
                        moveBarcodeForm.type = "BarcodeType";
                    }
                    else
                    {
                        moveBarcodeForm.currentField = Util.barPersonalizationForm.currentPropertyCategory.Replace("*", "");
                        moveBarcodeForm.type = "BarcodeComponent";
                    }

                    moveBarcodeForm.ShowDialog();
                    break;
            }
        }

        /// <summary>
        /// Opens BarcodeFieldForm for a new barcode type, or for a component under currentParent.
        /// The form opens only while Util.barcodeFieldForm is null, so a request while one exists
        /// just sets isNewField.
        /// </summary>
        private void mnuNewBarcodeType_Click(object sender, RoutedEventArgs e)
        {
            switch (((MenuItem) e.Source).Header as string)
            {
                case "Barcode Type":
                    isNewField = true;

                    if (Util.barcodeFieldForm == null)
                    {
                        Util.barcodeFieldForm = new BarcodeFieldForm();
                        Util.barcodeFieldForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        Util.barcodeFieldForm.type = "BarcodeType";
                        Util.barcodeFieldForm.ShowDialog();
                    }

                    break;
                case "Barcode Component":
                    isNewField = true;

                    if (Util.barcodeFieldForm == null)
                    {
                        Util.barcodeFieldForm = new BarcodeFieldForm();
                        Util.barcodeFieldForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        Util.barcodeFieldForm.type = "BarcodeComponent";
                        Util.barcodeFieldForm.parent = currentParent;
                        Util.barcodeFieldForm.ShowDialog();
                    }

                    break;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Marks the header grid as the active one.
        /// </summary>
        private void propertyGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            isActiveInPropertyDefinitions = true;
        }

        /// <summary>
        /// Handles an edit in the header grid the way fieldPropertyGrid_CellValueChanged does for
        /// fields, with three differences: a pending picker opens only when the level is not Site,
        /// only Editor rows wait for isMoveNext, and the next row comes from the grid's own
        /// definition list. Exceptions end the handler silently.
        /// </summary>
        private void propertyGrid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                var key = (e.Row.FullPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                var category = headerModel.Attributes[key].Category.Replace("\b", "");

                if (listFieldChanged != null)
                {
                    if (listFieldChanged.Get(listProperty[key]) != null)
                    {
                        listFieldChanged[listProperty[key]] = ((e.NewValue)?.ToString()) + string.Empty;
                    }
                    else
                    {
                        listFieldChanged.Add(listProperty[key] + string.Empty, ((e.NewValue)?.ToString()) + string.Empty);
                    }
                }

                if (isActivateLov)
                {
                    // At level Site isActivateLov stays set, so the picker can open on a later
                    // header edit once the level is no longer Site.
                    if (!headerModel.Variables[headerModel.Variables.ElementAt(0).Key].Equals("Site"))
                    {
                        isActivateLov = false;
                        ActivateLovField();
                    }
                }

                var index = headerModel.Attributes[key].Index;

                if (index != -1 && index <= propertyGrid2.PropertyDefinitions.Count - 1)
                {
                    headerModel.Attributes[key].DisplayName = headerModel.Attributes[key].DisplayName.Replace("*", "").Replace("\b", "") + "*";

                    // Unlike the detail grid, lov rows here are sent on every change.
                    if (!(headerModel.Attributes[key].Type ?? "").Equals("Editor") || isMoveNext)
                    {
                        var newValue = new JObject(new JProperty("value", (((e.NewValue)?.ToString()) + string.Empty))).ToString()
                            .Substring(1);
                        newValue = newValue.Substring(0, newValue.Length - 1);
                        headerModel.Variables[key] = ((e.NewValue)?.ToString()) + string.Empty;

                        NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + headerModel.Attributes[key].ID + "'," + newValue + "}");

                        // The next row comes from the grid's definition list at index + 1. The
                        // last row has no next row, so focus stays on it.
                        if (index + 1 < propertyGrid2.PropertyDefinitions.Count)
                        {
                            var nextDefinition = propertyGrid2.PropertyDefinitions[index + 1];

                            currentCursorField = nextDefinition.Path;
                            // The next row's path loses '*' to find its attribute, whose category
                            // keeps any leading backspaces.
                            currentCursorFieldCategory = headerModel.Attributes[nextDefinition.Path.Replace("*", "")].Category;

                            SetFocusOnProperty(ref propertyGrid2, currentCursorField, currentCursorFieldCategory, index + 1);
                        }
                    }
                }

                lastValue = ((e.NewValue)?.ToString()) + string.Empty;
                headerModel.SelectedObj.Refresh();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Follows the header grid's selection and rebuilds the detail grid when the selected row
        /// belongs to another category or is a category row itself. It stores the row in
        /// currentProperty and currentParent and honors a pending move-next. For the rebuild, each
        /// field of that category in listComponent with a null label is taken as a group, and each
        /// of its children becomes one detail row keyed "group^label".
        /// </summary>
        private void propertyGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            isReload = false;
            var isNeedReload = false;

            if (propertyGrid2.SelectedPropertyPath != null && headerModel != null)
            {
                isActiveInPropertyDefinitions = true;
                var key = (propertyGrid2.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");

                if (headerModel.Attributes.ContainsKey(key))
                {
                    currentProperty = key;
                    currentPropertyCategory = headerModel.Attributes[key].Category.Replace("*", "").Replace("\b", "");

                    // Example: moving from one Scan row to another Scan row keeps the detail grid;
                    // moving to a Print row rebuilds it.
                    if (!currentParent.Equals(currentPropertyCategory))
                    {
                        isNeedReload = true;
                        currentParent = currentPropertyCategory;
                    }
                    else
                    {
                        currentParent = currentPropertyCategory;
                    }

                    // Here the refocus happens when the selected row is the target itself, the
                    // reverse of the detail grid's check.
                    if (!string.IsNullOrEmpty(currentCursorField) && key.Equals(currentCursorField) && isMoveNext)
                    {
                        isMoveNext = false;
                        SetFocusOnProperty(ref propertyGrid2, currentCursorField, currentCursorFieldCategory, headerModel.Attributes[currentProperty].Index);
                    }
                }
                else
                {
                    currentPropertyCategory = key;
                    currentParent = currentPropertyCategory;
                    isNeedReload = true;
                }

                if (isNeedReload)
                {
                    // The fields come from the array ShowData stored for this category id.
                    var fields = listComponent[currentPropertyCategory];

                    // The grid's SelectedObjects is detached, its definitions and the old
                    // dictionaries are emptied before they are replaced. The previous adapter
                    // wraps those same dictionaries.
                    fieldPropertyGrid2.SelectedObjects = null;
                    fieldPropertyGrid2.PropertyDefinitions.Clear();

                    detailModel.Attributes.Clear();
                    detailModel.Variables.Clear();

                    detailModel = new PersonalizationModel();

                    var groupId = "";

                    for (var x = 0; x < fields.Length; x++)
                    {
                        if (fields[x].properties.label == null)
                        {
                            for (var y = 0; y < fields[x].children.Length; y++)
                            {
                                // For non-null ids the net effect is that groupId equals the
                                // group's own id for each of its children.
                                if (y == 0)
                                {
                                    groupId = fields[x].properties.id;
                                }
                                else
                                {
                                    if (!groupId.Equals(fields[x].properties.id ?? ""))
                                    {
                                        groupId = fields[x].properties.id;
                                    }
                                }

                                string displayName;

                                // A label containing the marker from Util.getDefaultValueAscii has
                                // the marker swapped for a trailing '*', which every key builder
                                // strips again.
                                if (fields[x].children[y].properties.label.Contains(Util.getDefaultValueAscii()))
                                {
                                    displayName = fields[x].children[y].properties.label.Replace(Util.getDefaultValueAscii(), "") + "*";
                                }
                                else
                                {
                                    displayName = fields[x].children[y].properties.label;
                                }

                                var attributes = new PropertyAttributes();
                                attributes.Category = groupId;
                                attributes.IsReadOnly = false;
                                // Description and Index both take the current count, so the third
                                // child gets Description "2" and Index 2. fieldPropertyGrid_Sort
                                // orders rows by this number, and the edit handler uses Index to
                                // find the next row.
                                attributes.Description = detailModel.Attributes.Count.ToString() ?? "";
                                attributes.DisplayName = displayName;
                                attributes.ID = fields[x].children[y].properties.id;
                                attributes.Type = fields[x].children[y].type ?? "";
                                attributes.Index = detailModel.Attributes.Count;


                                // A duplicate key keeps its first attributes, while the value
                                // assignment below still overwrites the value.
                                if (!detailModel.Attributes.ContainsKey(groupId.Replace("*", "") + "^" + displayName.Replace("*", "")))
                                {
                                    detailModel.Attributes.Add(groupId.Replace("*", "") + "^" + displayName.Replace("*", ""), attributes);
                                }

                                PropertyDefinitionBase pg = new PropertyDefinition();
                                pg.Header = displayName;
                                // Name joins group and label with '_' and drops spaces; Path
                                // repeats the dictionary key, which the handlers recover by
                                // normalizing SelectedPropertyPath and e.Row.FullPath.
                                pg.Name = groupId.Replace("*", "") + "_" + displayName.Replace("*", "").Replace(" ", "");
                                pg.Path = groupId.Replace("*", "") + "^" + displayName.Replace("*", "");

                                string label;

                                label = displayName.Replace("*", "");

                                // Labels containing "Description", "Processor" or "On " get a
                                // MemoEditSettings editor; propertyGrid_ShownEditor then tracks it
                                // as memoEdit.
                                if (label.Contains("Description") || label.Contains("Processor") || label.Contains("On "))
                                {
                                    var settings = new MemoEditSettings();
                                    ((pg as PropertyDefinition).EditSettings) = settings;
                                }

                                if (!fieldPropertyGrid2.PropertyDefinitions.Contains(pg))
                                {
                                    fieldPropertyGrid2.PropertyDefinitions.Add(pg);
                                }

                                // The named flags hold the checked flag, as in ShowData. All other rows
                                // hold the text value with the quote marker replaced by an apostrophe.
                                if (displayName.Contains("Is Password") || displayName.Contains("Auto Enter") || displayName.Contains("Required")
                                    || displayName.Contains("Read Only") || displayName.Contains("Enable Generate"))
                                {
                                    detailModel.Variables[groupId.Replace("*", "") + "^" + displayName.Replace("*", "")] = fields[x].children[y].properties.@checked;
                                }
                                else
                                {
                                    detailModel.Variables[groupId.Replace("*", "") + "^" + displayName.Replace("*", "")] = (fields[x].children[y].properties.value ?? "").Replace(Util.getQuoteAscii(), "\'");
                                }
                            }
                        }
                    }

                    // A new adapter over the new dictionaries, set as the grid's DataContext,
                    // brings the rebuilt rows into view.
                    detailModel.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(detailModel.Variables, detailModel.Attributes);
                    fieldPropertyGrid2.DataContext = detailModel;
                }
            }
        }

        /// <summary>
        /// Orders grid rows on request. For the header grid a level made only of categories is
        /// sorted by header text and field rows by their Description number; for the other grid the
        /// handler returns without setting ResultCollection on category levels. Numeric order
        /// matters: descriptions "2" and "10" sort as 2 then 10, where text order would put "10"
        /// first.
        /// </summary>
        private void propertyGrid_Sort(object sender, PropertyGridSortingEventArgs args)
        {
            // The branch is chosen by the sending control's Name; any other grid gets the field
            // ordering.
            var isHeaderGrid = ((sender as PropertyGridControl).Name == "propertyGrid2");

            if (isHeaderGrid)
            {
                if (args.SourceCollection.All(x => x.IsCategory))
                {
                    args.ResultCollection = from x in args.SourceCollection
                                            orderby x.Header
                                            select x;
                }
                else
                {
                    // Convert.ToInt32 needs numeric descriptions; ShowData and the rebuild set
                    // each one to a count.
                    args.ResultCollection = from x in args.SourceCollection
                                            orderby Convert.ToInt32(x.Description)
                                            select x;
                }
            }
            else
            {
                if (args.SourceCollection.All(x => x.IsCategory))
                {
                    return;
                }

                args.ResultCollection = from x in args.SourceCollection
                                        orderby Convert.ToInt32(x.Description)
                                        select x;
            }
        }

        /// <summary>
        /// Builds the save message "@{SAVE_PERS," with the first two header variables, level and
        /// value, and every pending change as key, field delimiter and value, joined by the row
        /// delimiter. It returns an empty string after a message when hasDff is set and an
        /// Application or Title LOV field is empty. Unlike ChangePersMode, no end marker is
        /// appended and OfflineModeFlag keys are kept.
        /// </summary>
        private string SaveData()
        {
            StringBuilder pers;

            if (hasDff)
            {
                for (var x = 0; x < listLovField.Count; x++)
                {
                    if (listLovField.GetKey(x).Contains("Application") || listLovField.GetKey(x).Contains("Title"))
                    {
                        // A null value becomes "" after concatenation with an empty string, so
                        // null and empty both count as unfilled.
                        if (detailModel.Variables[listLovField.GetKey(x)] + string.Empty == string.Empty)
                        {
                            Util.ShowDialog("Message", "Please fill required lov value for DFF field type", "Message", null);
                            return "";
                        }
                    }
                }
            }

            pers = new StringBuilder();

            // Level and value are the first and second entries in headerModel.Variables'
            // enumeration order.
            pers.Append("@{SAVE_PERS,").Append(headerModel.Variables[headerModel.Variables.ElementAt(0).Key]).Append(",").Append(headerModel.Variables[headerModel.Variables.ElementAt(1).Key]).Append(",");

            for (var x = 0; x < listFieldChanged.Count; x++)
            {
                if (x == listFieldChanged.Count - 1)
                {
                    pers.Append(listFieldChanged.GetKey(x).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[x]);
                }
                else
                {
                    pers.Append(listFieldChanged.GetKey(x).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[x]).Append(Util.getDelimiterRowPers());
                }
            }

            var str = pers.ToString();
            pers = null;

            return str;
        }

        /// <summary>
        /// Rebuilds both grids from action.content.content. Each top-level child is a category; its
        /// children with a label become header rows keyed "category^label", and children without a
        /// label are groups whose own children become detail rows. Along the way it fills
        /// listProperty, listComponent, listAllProperty and the two ordering tables, then binds
        /// headerModel to propertyGrid2 and hides the progress bar. A null action returns before
        /// any grid is touched.
        /// </summary>
        private void ShowData()
        {
            // Cleared so a repeated call does not append second values to existing keys.
            listProperty.Clear();

            // When json is set, action must already hold its parsed form, since deserialization
            // happens only in this branch.
            if (string.IsNullOrEmpty(json))
            {
                json = File.ReadAllText("D:\\PersBar.txt");
                action = JsonConvert.DeserializeObject<Action>(json);
            }

            headerModel = new PersonalizationModel();
            detailModel = new PersonalizationModel();

            var category = string.Empty;
            var attribute = string.Empty;
            var name = string.Empty;
            var value = string.Empty;

            if (action == null)
            {
                return;
            }

            // Definitions from an earlier run are removed before rows are added again.
            propertyGrid2.PropertyDefinitions.Clear();
            fieldPropertyGrid2.PropertyDefinitions.Clear();

            var page = action.content.content;

            if (page != null)
            {
                if (page.children.Length != 0)
                {
                    var tabCount = 0;

                    for (var x = 0; x < page.children.Length; x++)
                    {
                        // The latest set of fields for a category id is kept.
                        // propertyGrid_SelectionChanged rebuilds the detail grid from it when a
                        // different category is selected.
                        listComponent[page.children[x].properties.id.Replace("*", "")] = page.children[x].children;

                        for (var y = 0; y < page.children[x].children.Length; y++)
                        {
                            if (page.children[x].children[y].properties.label != null)
                            {
                                if (page.children[x].children[y].properties.label.Contains(Util.getDefaultValueAscii()))
                                {
                                    name = page.children[x].children[y].properties.label.Replace(Util.getDefaultValueAscii(), "") + "*";
                                }
                                else
                                {
                                    name = page.children[x].children[y].properties.label;
                                }

                                if (y == 0)
                                {
                                    category = page.children[x].properties.id;
                                    // The header category text is a run of backspaces, none for
                                    // the first labelled category and two more for each after it,
                                    // followed by the category id cut at the position of '^' in
                                    // the first child's id. Example: id "Scan" with child
                                    // "Scan^Timeout" gives "Scan"; a second category "Print" with
                                    // child "Print^Mode" gives two backspaces plus "Print". Key
                                    // normalization strips the backspaces again.
                                    attribute = (new string('\b', tabCount) + page.children[x].properties.id.Substring(0, page.children[x].children[y].properties.id.IndexOf("^")));
                                    tabCount = tabCount + 2;
                                }
                                else
                                {
                                    // category stays the parent's id for every row of one
                                    // category.
                                    if (!category.Equals(page.children[x].properties.id))
                                    {
                                        category = page.children[x].properties.id;
                                    }
                                }

                                value = page.children[x].children[y].properties.id;

                                // listProperty maps "category^label" to the property id the host
                                // knows, and lookups use it to translate grid keys into host ids.
                                // The key has '*' removed, as the grid keys the lookups use.
                                listProperty.Add(category.Replace("*", "") + "^" + name.Replace("*", ""), value);

                                // One addGroupOrdering row per distinct category name, with the
                                // marker and '*' removed; Order counts up from 1 in first-seen
                                // order, so the first category gets 1 and the next new one 2.
                                DataRow[] filterOrder = addGroupOrdering.Select("Name='" + category.Replace("*", "").Replace(Util.getDefaultValueAscii(), "") + "'");
                                DataRow groupOrder = null;

                                if (filterOrder.Length == 0)
                                {
                                    groupOrder = addGroupOrdering.NewRow();
                                    groupOrder["Name"] = category.Replace("*", "").Replace(Util.getDefaultValueAscii(), "");
                                    groupOrder["Order"] = (addGroupOrdering.Rows.Count + 1);
                                    groupOrder["FullName"] = attribute;

                                    // IsCustom is 1 when the child's property id starts with '*',
                                    // otherwise 0.
                                    if (value[0] == '*')
                                    {
                                        groupOrder["IsCustom"] = 1;
                                    }
                                    else
                                    {
                                        groupOrder["IsCustom"] = 0;
                                    }

                                    addGroupOrdering.Rows.Add(groupOrder);
                                }

                                // Description and Index take the count before the add, giving 0,
                                // 1, 2 down the header rows; propertyGrid_Sort orders by
                                // Description, and the edit handler uses Index with the definition
                                // list to find the next row.
                                headerModel.Attributes.Add(category.Replace("*", "") + "^" + name.Replace("*", ""),
                                    new PropertyAttributes()
                                    {
                                        Category = attribute,
                                        IsReadOnly = false,
                                        Description = headerModel.Attributes.Count.ToString() ?? "",
                                        DisplayName = name,
                                        ID = page.children[x].children[y].properties.id,
                                        Type = page.children[x].children[y].properties.type,
                                        Index = headerModel.Attributes.Count
                                    });


                                headerModel.Variables[category.Replace("*", "") + "^" + name.Replace("*", "")] = (page.children[x].children[y].properties.value ?? "").Replace(Util.getQuoteAscii(), "\'");

                                PropertyDefinitionBase pg = new PropertyDefinition();
                                pg.Header = name;
                                pg.Name = category.Replace("*", "") + "_" + name.Replace("*", "").Replace(" ", "");

                                pg.Path = category.Replace("*", "") + "^" + name.Replace("*", "");

                                // Every header row except those whose name contains "Enabled" or
                                // "DataStream Required" gets a ButtonEdit cell that shows only the
                                // first line, cannot be typed into, and opens EditorForm through
                                // Editor_DefaultButtonClick. PART_Editor is the part name the
                                // DevExpress property grid expects for the editor in a cell
                                // template.
                                if (!name.Contains("Enabled") && !name.Contains("DataStream Required"))
                                {
                                    var template = new DataTemplate();
                                    var view = new FrameworkElementFactory(typeof(ButtonEdit));
                                    view.Name = "PART_Editor";
                                    view.SetValue(BaseEdit.DisplayTextConverterProperty, new FirstLineConverter());
                                    view.SetValue(ButtonEdit.IsTextEditableProperty, false);
                                    view.AddHandler(ButtonEdit.DefaultButtonClickEvent, new RoutedEventHandler(Editor_DefaultButtonClick));
                                    view.SetValue(ButtonEdit.DisplayTemplateProperty, this.Resources["SingleLineTemplate"] as ControlTemplate);
                                    view.SetValue(DevExpress.Xpf.Editors.TextEditBase.EditNonEditableTemplateProperty,
                                        this.Resources["SingleLineTemplate"] as ControlTemplate);
                                    template.VisualTree = view;

                                    (pg as PropertyDefinition).CellTemplate = template;
                                }

                                // This overwrites the value stored just above: rows whose type is
                                // "propertycheckbox" in any letter case hold the checked flag,
                                // others the same text value again.
                                if ((page.children[x].children[y].type ?? "").ToLower() == "propertycheckbox")
                                {
                                    headerModel.Variables[category.Replace("*", "") + "^" + name.Replace("*", "")] = page.children[x].children[y].properties.@checked;
                                }
                                else
                                {
                                    headerModel.Variables[category.Replace("*", "") + "^" + name.Replace("*", "")] = (page.children[x].children[y].properties.value ?? "").Replace(Util.getQuoteAscii(), "\'");
                                }

                                propertyGrid2.PropertyDefinitions.Add(pg);
                            }
                            else
                            {
                                // A new detailModel starts for each group, so after the loops it
                                // holds the fields of the last group in the page.
                                detailModel = new PersonalizationModel();

                                for (var z = 0; z < page.children[x].children[y].children.Length; z++)
                                {
                                    if (page.children[x].children[y].children[z].properties.label.Contains(Util.getDefaultValueAscii()))
                                    {
                                        name = page.children[x].children[y].children[z].properties.label.Replace(Util.getDefaultValueAscii(), "") + "*";
                                    }
                                    else
                                    {
                                        name = page.children[x].children[y].children[z].properties.label;
                                    }

                                    // A marker in the category text is swapped for a trailing '*'.
                                    if (attribute.Contains(Util.getDefaultValueAscii()))
                                    {
                                        attribute = attribute.Replace(Util.getDefaultValueAscii(), "") + "*";
                                    }

                                    // category becomes the group's id for each of its children.
                                    if (z == 0)
                                    {
                                        category = page.children[x].children[y].properties.id;
                                    }
                                    else
                                    {
                                        if (!category.Equals(page.children[x].children[y].properties.id))
                                        {
                                            category = page.children[x].children[y].properties.id;
                                        }
                                    }

                                    value = page.children[x].children[y].children[z].properties.id;

                                    listProperty.Add(category.Replace("*", "") + "^" + name.Replace("*", ""), value);

                                    // The row holds the category text without tabs and '*', the
                                    // group id without marker and '*', and the number of tab
                                    // characters in the category text, counted as split pieces
                                    // minus one: "a\tb" gives 1.
                                    var newRow = listAllProperty.NewRow();

                                    newRow[0] = attribute.Replace("\t", "").Replace("*", "");
                                    newRow[1] = category.Replace(Util.getDefaultValueAscii(), "").Replace("*", "");
                                    newRow[2] = attribute.Split('\t').Length - 1;

                                    listAllProperty.Rows.Add(newRow);

                                    DataRow[] filterOrder = addFieldOrdering.Select("Name='" + category.Replace("*", "").Replace(Util.getDefaultValueAscii(), "") + "'");
                                    DataRow groupOrder = null;

                                    if (filterOrder.Length == 0)
                                    {
                                        groupOrder = addFieldOrdering.NewRow();
                                        groupOrder["Name"] = category.Replace("*", "").Replace(Util.getDefaultValueAscii(), "");
                                        groupOrder["Order"] = (addFieldOrdering.Rows.Count + 1);
                                        groupOrder["FullName"] = attribute;

                                        // Here IsCustom depends on the group id's first character
                                        // rather than the field's id.
                                        if (category[0] == '*')
                                        {
                                            groupOrder["IsCustom"] = 1;
                                        }
                                        else
                                        {
                                            groupOrder["IsCustom"] = 0;
                                        }

                                        addFieldOrdering.Rows.Add(groupOrder);
                                    }

                                    // Description takes headerModel's count and Index the outer
                                    // position x, so fields of one category share the same Index;
                                    // the detail edit handler takes the next row at Index + 1 in
                                    // attribute order.
                                    detailModel.Attributes.Add(category.Replace("*", "") + "^" + name.Replace("*", ""),
                                        new PropertyAttributes()
                                        {
                                            Category = category,
                                            IsReadOnly = false,
                                            Description = headerModel.Attributes.Count.ToString() ?? "",
                                            DisplayName = name,
                                            ID = page.children[x].children[y].children[z].properties.id,
                                            Type = page.children[x].children[y].children[z].properties.type,
                                            Index = x
                                        });

                                    PropertyDefinitionBase pg = new PropertyDefinition();
                                    pg.Header = name;
                                    pg.Name = category.Replace("*", "") + "_" + name.Replace("*", "").Replace(" ", "");

                                    pg.Path = category.Replace("*", "") + "^" + name.Replace("*", "");

                                    string label;

                                    label = name.Replace("*", "");

                                    // Only labels containing "Description", "Processor" or "On "
                                    // get the single-line ButtonEdit cell here, the opposite
                                    // selection to the header grid.
                                    if (label.Contains("Description") || label.Contains("Processor") || label.Contains("On "))
                                    {
                                        var template = new DataTemplate();
                                        var view = new FrameworkElementFactory(typeof(ButtonEdit));
                                        view.Name = "PART_Editor";
                                        view.SetValue(BaseEdit.DisplayTextConverterProperty, new FirstLineConverter());
                                        view.SetValue(ButtonEdit.IsTextEditableProperty, false);
                                        view.AddHandler(ButtonEdit.DefaultButtonClickEvent, new RoutedEventHandler(Editor_DefaultButtonClick));
                                        view.SetValue(ButtonEdit.DisplayTemplateProperty, this.Resources["SingleLineTemplate"] as ControlTemplate);
                                        view.SetValue(DevExpress.Xpf.Editors.TextEditBase.EditNonEditableTemplateProperty,
                                            this.Resources["SingleLineTemplate"] as ControlTemplate);
                                        template.VisualTree = view;
                                        (pg as PropertyDefinition).CellTemplate = template;
                                    }

                                    fieldPropertyGrid2.PropertyDefinitions.Add(pg);

                                    // Labels naming a flag hold the checked value; others hold the
                                    // text with the quote marker from Util.getQuoteAscii turned
                                    // into an apostrophe.
                                    if (name.Contains("Is Password") || name.Contains("Auto Enter") || name.Contains("Required")
                                        || name.Contains("Read Only") || name.Contains("Enable Generate"))
                                    {
                                        detailModel.Variables[category.Replace("*", "") + "^" + name.Replace("*", "")] = page.children[x].children[y].children[z].properties.@checked;
                                    }
                                    else
                                    {
                                        detailModel.Variables[category.Replace("*", "") + "^" + name.Replace("*", "")] = (page.children[x].children[y].children[z].properties.value ?? "").Replace(Util.getQuoteAscii(), "\'");
                                    }
                                    
                                }
                            }
                        }
                    }
                }

                currentParent = "";
                // The header grid binds to an adapter over headerModel's two dictionaries;
                // detailModel is not bound here and appears once a category is selected.
                headerModel.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(headerModel.Variables, headerModel.Attributes);
                propertyGrid2.DataContext = headerModel;
            }

            progressBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs setDefaultValue on the window's dispatcher and blocks the caller until it finishes,
        /// so it can be called from another thread.
        /// </summary>
        public void ShowDefaultValue(string value)
        {
            Dispatcher.Invoke(() => setDefaultValue(value));
        }

        /// <summary>
        /// Applies a value to the selected row of the active grid. Exactly "true" or "false" is
        /// stored as a bool, so "True" stays text; other values are stored as text. The adapter is
        /// rebuilt, the row reselected, and the value recorded in listFieldChanged under the row's
        /// host id.
        /// </summary>
        public void setDefaultValue(string value)
        {
            var key = string.Empty;

            if (isActiveInPropertyDefinitions)
            {
                // currentProperty is already the row's "category^label" key in both grids.
                key = currentProperty.Replace("*", "");

                if ("false".Equals(value) || "true".Equals(value))
                {
                    headerModel.Variables[key] = bool.Parse(value);
                }
                else
                {
                    headerModel.Variables[key] = (value + string.Empty);
                }

                headerModel.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(headerModel.Variables, headerModel.Attributes);
                propertyGrid2.DataContext = headerModel;
                propertyGrid2.SelectedPropertyPath = key;
            }
            else
            {
                key = currentProperty.Replace("*", "");

                if ("false".Equals(value) || "true".Equals(value))
                {
                    detailModel.Variables[key] = bool.Parse(value);
                }
                else
                {
                    detailModel.Variables[key] = (value + string.Empty);
                }

                detailModel.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(detailModel.Variables, detailModel.Attributes);
                fieldPropertyGrid2.DataContext = detailModel;
                fieldPropertyGrid2.SelectedPropertyPath = key;
            }

            if (listFieldChanged != null)
            {
                if (listFieldChanged.Get(listProperty[key]) != null)
                {
                    listFieldChanged[listProperty[key]] = value + string.Empty;
                }
                else
                {
                    listFieldChanged.Add(listProperty[key] + string.Empty, value + string.Empty);
                }
            }
        }

        /// <summary>
        /// Runs ShowData on the dispatcher at Render priority and waits for it to finish.
        /// </summary>
        public void ShowPersonalization()
        {
            Dispatcher.Invoke(ShowData, DispatcherPriority.Render);
        }

        /// <summary>
        /// Dispatches toolbar buttons by Name. Default and Save put an action code in
        /// responseBuilder, which is sent once at the end; other buttons send directly or only
        /// change the window. Save calls CloseObject first, so its action 3 goes out after the
        /// form's state is cleared.
        /// </summary>
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            var responseBuilder = new StringBuilder();

            switch (((Button) e.Source).Name ?? "")
            {
                case "tbtnCancel":
                    CloseObject();
                    Close();

                    break;
                case "tbtnDefault":

                    // Answering no returns before the send at the end, so nothing goes out.
                    if (Util.ShowDialog("Confirm", "Are you sure you want to reset?", "Confirm", null))
                    {
                        responseBuilder.Append("'action':4");
                    }
                    else
                    {
                        return;
                    }

                    break;
                case "tbtnNew":
                    // The progress bar stays visible while the add popup is open; the two buttons
                    // below hide both again.
                    progressBar.Visibility = Visibility.Visible;
                    popupAdd.IsOpen = true;
                    break;
                case "tbtnNewBT":
                    isNewField = true;

                    if (Util.barcodeFieldForm == null)
                    {
                        Util.barcodeFieldForm = new BarcodeFieldForm();
                        Util.barcodeFieldForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        Util.barcodeFieldForm.type = "BarcodeType";
                        Util.barcodeFieldForm.ShowDialog();
                    }
                    progressBar.Visibility = Visibility.Hidden;
                    popupAdd.IsOpen = false;
                    break;
                case "tbtnNewBC":
                    isNewField = true;

                    if (Util.barcodeFieldForm == null)
                    {
                        Util.barcodeFieldForm = new BarcodeFieldForm();
                        Util.barcodeFieldForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        Util.barcodeFieldForm.type = "BarcodeComponent";
                        // The component's parent is currentParent, else the selected header path
                        // normalized like other keys; with neither, the new form is discarded and
                        // the user is asked to pick a barcode type first.
                        if (!string.IsNullOrEmpty(currentParent))
                        {
                            Util.barcodeFieldForm.parent = currentParent;
                            Util.barcodeFieldForm.ShowDialog();
                        } else if (propertyGrid2.SelectedPropertyPath != null)
                        {
                            Util.barcodeFieldForm.parent = propertyGrid2.SelectedPropertyPath.Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                            Util.barcodeFieldForm.ShowDialog();
                        }
                        else
                        {
                            Util.barcodeFieldForm.parent = "";
                            Util.barcodeFieldForm = null;
                            MessageBox.Show("Please select Barcode Type");
                        }
                    }
                    progressBar.Visibility = Visibility.Hidden;
                    popupAdd.IsOpen = false;
                    break;
                // Closes without CloseObject, so the collections stay as they are; only the global
                // reference is cleared.
                case "tbtnPageWizard":
                    isNeedCancel = false;
                    Close();
                    Util.barPersonalizationForm = null;
                    break;
                case "tbtnRevert":
                    progressBar.Visibility = Visibility.Visible;

                    if (string.IsNullOrEmpty(currentProperty))
                    {
                        currentProperty = "";
                    }

                    // Level and Value rows are not reverted, and nothing is sent without a
                    // category.
                    if (currentProperty.Replace("*", "").Equals("Level") ||
                        currentProperty.Replace("*", "").Equals("Value") ||
                        string.IsNullOrEmpty(currentPropertyCategory))
                    {
                        break;
                    }

                    // Action 7 carries the host id of the selected row, looked up in listProperty
                    // with '*' removed.
                    NETKeyListener.sendStringPers("'action':7, 'content':{'property_name':'" + listProperty[currentProperty.Replace("*", "")] + "'}");
                    break;
                case "tbtnSave":
                    responseBuilder.Append("'action':3");
                    CloseObject();
                    break;
            }

            // Only Default and Save fill the builder, so other buttons send nothing here.
            if (!string.IsNullOrEmpty(responseBuilder.ToString())) NETKeyListener.sendStringPers(responseBuilder.ToString());
            responseBuilder = null;
        }

        /// <summary>
        /// Focuses the definition at index when it is in range, then selects the row by path, which
        /// raises the grid's selection-changed handler. The selection handlers clear isMoveNext
        /// before calling here, which keeps the call from repeating. The ref parameter is never
        /// reassigned.
        /// </summary>
        private void SetFocusOnProperty(ref PropertyGridControlEx propGrid, string propertyName, string category, int index)
        {
            if (index < propGrid.PropertyDefinitions.Count)
            {
                propGrid.PropertyDefinitions.ElementAt(index).Focus();
            }

            propGrid.SelectedPropertyPath = propertyName;
        }

        /// <summary>
        /// Creates every collection and table the form uses and resets the flags, then either shows
        /// json already set or sends action 12. The column names of the ordering tables must match
        /// the names ShowData writes.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            listFieldChanged = new NameValueCollection();
            listProperty = new NameValueCollection();
            listLovField = new NameValueCollection();
            listDffField = new NameValueCollection();
            listNewFields = new ArrayList();
            listAllProperty = new DataTable();
            listAllProperty.Columns.Add("Category");
            listAllProperty.Columns.Add("Fields");
            listAllProperty.Columns.Add("TabCount");
            addFieldOrdering = new DataTable();
            addFieldOrdering.Columns.Add("Name");
            // Order is typed int; the other columns default to string.
            addFieldOrdering.Columns.Add("Order", typeof(int));
            addFieldOrdering.Columns.Add("FullName");
            addFieldOrdering.Columns.Add("IsCustom");
            addGroupOrdering = new DataTable();
            addGroupOrdering.Columns.Add("Name");
            addGroupOrdering.Columns.Add("Order", typeof(int));
            addGroupOrdering.Columns.Add("FullName");
            addGroupOrdering.Columns.Add("IsCustom");
            addGroupOrdering.Columns.Add("Parent");
            category = new DataTable();
            category.Columns.Add("Name");
            category.Columns.Add("Type");
            category.Columns.Add("Position");
            category.Columns.Add("Order", typeof(int));
            listFieldName = new ArrayList();
            isNeedCancel = true;
            isNewField = false;
            isActivateLov = false;
            isOfflineMode = false;
            progressBar.Visibility = Visibility.Hidden;
            Util.isLov = false;
            listComponent = new Dictionary<string, Field[]>();
            // Header columns take 0.2 of the star width in both grids.
            propertyGrid2.HeaderColumnWidth = new GridLength(0.2, GridUnitType.Star);
            fieldPropertyGrid2.HeaderColumnWidth = new GridLength(0.2, GridUnitType.Star);
            isReload = true;

            if (!string.IsNullOrEmpty(this.json))
            {
                ShowPersonalization();
            }
            else
            {
                NETKeyListener.sendStringPers("'action':12");
            }

            // Util.hideWindowClose receives the native handle, which exists once the window has
            // loaded.
            Util.hideWindowClose(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        }

        /// <summary>
        /// Handles keys: F1 shows the selected row's Description, F2 sends action 3, F3 action 5
        /// and F4 after confirmation action 4, each then calling CloseObject; F5 reverts like
        /// tbtnRevert and F6 closes like tbtnPageWizard. Tab and Return prepare the next edit by
        /// setting isActivateLov for LOV fields or isMoveNext otherwise.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string field;

            switch (e.Key)
            {
                case System.Windows.Input.Key.F1:
                    if (isActiveInPropertyDefinitions && propertyGrid2.SelectedPropertyPath != null)
                    {
                        // Description holds the number that ShowData or the category rebuild
                        // stored.
                        Util.ShowDialog(propertyGrid2.SelectedPropertyPath + " Information", headerModel.Attributes[propertyGrid2.SelectedPropertyPath].Description ?? "", "Message", null);
                    }
                    else
                    {
                        if (!isActiveInPropertyDefinitions && fieldPropertyGrid2.SelectedPropertyPath != null)
                        {
                            Util.ShowDialog(fieldPropertyGrid2.SelectedPropertyPath + " Information", detailModel.Attributes[fieldPropertyGrid2.SelectedPropertyPath].Description ?? "", "Message", null);
                        }
                    }

                    break;
                case System.Windows.Input.Key.F2:
                    NETKeyListener.sendStringPers("'action':3");
                    CloseObject();
                    break;
                case System.Windows.Input.Key.F3:
                    NETKeyListener.sendStringPers("'action':5");
                    CloseObject();
                    break;
                case System.Windows.Input.Key.F4:

                    if (Util.ShowDialog("Confirm", "Are you sure you want to reset?", "Confirm", null))
                    {
                        NETKeyListener.sendStringPers("'action':4");
                        CloseObject();
                    }

                    break;
                case System.Windows.Input.Key.Tab:
                case System.Windows.Input.Key.Return:

                    // Nothing happens until an edit has stored a next-row category.
                    if (!string.IsNullOrEmpty(currentCursorFieldCategory))
                    {
                        // The LOV key is built from currentPropertyCategory and currentProperty,
                        // which already holds "category^label".
                        if (listLovField.Get(currentPropertyCategory.Replace("*", "") + "^" + currentProperty.Replace("*", "")) != null)
                        {
                            isActivateLov = true;
                        }
                        else
                        {
                            isMoveNext = true;
                        }

                        if (isActiveInPropertyDefinitions)
                        {
                            if (propertyGrid2.SelectedPropertyPath != null)
                            {
                                // Spaces are removed as well here, unlike the keys ShowData
                                // builds, which keep them.
                                field = propertyGrid2.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "").Replace("\b", "");

                                if (headerModel.Attributes.ContainsKey(field))
                                {
                                    // The picker opens at once only for an empty text value; a
                                    // boolean value never equals "".
                                    if (headerModel.Attributes[field].Index != -1 && headerModel.Variables[field].Equals(""))
                                    {
                                        ActivateLovField();
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (fieldPropertyGrid2.SelectedPropertyPath != null)
                            {
                                field = fieldPropertyGrid2.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "").Replace("\b", "");

                                if (detailModel.Attributes.ContainsKey(field))
                                {
                                    if (detailModel.Attributes[field].Index != -1 && detailModel.Variables[field].Equals(""))
                                    {
                                        ActivateLovField();
                                    }
                                }
                            }
                        }
                    }

                    break;
                case System.Windows.Input.Key.F5:
                    progressBar.Visibility = Visibility.Visible;

                    if (string.IsNullOrEmpty(currentProperty))
                    {
                        currentProperty = "";
                    }

                    if (currentProperty.Replace("*", "").Equals("Level") ||
                        currentProperty.Replace("*", "").Equals("Value") ||
                        string.IsNullOrEmpty(currentPropertyCategory))
                    {
                        break;
                    }

                    NETKeyListener.sendStringPers("'action':7, 'content':{'property_name':'" + listProperty[currentProperty.Replace("*", "")] + "'}");

                    break;
                case System.Windows.Input.Key.F6:
                    isNeedCancel = false;
                    Close();

                    Util.barPersonalizationForm = null;
                    break;
            }
        }

        /// <summary>
        /// Orders the detail grid: category levels by header length, so "Scan" comes before
        /// "Printer", and field rows by their Description number.
        /// </summary>
        private void fieldPropertyGrid_Sort(object sender, PropertyGridSortingEventArgs args)
        {
            if (args.SourceCollection.All(x => x.IsCategory))
            {
                args.ResultCollection = from x in args.SourceCollection
                                        orderby (x.Header.Length)
                                        select x;
            }
            else
            {
                args.ResultCollection = from x in args.SourceCollection
                                        orderby Convert.ToInt32(x.Description)
                                        select x;
            }
        }

        /// <summary>
        /// After the header grid loses focus, the detail model is used until the header grid is
        /// focused or selected again.
        /// </summary>
        private void propertyGrid2_LostFocus(object sender, RoutedEventArgs e)
        {
            isActiveInPropertyDefinitions = false;
        }

        /// <summary>
        /// Reopens the popup of a memo editor still shown in a cell when the window is activated
        /// again.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (memoEdit != null)
            {
                memoEdit.ShowPopup();
            }
        }

        // "Apply" the edited text on popup close.
        void memoEdit_PopupClosing(object sender, ClosingPopupEventArgs e)
        {
            // Takes the first TextEdit among the popup's visual children and copies its value into
            // the memo editor.
            var popup = (Popup)PopupBaseEditHelper.GetPopup(memoEdit);
            var layout = LayoutTreeHelper.GetVisualChildren(popup.Child);

            var textEdits = from x in layout.OfType<TextEdit>() select x;
            var textEdit = textEdits.FirstOrDefault();
            memoEdit.EditValue = textEdit.EditValue;
        }

        /// <summary>
        /// Detaches the popup handler and forgets the memo editor when the cell editor is hidden.
        /// </summary>
        void propertyGrid_HiddenEditor(object sender, PropertyGridEditorEventArgs args)
        {
            if (args.Editor is MemoEdit)
            {
                memoEdit.PopupClosing -= memoEdit_PopupClosing;
                memoEdit = null;
            }
        }

        /// <summary>
        /// Keeps the shown memo editor and attaches the popup handler; propertyGrid_HiddenEditor
        /// detaches it, so each shown editor has one subscription.
        /// </summary>
        void propertyGrid_ShownEditor(object sender, PropertyGridEditorEventArgs args)
        {
            if (args.Editor is MemoEdit)
            {
                memoEdit = (MemoEdit)args.Editor;
                memoEdit.PopupClosing += memoEdit_PopupClosing;
            }
        }

        /// <summary>
        /// Opens EditorForm for the owning cell editor, 800 by 600 and pre-filled with its current
        /// value as text, and hands it the editor through baseEdit. When the dialog returns true,
        /// focus moves to the next element of the active grid; a false or null result leaves focus
        /// where it is.
        /// </summary>
        void Editor_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            var baseEdit = BaseEdit.GetOwnerEdit((DependencyObject)sender);
            if (baseEdit == null)
                return;
            // Open the dialog
            EditorForm editorWindow = new EditorForm
            {
                baseEdit = baseEdit,
                Height = 600,
                Width = 800,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            editorWindow.getEditor().Text = baseEdit.EditValue?.ToString() ?? "";

            bool? result = editorWindow.ShowDialog();

            if (result.GetValueOrDefault())
            {
                if (isActiveInPropertyDefinitions)
                {
                    propertyGrid2.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                }
                else
                {
                    fieldPropertyGrid2.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        /// Returns without setting e.Cancel, so every close goes through.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            return;
        }
    }
}
