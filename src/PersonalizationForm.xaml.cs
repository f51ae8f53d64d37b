/*
 * Edits page and field personalization in two property grids and reports each change as a message
 * through NETKeyListener. Window_Loaded must run first: it creates the lookup lists and tables and
 * sends "33". ShowPersonalization then runs ShowData on the UI thread, which turns the parsed
 * Action tree into headerModel (Global and Page rows, shown in propertyGrid) and detailModel
 * (custom field rows, shown in fieldPropertyGrid). The grid handlers, setDefaultValue and
 * ActivateLovField record edits in listFieldChanged under IDs taken from listProperty, and send
 * numbered actions such as 6 for a value, 7 for a revert, 3 for save, 4 for reset and 5 for
 * cancel. isActiveInPropertyDefinitions, set by grid focus and selection, decides which grid,
 * model and key format each shared step uses, and CloseObject empties all of this state.
 */
using FlexiDesktop.Beans.Parser;
using FlexiDesktop.Controls;
using FlexiDesktop.Event;
using FlexiDesktop.Personalization;
using FlexiDesktop.Utils;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.PropertyGrid;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Control = System.Windows.Controls.Control;
using ButtonEditSettings = DevExpress.Xpf.Editors.Settings.ButtonEditSettings;
using System.Windows.Interop;

using log4net.Layout;
using log4net.Appender;
using System.Windows.Media;
using System.Text;
using System.Text.RegularExpressions;
using static FlexiDesktop.Event.NETKeyListener;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for PersonalizationForm.xaml
    /// </summary>
    public partial class PersonalizationForm : Window, INotifyCollectionChanged
    {
        /// <summary>
        /// valueL and level are keys into headerModel.Variables and Attributes. They are also
        /// matched with Contains against row paths, so any path that holds the text "Level" or
        /// "Value" takes the Level or Value branches below.
        /// </summary>
        private const string valueL = "Value";
        private const string level = "Level";
        /// <summary>
        /// Level shown by ShowData or chosen in the last Level edit; LOVEditor reads it.
        /// </summary>
        public string currentLevel;
        /// <summary>
        /// Raw payload text. When it is null or empty, ShowData fills it from a fixed file and
        /// deserializes it into action. Otherwise ShowData uses action exactly as it was set.
        /// </summary>
        public string json;

        /// <summary>
        /// Maps a property ID, taken from listProperty, to the latest edited value as text.
        /// ChangePersMode and EnableExpressScanning serialize it in order. CloseObject sets it to
        /// null, so writers check for null before recording.
        /// </summary>
        public NameValueCollection listFieldChanged;
        /// <summary>
        /// Maps "category^label" to a property ID; Page rows use the key "Page^label". ShowData
        /// fills it. Handlers use it to turn a grid path into the ID under which listFieldChanged
        /// and the revert message are keyed.
        /// </summary>
        public NameValueCollection listProperty;
        /// <summary>
        /// Keys in the form "category^path", without '*' or '\b'. If the key of the current row is
        /// present, ActivateLovField opens a LovForm, and Tab or Return arms isActivateLov instead
        /// of isMoveNext.
        /// </summary>
        public NameValueCollection listLovField;

        /// <summary>
        /// True after propertyGrid gets focus or a selection change, false after fieldPropertyGrid
        /// gets focus. It picks the grid, the model and the key prefix used by ActivateLovField,
        /// setDefaultValue, F1, Tab/Return and revert.
        /// </summary>
        private bool isActiveInPropertyDefinitions;
        public bool isNeedCancel;
        /// <summary>
        /// Values copied into the models after LovForm closes: lovValueLevel goes to the Global
        /// Value row, lovValueDFF to the selected field row. A Level change clears lovValueLevel,
        /// and propertyGrid_SelectionChanged treats it as empty to mean no Global Value has been
        /// chosen yet.
        /// </summary>
        public string lovValueLevel;
        public string lovValueDFF;
        public bool isNewField;
        public string dffAppId;
        public string dffTitleId;
        public NameValueCollection listDffField;
        public bool hasDff;
        /// <summary>
        /// Armed by Tab/Return on a row that has an LOV entry. The next CellValueChanged in either
        /// grid clears it first and then calls ActivateLovField, so each arming opens at most one
        /// LOV.
        /// </summary>
        public bool isActivateLov;
        /// <summary>
        /// Armed by Tab/Return on a row without an LOV. It lets Editor and lov rows send action 6
        /// and move on to the next row. The SelectionChanged handlers clear it after they pull
        /// focus back.
        /// </summary>
        public bool isMoveNext;
        /// <summary>
        /// Field names from ShowData that start with '*' or own a Delete button. The Delete menu
        /// item removes the name again.
        /// </summary>
        public ArrayList listNewFields;
        public ArrayList listFieldName;
        public string currentProperty;
        public string currentPropertyCategory;
        /// <summary>
        /// Target of the last move-to-next-row step, stored as a path plus category. A
        /// SelectionChanged that lands elsewhere while isMoveNext is set is sent back here. A
        /// non-empty currentCursorFieldCategory is also what enables Tab/Return handling.
        /// </summary>
        string currentCursorField;
        string currentCursorFieldCategory;
        /// <summary>
        /// Columns Category, Fields (property ID) and TabCount (how many '\b' pad the category),
        /// one row per field property that ShowData builds.
        /// </summary>
        public DataTable listAllProperty;
        /// <summary>
        /// One row per distinct custom field name, with a 1-based Order, the padded category as
        /// FullName and IsCustom set to 1 when the name starts with '*'.
        /// </summary>
        public DataTable addFieldOrdering;
        public DataTable category;
        public bool isOfflineMode;
        /// <summary>
        /// Parsed payload whose content.content is the Page tree. ShowData returns early when it is
        /// null.
        /// </summary>
        public Beans.Parser.Action action;
        public bool isLevelChanged;
        /// <summary>
        /// Set when the level becomes Site or when selection moves from Value to Level; reset at
        /// the start of every propertyGrid selection change.
        /// </summary>
        public bool isReload;
        /// <summary>
        /// Text of the last edited value, with null stored as "". The field grid clears it when its
        /// selection moves to a different property.
        /// </summary>
        public string lastValue;

        /// <summary>
        /// Both models are rebuilt on every ShowData. Each holds Variables (values), Attributes
        /// (row metadata keyed like the grid paths) and option lists, and is wrapped by a
        /// DictionaryPropertyGridAdapter as SelectedObj.
        /// </summary>
        public PersonalizationModel headerModel;
        public PersonalizationModel detailModel;

        /// <summary>
        /// The memo editor that is currently shown, with the popup text, caret and selection start
        /// saved when its popup closes. Window_Activated uses them to reopen the popup. A null
        /// lastPopupValue means nothing is waiting to be restored.
        /// </summary>
        MemoEdit memoEdit;
        string lastPopupValue;
        int lastCursorPos;
        int lastCaretIndex;

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Only builds the XAML. The collections are created in Window_Loaded, which must run
        /// before any handler that touches them.
        /// </summary>
        public PersonalizationForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Builds the key of the selected row in the active grid, for example "Global^Value" or
        /// "Qty^Label", and acts only when listLovField holds it. For the Value row it first sends
        /// action 2 with the current level, then opens LovForm modally. Afterwards it copies
        /// lovValueLevel or lovValueDFF into the model.
        /// </summary>
        public void ActivateLovField()
        {
            String key = string.Empty;

            if (isActiveInPropertyDefinitions && propertyGrid.SelectedPropertyPath != null)
            {
                // The raw selected path is used for the attribute lookup. Only the key drops '*',
                // so "Value" in category "Global" gives "Global^Value".
                key = headerModel.Attributes[propertyGrid.SelectedPropertyPath].Category + "^" + propertyGrid.SelectedPropertyPath.Replace("*", "");
            }
            else if (!isActiveInPropertyDefinitions && fieldPropertyGrid.SelectedPropertyPath != null)
            {
                // Field categories carry leading '\b' padding and may end in '*', which ShowData
                // adds for changed groups. Both are removed so the key takes the same form as the
                // listLovField entries.
                key = detailModel.Attributes[fieldPropertyGrid.SelectedPropertyPath].Category.Replace("\b", "").Replace("*", "") + "^" + fieldPropertyGrid.SelectedPropertyPath.Replace("*", "");
            }

            if (!string.IsNullOrEmpty(key) && listLovField.Get(key) != null)
            {
                // Contains matches the Global Value row, and any other key that holds the text
                // "Value".
                if (key.Contains(valueL))
                {
                    string lovLevel = string.Empty;
                    // Responsibility, Organization and User map to themselves. Any other level,
                    // including an unknown one, is treated as Site.
                    switch (headerModel.Variables[level].ToString())
                    {
                        case "Responsibility":
                            lovLevel = "Responsibility";
                            break;
                        case "Organization":
                            lovLevel = "Organization";
                            break;
                        case "User":
                            lovLevel = "User";
                            break;
                        default:
                            lovLevel = "Site";
                            break;
                    }

                    // A Site level has no value to look up, so action 2 is sent only for the other
                    // levels. JsonConvert.ToString quotes and escapes the value, so a null value
                    // is sent as "".
                    if (!lovLevel.Equals("Site"))
                    {
                        sendStringPers("'action':2, 'content':{'level':'" + lovLevel + "','value':" + JsonConvert.ToString(headerModel.Variables[valueL]?.ToString() ?? "") + "}");
                    }
                }
                // ShowDialog blocks until the LOV form closes. The public lovValueLevel and
                // lovValueDFF fields are read right after it returns.
                Util.lovForm = new LovForm();
                Util.lovForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // The level is passed only when it is not Site; the check compares the stored
                // object with Equals.
                if (!headerModel.Variables[level].Equals("Site"))
                {
                    Util.lovForm.level = headerModel.Variables[level].ToString();
                }
                Util.lovForm.ShowDialog();

                if (isActiveInPropertyDefinitions)
                {
                    // At Site level the Value row is read-only, so it keeps its value.
                    if (!headerModel.Variables[level].Equals("Site"))
                    {
                        headerModel.Variables[valueL] = lovValueLevel;
                    }
                }
                else
                {
                    // Field rows are keyed by their path in detailModel and listProperty.
                    key = fieldPropertyGrid.SelectedPropertyPath.Replace("*", "");
                    detailModel.Variables[key] = lovValueDFF;
                    // Only an ID that already has a recorded change is updated here; this step
                    // never adds a new entry.
                    if (listFieldChanged != null && listFieldChanged.Get(listProperty[key]) != null)
                    {
                        listFieldChanged[listProperty[key]] = lovValueDFF + string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Builds "@{CHG_OFFLINE," or "@{CHG_ONLINE,", then level, value and every changed key and
        /// value, then Util's end marker. For example, level User, value u1 and changes A=1, B=2
        /// give "@{CHG_ONLINE,User,u1,A" + field delimiter + "1" + row delimiter + "B" + field
        /// delimiter + "2" + end marker.
        /// </summary>
        private void ChangePersMode(bool isOffline)
        {
            StringBuilder builder = new StringBuilder();

            if (isOffline)
            {
                builder.Append("@{CHG_OFFLINE,");
            }
            else
            {
                builder.Append("@{CHG_ONLINE,");
            }

            builder.Append(headerModel.Variables[level])
                .Append(",")
                .Append(headerModel.Variables[valueL])
                .Append(",");

            // Keys that contain OfflineModeFlag are left out. The row delimiter follows every pair
            // except the one at the last index.
            for (int i = 0; i < listFieldChanged.Count; i++)
            {
                if (!listFieldChanged.GetKey(i).Contains("OfflineModeFlag"))
                {
                    if (i == listFieldChanged.Count - 1)
                    {
                        builder.Append(listFieldChanged.GetKey(i).Replace("*", ""))
                        .Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[i]);
                    }
                    else
                    {
                        builder.Append(listFieldChanged.GetKey(i).Replace("*", ""))
                        .Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[i])
                        .Append(Util.getDelimiterRowPers());
                    }
                }
            }

            builder.Append(Util.getEndAsciiPers());
            // Sent with sendString as a whole message, not with the action-number format of
            // sendStringPers.
            NETKeyListener.sendString(builder.ToString());
            builder = null;
        }

        /// <summary>
        /// Clears and then nulls each list and table, so later handlers see null and stop
        /// recording. It closes Util.personalizationForm between the list clears and the table
        /// clears, and sets that reference to null last.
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

            if (Util.personalizationForm != null)
            {
                Util.personalizationForm.Close();
            }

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

            Util.personalizationForm = null;
        }

        /// <summary>
        /// Same layout as ChangePersMode, but with the "@{REFRESH," header: level, value, then the
        /// changed pairs without OfflineModeFlag keys, then the end marker.
        /// </summary>
        private void EnableExpressScanning(string value)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("@{REFRESH,");

            builder.Append(headerModel.Variables[level])
                .Append(",")
                .Append(headerModel.Variables[valueL])
                .Append(",");

            for (int i = 0; i < listFieldChanged.Count; i++)
            {
                if (!listFieldChanged.GetKey(i).Contains("OfflineModeFlag"))
                {
                    if (i == listFieldChanged.Count - 1)
                    {
                        builder.Append(listFieldChanged.GetKey(i).Replace("*", ""))
                        .Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[i]);
                    }
                    else
                    {
                        builder.Append(listFieldChanged.GetKey(i).Replace("*", ""))
                        .Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[i])
                        .Append(Util.getDelimiterRowPers());
                    }
                }
            }

            builder.Append(Util.getEndAsciiPers());
            NETKeyListener.sendString(builder.ToString());
            builder = null;
        }

        /// <summary>
        /// After this, the shared steps work on detailModel and fieldPropertyGrid keys.
        /// </summary>
        void fieldPropertyGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            isActiveInPropertyDefinitions = false;
        }

        /// <summary>
        /// Records a field edit by ID, opens a pending LOV, marks the row as changed, sends action
        /// 6 and moves focus to the next attribute. Any exception ends the handler silently, and
        /// whatever was updated before it stays.
        /// </summary>
        private void fieldPropertyGrid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                string property = (fieldPropertyGrid.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                // The event row's path replaces the selection path. Removing '<', '>', '*' and
                // '\b' leaves the "name^label" form of the detailModel keys.
                property = (e.Row.FullPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                string category = detailModel.Attributes[property].Category;

                if (detailModel.Attributes.ContainsKey(property))
                {
                    if (listFieldChanged != null)
                    {
                        // listProperty turns the path into the ID. An existing entry is
                        // overwritten; otherwise a new one is appended. A null new value is stored
                        // as "".
                        if (listFieldChanged.Get(listProperty[property]) != null)
                        {
                            listFieldChanged[listProperty[property]] = e.NewValue?.ToString() + string.Empty;
                        }
                        else
                        {
                            listFieldChanged.Add(listProperty[property] + string.Empty, e.NewValue?.ToString() + string.Empty);
                        }

                        if (isActivateLov)
                        {
                            isActivateLov = false;
                            ActivateLovField();
                        }
                    }

                    // Index is the row's position in detailModel.Attributes when ShowData added
                    // it, and it must fall inside the current definition count.
                    int index = detailModel.Attributes[property].Index;
                    if (index != -1 && index <= fieldPropertyGrid.PropertyDefinitions.Count - 1)
                    {
                        // Any existing '*' is stripped before one is appended, so a row edited
                        // twice still shows a single mark.
                        detailModel.Attributes[property].DisplayName = detailModel.Attributes[property].DisplayName.Replace("*", "") + "*";
                        // Editor and lov rows send only when isMoveNext is set, that is after
                        // Tab/Return. Every other type sends on each change.
                        if ((!detailModel.Attributes[property].Type.Equals("Editor") && !detailModel.Attributes[property].Type.Equals("lov")) || isMoveNext)
                        {
                            // Serializes {"value": x} and drops the outer braces, leaving an
                            // escaped fragment such as  "value": "a\"b"  with its line breaks,
                            // which is spliced into the action 6 content.
                            string newValue = new JObject(new JProperty("value", e.NewValue?.ToString() ?? "")).ToString().Substring(1);
                            newValue = newValue.Substring(0, newValue.Length - 1);

                            if (e.NewValue == null)
                            {
                                detailModel.Variables[property] = "";
                            }
                            else
                            {
                                detailModel.Variables[property] = e.NewValue;
                            }

                            // Field rows send Tag, the ID with the default marker and '*' removed
                            // but ')' kept, as property_name.
                            NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + detailModel.Attributes[property].Tag + "'," + newValue + "}");

                            // The next attribute's key is split into name and label so
                            // SetFocusOnProperty can rebuild the same "name^label" path. The last
                            // field has no next one.
                            if (index + 1 < detailModel.Attributes.Count)
                            {
                                // ElementAt takes the next entry in the dictionary's enumeration
                                // order and splits it at '^'.
                                string[] keySplit = detailModel.Attributes.ElementAt(index + 1).Key.Split('^');
                                currentCursorField = keySplit[1].Replace("*", "");
                                currentCursorFieldCategory = keySplit[0].Replace("*", "");
                                SetFocusOnProperty(ref fieldPropertyGrid, currentCursorField, currentCursorFieldCategory, index + 1);
                            }
                        }
                    }

                    lastValue = e.NewValue?.ToString() ?? "";
                    // A path that contains this text also sends the REFRESH message built from the
                    // current changes.
                    if (property.Contains("Show Express Scan Properties"))
                    {
                        EnableExpressScanning(e.NewValue.ToString());
                    }

                    // Refreshing the adapter lets the grid pick up the new '*' display name and
                    // the stored value.
                    detailModel.SelectedObj.Refresh();
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Tracks the selected field row and pulls focus back to the move-next target when a
        /// Tab/Return step landed on another row.
        /// </summary>
        private void fieldPropertyGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            string key = (fieldPropertyGrid.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "");
            if (detailModel.Attributes.ContainsKey(key))
            {
                if (fieldPropertyGrid.SelectedPropertyPath != null)
                {
                    // Moving to a different field row while the field grid is active clears
                    // lastValue.
                    if (!string.IsNullOrEmpty(currentProperty) && !currentProperty.Equals(key) && !isActiveInPropertyDefinitions)
                    {
                        lastValue = "";
                    }

                    currentProperty = key;
                    fieldDetailsLabel.Text = "Field Details" + " > " + key;
                    currentPropertyCategory = detailModel.Attributes[key].Category.Replace("*", "");
                }

                // isMoveNext is cleared before refocusing, so the selection change that follows
                // does not refocus again.
                if (!string.IsNullOrEmpty(currentCursorField) && !key.Equals(currentCursorField) && isMoveNext)
                {
                    isMoveNext = false;
                    // The index passed is that of the row just selected, not that of the target;
                    // SetFocusOnProperty still sets the target path.
                    SetFocusOnProperty(ref fieldPropertyGrid, currentCursorField, currentCursorFieldCategory, detailModel.Attributes[key].Index);
                }
            }
            else
            {
                // Category headers and an empty selection are not attribute keys. The empty
                // category then blocks revert for that selection.
                currentProperty = key;
                currentPropertyCategory = string.Empty;
            }
        }

        /// <summary>
        /// Works on the field name before '^' in currentProperty, or the whole value when there is
        /// no '^' after the first character. For example, "Qty^Label" gives "Qty".
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var name = "";
            if (!string.IsNullOrEmpty(currentProperty))
            {
                if (currentProperty.IndexOf("^") > 0)
                {
                    name = currentProperty.Substring(0, currentProperty.IndexOf("^")).Replace("*", "").Replace("\b", "");
                }
                else
                {
                    name = currentProperty.Replace("*", "").Replace("\b", "");
                }

                switch (((MenuItem)e.Source).Header as string)
                {
                    case "Delete":
                        // Action 9 asks for the field to be deleted by name. The name is also
                        // removed from listNewFields, and isNewField is set.
                        NETKeyListener.sendStringPers("'action':9, 'content':{'name':'" + name + "'}");

                        listNewFields.Remove(name);
                        isNewField = true;

                        break;

                    case "Move Field":
                        MoveForm moveForm = new MoveForm();
                        moveForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        moveForm.ShowDialog();
                        break;

                    case "Copy Field Name":
                        System.Windows.Clipboard.SetText(name);
                        break;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given property name.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// After this, the shared steps work on headerModel keys and "Page^" listProperty keys.
        /// </summary>
        void propertyGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            isActiveInPropertyDefinitions = true;
        }

        /// <summary>
        /// Handles a header edit. A Level change may discard pending changes after a confirmation,
        /// Page rows are recorded and sent as action 6, and focus moves to the next row. Any
        /// exception ends the handler silently.
        /// </summary>
        private void propertyGrid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                string property = (propertyGrid.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                property = (e.Row.FullPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                // Level and Value are Global rows and page settings are Page rows; a missing
                // category becomes "".
                string category = headerModel.Attributes[property].Category ?? "";

                if (property.Contains(level))
                {
                    // The old Value is kept so that declining the confirmation can restore it.
                    string oldValue = headerModel.Variables[valueL]?.ToString() + string.Empty;
                    currentLevel = e.NewValue?.ToString() ?? "";
                    // A new level needs a new value, so both the stored Value and the chosen LOV
                    // value are cleared first.
                    headerModel.Variables[valueL] = string.Empty;
                    lovValueLevel = string.Empty;

                    // With pending changes the level switch needs confirmation. On yes, Site makes
                    // Value read-only and sends action 1 with the Global value; any other level
                    // makes Value editable again.
                    if (listFieldChanged.Count > 0)
                    {
                        if (Util.ShowDialog("Confirm", "All changes will be discarded, are you sure want to change the level?", "Confirm"))
                        {
                            // This branch tests Contains("Site"), while the branch without pending
                            // changes tests Equals("Site").
                            if (e.NewValue.ToString().Contains("Site"))
                            {
                                headerModel.Attributes[valueL].IsReadOnly = true;
                                isReload = true;
                                NETKeyListener.sendStringPers("'action':1, 'content':{'level':'Site','value_id':'Global','value':'Global'}");
                            }
                            else
                            {
                                headerModel.Attributes[valueL].IsReadOnly = false;
                            }
                        }
                        else
                        {
                            // Declining puts back the old level and value; the Refresh at the end
                            // of the handler shows them again.
                            headerModel.Variables[property] = e.OldValue;
                            headerModel.Variables[valueL] = oldValue;
                        }
                    }
                    else if ((e.NewValue?.ToString() ?? "").Equals("Site"))
                    {
                        headerModel.Attributes[valueL].IsReadOnly = true;
                        isReload = true;
                        NETKeyListener.sendStringPers("'action':1, 'content':{'level':'Site','value_id':'Global','value':'Global'}");
                    }
                    else
                    {
                        headerModel.Attributes[valueL].IsReadOnly = false;
                    }
                }

                lastValue = e.NewValue?.ToString() ?? "";
                // Page rows are recorded under "Page^label", the key form ShowData gives them in
                // listProperty.
                if (category.Equals("Page"))
                {
                    string key = "Page^" + property.Replace("*", "");

                    if (listFieldChanged != null)
                    {
                        if (listFieldChanged.Get(listProperty[key]) != null)
                        {
                            listFieldChanged[listProperty[key]] = e.NewValue?.ToString() + string.Empty;
                        }
                        else
                        {
                            listFieldChanged.Add(listProperty[key] + string.Empty, e.NewValue?.ToString() + string.Empty);
                        }
                    }
                }

                // The LOV opens only when the level is not Site.
                if (isActivateLov && !headerModel.Variables[level].Equals("Site"))
                {
                    isActivateLov = false;
                    ActivateLovField();
                }

                if (category.Equals("Page"))
                {
                    // Page rows use their position among all header attributes as Index, and it
                    // has to fit inside the definition list.
                    int index = headerModel.Attributes[property].Index;
                    if (index != -1 && index <= propertyGrid.PropertyDefinitions.Count - 1)
                    {
                        headerModel.Attributes[property].DisplayName = headerModel.Attributes[property].DisplayName.Replace("*", "") + "*";
                        // Editor rows send only after Tab/Return, like on the field grid; every
                        // other type, including Enabled, sends on each change.
                        if ((!headerModel.Attributes[property].Type.Equals("Editor")) || isMoveNext || headerModel.Attributes[property].Type.Equals("Enabled"))
                        {
                            string newValue = new JObject(new JProperty("value", e.NewValue?.ToString() ?? "")).ToString().Substring(1);
                            newValue = newValue.Substring(0, newValue.Length - 1);

                            if (e.NewValue == null)
                            {
                                headerModel.Variables[property] = "";
                            }
                            else
                            {
                                headerModel.Variables[property] = e.NewValue;
                            }

                            // Header rows send the attribute ID as property_name.
                            NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + headerModel.Attributes[property].ID + "'," + newValue + "}");

                            // The last page setting has no next row.
                            if (index + 1 < propertyGrid.PropertyDefinitions.Count)
                            {
                                // The next row is found by its position in the definition list,
                                // and its path finds the category needed to build the selection
                                // path.
                                var nextDefinition = propertyGrid.PropertyDefinitions[index + 1];
                                currentCursorField = nextDefinition.Path;
                                currentCursorFieldCategory = headerModel.Attributes[nextDefinition.Path.Replace("*", "")].Category;
                                SetFocusOnProperty(ref propertyGrid, currentCursorField, currentCursorFieldCategory, index + 1);
                            }
                        }
                    }
                }
                else if (category.Contains("Global"))
                {
                    // A Level change marks the row and moves to Title (definition 2) when it is
                    // Site, since Value is then read-only; for other levels it moves to Value
                    // (definition 1).
                    if (property.Contains(level))
                    {
                        headerModel.Attributes[level].DisplayName =
                        headerModel.Attributes[level].DisplayName.Replace("*", "") + "*";
                        if (e.NewValue.Equals("Site"))
                        {
                            SetFocusOnProperty(ref propertyGrid, headerModel.Attributes["Title"].DisplayName, headerModel.Attributes["Title"].Category, 2);
                        }
                        else
                        {
                            SetFocusOnProperty(ref propertyGrid, headerModel.Attributes[valueL].DisplayName, headerModel.Attributes[valueL].Category, 1);
                        }
                    }
                    else if (property.Contains(valueL))
                    {
                        headerModel.Attributes[valueL].DisplayName = headerModel.Attributes[valueL].DisplayName.Replace("*", "") + "*";
                    }
                }

                // "Yes" switches to offline mode; any other value sends the online message.
                if (property.Contains("Show Offline"))
                {
                    if (e.NewValue.Equals("Yes"))
                    {
                        ChangePersMode(true);
                    }
                    else
                    {
                        ChangePersMode(false);
                    }
                }

                if (property.Contains("Show Express Scan Properties"))
                {
                    EnableExpressScanning(e.NewValue.ToString());
                }

                // Set again at the end so it holds the final new value even after the branches
                // above ran.
                lastValue = e.NewValue?.ToString() ?? "";
                headerModel.SelectedObj.Refresh();
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Marks the header grid as active, asks for a reload when moving from Value to Level, and
        /// requires a Global Value before field editing when a Page row's value is Site.
        /// </summary>
        private void propertyGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            isReload = false;
            if (headerModel != null)
            {
                isActiveInPropertyDefinitions = true;

                string key = (propertyGrid.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "");

                if (key.Equals(level))
                {
                    // The four-argument sendStringPers sends "99" with the Level row's ID.
                    if ((currentProperty ?? "").Equals(valueL))
                    {
                        isReload = true;
                        NETKeyListener.sendStringPers(
                            "99",
                            "",
                            false,
                            headerModel.Attributes[key].ID);
                    }
                }

                if (headerModel.Attributes.ContainsKey(key))
                {
                    // With no LOV value chosen, focus goes to definition 1 and a message asks for
                    // the Global Value. The field grid stays disabled until a later selection
                    // finds lovValueLevel set.
                    if (headerModel.Attributes[key].Category.Equals("Page") && headerModel.Variables[key].Equals("Site"))
                    {
                        if (string.IsNullOrEmpty(lovValueLevel))
                        {
                            SetFocusOnProperty(ref propertyGrid, headerModel.Attributes[key].DisplayName, headerModel.Attributes[key].Category, 1);
                            Util.ShowDialog("Message", "Please fill Global - Value", "Message");
                            fieldPropertyGrid.IsEnabled = false;
                        }
                        else
                        {
                            fieldPropertyGrid.IsEnabled = true;
                        }
                    }

                    currentProperty = key;
                    currentPropertyCategory = headerModel.Attributes[key].Category.Replace("*", "");
                    // Here the refocus happens only when the selection reached the target itself,
                    // using the target's own Index.
                    if (!string.IsNullOrEmpty(currentCursorField) && key.Equals(currentCursorField) && isMoveNext)
                    {
                        isMoveNext = false;
                        SetFocusOnProperty(ref propertyGrid, currentCursorField, currentCursorFieldCategory, headerModel.Attributes[currentProperty].Index);
                    }
                }
            }
        }

        /// <summary>
        /// Categories are sorted by header text. Rows are sorted by Description, which ShowData
        /// sets to the attribute count at creation, so they keep their build order, for example "0"
        /// then "1".
        /// </summary>
        void propertyGrid_Sort(object sender, DevExpress.Xpf.PropertyGrid.PropertyGridSortingEventArgs args)
        {
            if (args.SourceCollection.All(p => p.IsCategory))
            {
                args.ResultCollection = args.SourceCollection.OrderBy(x => x.Header);
            }
            else
            {
                args.ResultCollection = args.SourceCollection.OrderBy(x => Convert.ToInt32(x.Description));
            }
        }

        private void ShowData()
        {
            // Relies on Window_Loaded having created listProperty. A reload replaces the rows and
            // field lists of the last load; the XAML's Level, Value and Enabled rows stay. The rows
            // are removed one at a time, not cleared, so each grid keeps its selected row quietly,
            // and the active grid and currentProperty stay as the reply left them.
            listProperty.Clear();
            foreach (PropertyDefinitionBase added in propertyGrid.PropertyDefinitions.Where(d => d.Path != level && d.Path != valueL && d.Path != "Enabled").ToList())
            {
                propertyGrid.PropertyDefinitions.Remove(added);
            }
            foreach (PropertyDefinitionBase added in fieldPropertyGrid.PropertyDefinitions.ToList())
            {
                fieldPropertyGrid.PropertyDefinitions.Remove(added);
            }
            listAllProperty.Clear();
            addFieldOrdering.Clear();
            // A caller that sets action directly must also set json to a non-empty value, or this
            // branch replaces action with the file's contents.
            if (string.IsNullOrEmpty(json))
            {
                json = File.ReadAllText("D:\\Pers.txt");
                action =
                            JsonConvert.DeserializeObject<Beans.Parser.Action>(json);
            }
            // Fresh models replace the old ones, together with their option lists and adapters.
            headerModel = new PersonalizationModel();
            detailModel = new PersonalizationModel();

            string displayName;

            // A null action returns before the progress bar is hidden.
            if (action == null)
            {
                return;
            }

            // children[0] holds Global items (Level, Value and so on), children[1] holds page
            // settings, and children[2] up to the second to last each hold one custom field group;
            // the last child is skipped by the loop bound.
            Beans.Parser.Page root = action.content.content;
            if (root != null)
            {
                // Show Level & Value
                for (int i = 0; i < root.children[0].children.Length; i++)
                {
                    // The ACTION_NEW_FIELD item, compared case-insensitively, gets no row.
                    if (!root.children[0].children[i].properties.id.ToUpper().Equals("ACTION_NEW_FIELD"))
                    {
                        // A changed item loses the default-value marker and gets '*' so it shows
                        // as modified; the key drops the '*' again.
                        if (root.children[0].children[i].properties.is_changed)
                        {
                            displayName = root.children[0].children[i].properties.label.Replace(Util.getDefaultValueAscii(), "") + "*";
                        }
                        else
                        {
                            displayName = root.children[0].children[i].properties.label;
                        }

                        Personalization.PropertyAttributes levelAttributes;
                        // The item whose label contains "Level" supplies the choices for
                        // headerModel.Levels.
                        if (displayName.IndexOf(level) >= 0)
                        {
                            foreach (KeyValuePair<string, string> kvp in root.children[0].children[i].properties.options)
                            {
                                headerModel.Levels.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                            }
                        }

                        levelAttributes = new Personalization.PropertyAttributes();

                        levelAttributes.Category = "Global";
                        levelAttributes.IsReadOnly = false;
                        // Description holds the number of attributes before this one, which is the
                        // sort key used by propertyGrid_Sort.
                        levelAttributes.Description = headerModel.Attributes.Count.ToString() ?? "";
                        levelAttributes.DisplayName = displayName;
                        levelAttributes.ID = root.children[0].children[i].properties.id;
                        levelAttributes.Type = root.children[0].children[i].properties.type;
                        // Index is i within children[0], so it also counts a skipped
                        // ACTION_NEW_FIELD item.
                        levelAttributes.Index = i;

                        headerModel.Attributes.Add(displayName.Replace("*", ""), levelAttributes);
                        // Values are trimmed, and Util's quote marker becomes a single quote.
                        headerModel.Variables[displayName.Replace("*", "")] =
                            root.children[0].children[i].properties.value.Trim().Replace(Util.getQuoteAscii(), "'");
                    }
                }

                // Site has no value to choose, so the Value row starts read-only.
                if ((headerModel.Variables[level]?.ToString() ?? "").Equals("Site"))
                {
                    headerModel.Attributes[valueL].IsReadOnly = true;
                }
                lastValue = currentLevel = headerModel.Variables[level]?.ToString() ?? "";

                // Show Global Setting
                bool addToPage = false;
                for (int i = 0; i < root.children[1].children.Length; i++)
                {
                    if (root.children[1].children[i].properties.is_changed)
                    {
                        displayName = root.children[1].children[i].properties.label.Replace(Util.getDefaultValueAscii(), "") + "*";
                    }
                    else
                    {
                        displayName = root.children[1].children[i].properties.label;
                    }

                    // "Additional Field" items and the item named page_class get no row.
                    if (!displayName.Contains("Additional Field"))
                    {
                        if (!(root.children[1].children[i].properties.name ?? "").Equals("page_class"))
                        {
                            Personalization.PropertyAttributes globalOtherAttributes = new Personalization.PropertyAttributes();

                            globalOtherAttributes.Category = "Page";
                            globalOtherAttributes.IsReadOnly = false;
                            globalOtherAttributes.Description = headerModel.Attributes.Count.ToString() ?? "";
                            globalOtherAttributes.DisplayName = displayName;
                            globalOtherAttributes.ID = root.children[1].children[i].properties.id;
                            globalOtherAttributes.Type = root.children[1].children[i].type;
                            // Index counts the Global attributes too, matching this row's place in
                            // the header attribute list.
                            globalOtherAttributes.Index = headerModel.Attributes.Count;

                            headerModel.Attributes.Add(displayName.Replace("*", ""), globalOtherAttributes);

                            PropertyDefinitionBase itemDefinition = new PropertyDefinition();
                            itemDefinition.Header = displayName;
                            itemDefinition.Path = displayName.Replace("*", "");

                            // Enabled already has a XAML row, so it gets no definition here; its
                            // options fill headerModel.Enabled.
                            if (!displayName.Contains("Enabled"))
                            {
                                // Rows other than Title and Color show only their first line in a
                                // read-only ButtonEdit, whose button opens EditorForm.
                                if (!displayName.Contains("Title") && !displayName.Contains("Color"))
                                {
                                    DataTemplate buttonTemplate = new DataTemplate();
                                    FrameworkElementFactory button =
                                    new FrameworkElementFactory(typeof(ButtonEdit));
                                    button.Name = "PART_Editor";

                                    button.SetValue(BaseEdit.DisplayTextConverterProperty, new FirstLineConverter());
                                    button.SetValue(ButtonEdit.IsTextEditableProperty, false);
                                    button.AddHandler(
                                        ButtonEdit.DefaultButtonClickEvent,
                                        new RoutedEventHandler(Editor_DefaultButtonClick));
                                    button.SetValue(BaseEdit.DisplayTemplateProperty, Resources["SingleLineTemplate"]);
                                    button.SetValue(TextEditBase.EditNonEditableTemplateProperty, Resources["SingleLineTemplate"]);
                                    buttonTemplate.VisualTree = button;
                                    ((PropertyDefinition)itemDefinition).CellTemplate = buttonTemplate;
                                }

                                if (addToPage)
                                {
                                    propertyGrid.PropertyDefinitions.Add(itemDefinition);
                                }
                                else
                                {
                                    propertyGrid.PropertyDefinitions.Insert(i + 2, itemDefinition);
                                }
                            }
                            else
                            {
                                addToPage = true;
                                foreach (KeyValuePair<string, string> kvp in root.children[1].children[i].properties.options)
                                {
                                    headerModel.Enabled.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                }
                            }

                            headerModel.Variables[displayName.Replace("*", "")] =
                                root.children[1].children[i].properties.value.Trim().Replace(Util.getQuoteAscii(), "'");

                            // The label with the default marker and '*' removed gives the
                            // "Page^label" key that maps to the property ID.
                            listProperty.Add("Page" + "^" +
                                displayName
                                .Replace(Util.getDefaultValueAscii(), "")
                                .Replace("*", ""), root.children[1].children[i].properties.id);
                        }
                    }
                }

                // The adapter exposes Variables as properties described by Attributes. The model
                // is the DataContext so that bindings can reach its option lists.
                headerModel.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(headerModel.Variables, headerModel.Attributes);
                propertyGrid.DataContext = headerModel;
                propertyGrid.ExpandCategoriesWhenSelectedObjectChanged = true;

                // Show Custom Fields
                string propName = string.Empty;
                string category = string.Empty;
                bool isHaveChildChanged = false;
                int tabCount = 0;

                for (int i = 2; i < root.children.Length - 1; i++)
                {
                    for (int j = 0; j < root.children[i].children.Length; j++)
                    {
                        // The first child of each group starts a category padded with two more
                        // '\b' than the one before, followed by the ID prefix before '^'. For
                        // example, IDs "Qty^..." then "Price^..." give "\b\bQty" then
                        // "\b\b\b\bPrice". fieldPropertyGrid_Sort relies on this padding for group
                        // order.
                        if (j == 0)
                        {
                            tabCount = tabCount + 2;
                            category = new string('\b', tabCount) + root.children[i].children[j].properties.id.Substring(0, root.children[i].children[j].properties.id.IndexOf("^"));
                            propName = root.children[i].children[j].properties.id.Substring(0, root.children[i].children[j].properties.id.IndexOf("^"));
                        }

                        // HEADING items add no row; their label without '+' only renames the field
                        // for the rows that follow.
                        if (root.children[i].children[j].properties.id.ToUpper().Contains("HEADING"))
                        {
                            propName = root.children[i].children[j].properties.label.Replace("+", "").Trim();
                        }
                        else
                        {
                            bool isDisabled = false;
                            // The DFF Name row is read-only.
                            if (root.children[i].children[j].properties.label.Replace(Util.getDefaultValueAscii(), "").Equals("DFF Name"))
                            {
                                isDisabled = true;
                            }

                            if (propName[0] == '*' && !listNewFields.Contains(propName))
                            {
                                listNewFields.Add(propName);
                            }

                            // A Delete button marks the field as removable and adds no row.
                            if (root.children[i].children[j].type.Equals("button", StringComparison.OrdinalIgnoreCase) &&
                                root.children[i].children[j].properties.label.Equals("delete", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!listNewFields.Contains(propName))
                                {
                                    listNewFields.Add(propName);
                                }
                            }
                            else
                            {
                                if (root.children[i].children[j].properties.is_changed)
                                {
                                    displayName = root.children[i].children[j].properties.label.Replace(Util.getDefaultValueAscii(), "") + "*";
                                    isHaveChildChanged = true;
                                }
                                else
                                {
                                    displayName = root.children[i].children[j].properties.label;
                                }

                                // The first row that finds the default marker in the category
                                // swaps it for '*'; after that the marker is gone for the rest of
                                // the group.
                                if (category.Contains(Util.getDefaultValueAscii()))
                                {
                                    category = category.Replace(Util.getDefaultValueAscii(), "") + "*";
                                }

                                listProperty.Add(category.Replace("\b", "").Replace("*", "") + "^" + root.children[i].children[j].properties.label.Replace(Util.getDefaultValueAscii(), ""),
                                    root.children[i].children[j].properties.id.Replace(Util.getDefaultValueAscii(), "").Replace("*", ""));

                                DataRow dr = listAllProperty.NewRow();
                                dr[0] = "" + category.Replace("\b", "").Replace("*", "");
                                dr[1] = "" + root.children[i].children[j].properties.id.Replace(Util.getDefaultValueAscii(), "").Replace("*", "");
                                // TabCount is the number of '\b' characters: "\b\bQty" splits into
                                // three parts, giving 2.
                                dr[2] = category.Split('\b').Length - 1;
                                listAllProperty.Rows.Add(dr);

                                // Single quotes are doubled for the DataTable filter, so a name is
                                // added only once and Order counts from 1.
                                DataRow[] result = addFieldOrdering.Select("Name='" + propName.Replace("*", "").Replace(Util.getDefaultValueAscii(), "").Replace("'", "''") + "'");
                                DataRow addFieldDr = null;
                                if (result.Length == 0)
                                {
                                    addFieldDr = addFieldOrdering.NewRow();
                                    addFieldDr["Name"] = propName.Replace("*", "").Replace(Util.getDefaultValueAscii(), "");
                                    addFieldDr["Order"] = addFieldOrdering.Rows.Count + 1;
                                    addFieldDr["FullName"] = category;

                                    if (propName[0] == '*')
                                    {
                                        addFieldDr["IsCustom"] = 1;
                                    }
                                    else
                                    {
                                        addFieldDr["IsCustom"] = 0;
                                    }
                                    addFieldOrdering.Rows.Add(addFieldDr);
                                }
                                addFieldDr = null;

                                // Removes '*', spaces and anything outside [0-9a-zA-Z_], with a
                                // 500 ms regex timeout; for example, "Unit Price (USD)" becomes
                                // "UnitPriceUSD". propName is overwritten, so later rows of the
                                // group see the name without '*'.
                                propName = Regex.Replace(propName.Replace("*", "").Replace(" ", ""), @"[^0-9a-zA-Z_]+", "", RegexOptions.None, TimeSpan.FromMilliseconds(500));
                                Personalization.PropertyAttributes columnAttributes = new Personalization.PropertyAttributes();

                                columnAttributes.Category = category;
                                columnAttributes.IsReadOnly = isDisabled;
                                columnAttributes.Description = detailModel.Attributes.Count.ToString() ?? "";
                                columnAttributes.DisplayName = displayName;
                                // ID also drops ')', while Tag keeps it; Tag is the name that
                                // action 6 sends for field rows.
                                columnAttributes.ID = root.children[i].children[j].properties.id.Replace(Util.getDefaultValueAscii(), "").Replace("*", "").Replace(")", "");
                                columnAttributes.Tag = root.children[i].children[j].properties.id.Replace(Util.getDefaultValueAscii(), "").Replace("*", "");
                                columnAttributes.Type = root.children[i].children[j].type;
                                columnAttributes.Index = detailModel.Attributes.Count;

                                string keyLabel = displayName;
                                // Every label that contains "Custom Ratio" shares one key, so only
                                // the first such row gets an attribute.
                                if (keyLabel.IndexOf("Custom Ratio") >= 0)
                                {
                                    keyLabel = "Custom Ratio";
                                }

                                if (!detailModel.Attributes.ContainsKey(propName.Replace("*", "") + "^" + keyLabel.Replace("*", "")))
                                {
                                    detailModel.Attributes.Add(propName.Replace("*", "") + "^" + keyLabel.Replace("*", ""), columnAttributes);
                                }

                                PropertyDefinitionBase itemDefinition = new PropertyDefinition();
                                itemDefinition.Header = displayName;
                                // Tag and Description hold the count after the add, so a row whose
                                // attribute was skipped as a duplicate repeats the previous
                                // number.
                                itemDefinition.Tag = detailModel.Attributes.Count.ToString() ?? "";
                                itemDefinition.Description = detailModel.Attributes.Count.ToString() ?? "";
                                itemDefinition.Name = propName.Replace("*", "") + "_" + Regex.Replace(keyLabel.Replace("*", "").Replace(" ", ""), @"[^0-9a-zA-Z_]+", "", RegexOptions.None, TimeSpan.FromMilliseconds(500));
                                // The Path equals the detailModel key, so the adapter finds the
                                // value, and the handlers strip it back to this key.
                                itemDefinition.Path = propName.Replace("*", "") + "^" + keyLabel.Replace("*", "");

                                var key = displayName.Replace("*", "");
                                if (key == "Rendered" || key == "Alter Case" || key == "Value Type" || key == "LOV Source Type" ||
                                    key == "Type" || key == "Action" || key == "Content Type" || key == "Cache Scope" ||
                                    key == "Attachment Type" || key == "Size Option" || key == "Render Type")
                                {
                                    // Option lists are refilled only while at least one of them is
                                    // still empty. The list for this key is cleared and then
                                    // filled from this row's options.
                                    if (detailModel.Rendered.Count == 0 ||
                                    detailModel.AlterCase.Count == 0 || detailModel.ValueType.Count == 0 ||
                                    detailModel.LOVSourceType.Count == 0 || detailModel.WSType.Count == 0 ||
                                    detailModel.OperationType.Count == 0 || detailModel.ContentType.Count == 0 ||
                                    detailModel.CacheScope.Count == 0 || detailModel.AttachmentType.Count == 0 ||
                                    detailModel.SizeOption.Count == 0 || detailModel.RenderType.Count == 0 ||
                                    detailModel.AuthType.Count == 0)
                                    {
                                        if (key.Equals("Rendered"))
                                        {
                                            detailModel.Rendered.Clear();
                                        }

                                        if (key.Equals("Alter Case"))
                                        {
                                            detailModel.AlterCase.Clear();
                                        }

                                        if (key.Equals("Value Type"))
                                        {
                                            detailModel.ValueType.Clear();
                                        }

                                        if (key.Equals("LOV Source Type"))
                                        {
                                            detailModel.LOVSourceType.Clear();
                                        }

                                        if (key.Equals("Type"))
                                        {
                                            detailModel.WSType.Clear();
                                        }

                                        if (key.Equals("Action"))
                                        {
                                            detailModel.OperationType.Clear();
                                        }

                                        if (key.Equals("Content Type"))
                                        {
                                            detailModel.ContentType.Clear();
                                        }

                                        if (key.Equals("Cache Scope"))
                                        {
                                            detailModel.CacheScope.Clear();
                                        }

                                        if (key.Equals("Attachment Type"))
                                        {
                                            detailModel.AttachmentType.Clear();
                                        }

                                        if (key.Equals("Size Option"))
                                        {
                                            detailModel.SizeOption.Clear();
                                        }

                                        if (key.Equals("Render Type"))
                                        {
                                            detailModel.RenderType.Clear();
                                        }

                                        if (key.Equals("Auth Type"))
                                        {
                                            detailModel.AuthType.Clear();
                                        }

                                        foreach (KeyValuePair<string, string> kvp in root.children[i].children[j].properties.options)
                                        {
                                            if (key.Equals("Rendered"))
                                            {
                                                detailModel.Rendered.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }
                                            else if (key.Equals("Alter Case"))
                                            {
                                                detailModel.AlterCase.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }
                                            else if (key.Equals("Value Type"))
                                            {
                                                detailModel.ValueType.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }
                                            else if (key.Equals("LOV Source Type"))
                                            {
                                                detailModel.LOVSourceType.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }

                                            if (key.Equals("Type"))
                                            {
                                                detailModel.WSType.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }

                                            if (key.Equals("Action"))
                                            {
                                                detailModel.OperationType.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }

                                            if (key.Equals("Content Type"))
                                            {
                                                detailModel.ContentType.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }

                                            if (key.Equals("Cache Scope"))
                                            {
                                                detailModel.CacheScope.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }

                                            if (key.Equals("Attachment Type"))
                                            {
                                                detailModel.AttachmentType.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }

                                            if (key.Equals("Size Option"))
                                            {
                                                detailModel.SizeOption.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }

                                            if (key.Equals("Render Type"))
                                            {
                                                detailModel.RenderType.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }

                                            if (key.Equals("Auth Type"))
                                            {
                                                detailModel.AuthType.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                                            }
                                        }
                                    }

                                    {
                                        // The combo binds to the model list named after the key
                                        // without spaces, with Type bound to WSType and Action to
                                        // OperationType. Both value and display use the pair's
                                        // Value.
                                        ComboBoxEditSettings itemEditor = new ComboBoxEditSettings();
                                        if (key.Equals("Type"))
                                        {
                                            itemEditor.SetBinding(LookUpEditSettingsBase.ItemsSourceProperty, new System.Windows.Data.Binding("WSType"));
                                        }
                                        else if (key.Equals("Action"))
                                        {
                                            itemEditor.SetBinding(LookUpEditSettingsBase.ItemsSourceProperty, new System.Windows.Data.Binding("OperationType"));
                                        }
                                        else
                                        {
                                            itemEditor.SetBinding(LookUpEditSettingsBase.ItemsSourceProperty, new System.Windows.Data.Binding(key.Replace(" ", "")));
                                        }

                                        itemEditor.ValueMember = valueL;
                                        itemEditor.DisplayMember = valueL;

                                        ((PropertyDefinition)itemDefinition).EditSettings = itemEditor;
                                    }
                                }
                                else if (key == "Date Format" || key == "Rendered Logic" || key == "Subsequent Value" ||
                                    key.Contains("On ") || key.Contains("Before ") || key.Contains("After ") || key.Contains("Statement") ||
                                    key == "Request Content" || key == "Script" ||
                                    key == "Column Map" || key.ToLower().Contains("function"))
                                {
                                    DataTemplate buttonTemplate = new DataTemplate();
                                    FrameworkElementFactory button =
                                        new FrameworkElementFactory(typeof(ButtonEdit));
                                    button.Name = "PART_Editor";

                                    button.SetValue(BaseEdit.DisplayTextConverterProperty, new FirstLineConverter());
                                    button.AddHandler(
                                        ButtonEdit.DefaultButtonClickEvent,
                                        new RoutedEventHandler(Editor_DefaultButtonClick));
                                    button.SetValue(BaseEdit.DisplayTemplateProperty, Resources["SingleLineTemplate"]);
                                    button.SetValue(TextEditBase.EditNonEditableTemplateProperty, Resources["SingleLineTemplate"]);
                                    buttonTemplate.VisualTree = button;
                                    ((PropertyDefinition)itemDefinition).CellTemplate = buttonTemplate;
                                }

                                // Every row that reaches this point gets a definition, even when
                                // its attribute was skipped as a duplicate.
                                fieldPropertyGrid.PropertyDefinitions.Add(itemDefinition);

                                if ((key == "Rendered" || key == "Alter Case" || key == "Value Type" || key == "LOV Source Type") && !string.IsNullOrEmpty(root.children[i].children[j].properties.value))
                                {
                                    // These values get their first character upper-cased, so "yes"
                                    // becomes "Yes". An empty or null value is stored below as "".
                                    detailModel.Variables[propName.Replace("*", "") + "^" + displayName.Replace("*", "")] = String.Concat(root.children[i].children[j].properties.value.ToUpper()[0].ToString(), root.children[i].children[j].properties.value.Substring(1)).Replace(Util.getQuoteAscii(), "'");
                                }
                                else if ((root.children[i].children[j].type ?? "").ToLower() == "propertycheckbox")
                                {
                                    detailModel.Variables[propName.Replace("*", "") + "^" + displayName.Replace("*", "")] =
                                                root.children[i].children[j].properties.@checked;
                                }
                                else
                                {
                                    detailModel.Variables[propName.Replace("*", "") + "^" + displayName.Replace("*", "")] =
                                        (root.children[i].children[j].properties.value ?? "").Replace(Util.getQuoteAscii(), "'");
                                }

                            }
                        }
                    }

                    // Any changed row in the group adds '*' to the category of every attribute
                    // whose key contains the last propName followed by '^'.
                    if (isHaveChildChanged)
                    {
                        foreach (KeyValuePair<string, Personalization.PropertyAttributes> kvp in detailModel.Attributes.Where(
                            x => x.Key.Contains(propName + "^")))
                        {
                            detailModel.Attributes[kvp.Key].Category = detailModel.Attributes[kvp.Key].Category + "*";
                        }
                    }
                    isHaveChildChanged = false;
                }

                detailModel.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(detailModel.Variables, detailModel.Attributes);
                fieldPropertyGrid.DataContext = detailModel;
            }

            // Hidden only on the path that built both models.
            progressBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Invoke runs setDefaultValue on the UI thread and blocks the caller until it finishes.
        /// </summary>
        public void ShowDefaultValue(string value)
        {
            Dispatcher.Invoke(new System.Action(() =>
            {
                setDefaultValue(value);
            }));
        }

        /// <summary>
        /// Writes a value into the active grid's current property, reselects it, sends action 6 and
        /// records the change. A null value is taken as an empty string. Only exactly "true" or
        /// "false" becomes a bool.
        /// </summary>
        public void setDefaultValue(string value)
        {
            string key = string.Empty;
            value = value ?? "";
            // Same brace-stripping step as the grid handlers, giving the value fragment of action
            // 6.
            string newProp = new JObject(new JProperty("value", value)).ToString().Substring(1);
            newProp = newProp.Substring(0, newProp.Length - 1);

            if (isActiveInPropertyDefinitions)
            {
                // Page rows are keyed by label in headerModel and by "Page^label" in listProperty.
                key = currentProperty.Replace("*", "");

                // Only the exact lowercase texts become bools; "True" stays a string.
                if (value.Equals("false") || value.Equals("true"))
                {
                    headerModel.Variables[key] = bool.Parse(value);
                }
                else
                {
                    headerModel.Variables[key] = value;
                }

                // A new adapter and a reset DataContext make the grid read the new value;
                // reselecting the path keeps the row in view.
                headerModel.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(headerModel.Variables, headerModel.Attributes);
                propertyGrid.DataContext = headerModel;
                propertyGrid.SelectedPropertyPath = key;
                NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + headerModel.Attributes[key].ID + "'," + newProp + "}");
                // After sending, the key gets the "Page^" prefix so the listProperty lookup below
                // matches the Page row keys.
                key = "Page" + "^" + key;
            }
            else
            {
                key = currentProperty.Replace("*", "");

                if (value.Equals("false") || value.Equals("true"))
                {
                    detailModel.Variables[key] = bool.Parse(value);
                }
                else
                {
                    detailModel.Variables[key] = value;
                }

                detailModel.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(detailModel.Variables, detailModel.Attributes);
                fieldPropertyGrid.DataContext = detailModel;
                fieldPropertyGrid.SelectedPropertyPath = key;
                NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + detailModel.Attributes[key].Tag + "'," + newProp + "}");
            }

            if (listFieldChanged != null)
            {
                // The change is recorded under the row's property ID, overwriting an earlier
                // value.
                if (listFieldChanged.Get(listProperty[key]) != null)
                {
                    listFieldChanged[listProperty[key]] = value + string.Empty;
                }
                else
                {
                    listFieldChanged.Add(listProperty[key] + string.Empty, value + string.Empty);
                }
            }

            progressBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs ShowData synchronously on the UI thread at Render priority.
        /// </summary>
        public void ShowPersonalization()
        {
            Dispatcher.Invoke(new System.Action(() =>
            {
                ShowData();
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Dispatches on the clicked button's Name. Actions are collected in responseBuilder and
        /// sent after the switch; Default, Page Wizard, Save and any unknown name also go through
        /// CloseObject before that send.
        /// </summary>
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder responseBuilder = new StringBuilder();
            string name = ((Button)e.Source).Name ?? "";

            switch (name)
            {
                case "tbtnBarcode":
                    Util.barPersonalizationForm = new BarPersonalizationForm();
                    Util.barPersonalizationForm.WindowState = WindowState.Maximized;
                    Util.barPersonalizationForm.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                    Util.barPersonalizationForm.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
                    Util.barPersonalizationForm.ResizeMode = ResizeMode.NoResize;
                    Util.barPersonalizationForm.ShowDialog();
                    break;

                case "tbtnCancel":
                    responseBuilder.Append("'action':5");
                    // Cancel closes the window here but skips CloseObject, then sends action 5
                    // below.
                    Close();
                    break;

                case "tbtnDefault":
                    if (Util.ShowDialog("Confirm", "Are you sure you want to reset?", "Confirm"))
                    {
                        responseBuilder.Append("'action':4");
                    }
                    else
                    {
                        // Declining the reset returns at once, so nothing is sent or cleared.
                        return;
                    }
                    break;

                case "tbtnInfo":
                case "tbtnNew":
                    isNewField = true;
                    progressBar.Visibility = Visibility.Visible;
                    // When a DFFForm is already referenced, nothing opens and the progress bar
                    // stays visible.
                    if (Util.dffForm == null)
                    {
                        Util.dffForm = new DFFForm();
                        Util.dffForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        Util.dffForm.ShowDialog();
                    }
                    break;

                case "tbtnPageWizard":
                    isNeedCancel = false;
                    Close();
                    break;

                case "tbtnSave":
                    responseBuilder.Append("'action':3");
                    break;

                case "tbtnRevert":
                    progressBar.Visibility = Visibility.Visible;
                    // Revert skips the Level and Value rows and any selection without a category,
                    // such as a category header.
                    if (currentProperty != null && !currentProperty.Replace("*", "").Equals(level) && !currentProperty.Replace("*", "").Equals(valueL) && !string.IsNullOrEmpty(currentPropertyCategory))
                    {
                        // Header rows need the "Page^" prefix to find their ID in listProperty;
                        // field rows use the path as it is.
                        NETKeyListener.sendStringPers("'action':7, 'content':{'property_name':'" + listProperty[(isActiveInPropertyDefinitions ? "Page^" : "") + currentProperty.Replace("*", "")] + "'}");
                    }
                    break;
            }

            // Every button other than Barcode, Cancel, New, Info and Revert clears the form's state
            // and closes it here.
            if (!name.Equals("tbtnBarcode", StringComparison.OrdinalIgnoreCase) &&
                !name.Equals("tbtnCancel", StringComparison.OrdinalIgnoreCase) &&
                !name.Equals("tbtnNew", StringComparison.OrdinalIgnoreCase) &&
                !name.Equals("tbtnInfo", StringComparison.OrdinalIgnoreCase) &&
                !name.Equals("tbtnRevert", StringComparison.OrdinalIgnoreCase))
            {
                CloseObject();
            }

            if (!string.IsNullOrEmpty(responseBuilder.ToString()))
            {
                NETKeyListener.sendStringPers(responseBuilder.ToString());
            }

            responseBuilder = null;
        }

        /// <summary>
        /// Focuses the definition at index when it exists, then selects the path "category^name".
        /// The path is set even when the index is out of range.
        /// </summary>
        private void SetFocusOnProperty(ref PropertyGridControlEx propGrid, string propertyName, string category, int index)
        {
            if (index < propGrid.PropertyDefinitions.Count)
            {
                propGrid.PropertyDefinitions.ElementAt(index).Focus();
            }

            propGrid.SelectedPropertyPath = category + "^" + propertyName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Every collection the handlers and ShowData use is created here, so this must run
            // before them.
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
            addFieldOrdering.Columns.Add("Order", typeof(int));
            addFieldOrdering.Columns.Add("FullName");
            addFieldOrdering.Columns.Add("IsCustom");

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
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            Util.isLov = false;

            propertyGrid.HeaderColumnWidth = new GridLength(0.2, GridUnitType.Star);
            fieldPropertyGrid.HeaderColumnWidth = new GridLength(0.2, GridUnitType.Star);

            // Sends "33" once the form is ready and shows the progress bar until ShowData or
            // setDefaultValue hides it.
            NETKeyListener.sendString("33", "", "");
            progressBar.Visibility = Visibility.Visible;
            Util.hideWindowClose(new WindowInteropHelper(this).Handle);
        }

        /// <summary>
        /// F1 shows the selected row's Description, which ShowData sets to a sequence number. F2
        /// saves, F3 cancels and F4 resets after a confirmation, each followed by CloseObject.
        /// Tab/Return arm the LOV or the move to the next row, F5 reverts the current row, and F6
        /// closes.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            string key = "";
            switch (e.Key)
            {
                case Key.F1:
                    if (isActiveInPropertyDefinitions && propertyGrid.SelectedPropertyPath != null)
                    {
                        // Spaces are removed as well, so only attribute keys without spaces match.
                        key = propertyGrid.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "");

                        if (headerModel.Attributes.ContainsKey(key))
                        {
                            Util.ShowDialog(key + " Information", headerModel.Attributes[key].Description ?? "", "Message");
                        }
                    }
                    else if (!isActiveInPropertyDefinitions && fieldPropertyGrid.SelectedPropertyPath != null)
                    {
                        key = fieldPropertyGrid.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "");

                        if (detailModel.Attributes.ContainsKey(key))
                        {
                            Util.ShowDialog(key + " Information", detailModel.Attributes[key].Description ?? "", "Message");
                        }
                    }
                    break;

                case Key.F2:
                    NETKeyListener.sendStringPers("'action':3");
                    CloseObject();
                    break;

                case Key.F3:
                    NETKeyListener.sendStringPers("'action':5");
                    CloseObject();
                    break;

                case Key.F4:
                    if (Util.ShowDialog("Confirm", "Are you sure you want to reset?", "Confirm"))
                    {
                        NETKeyListener.sendStringPers("'action':4");
                        CloseObject();
                    }
                    break;

                case Key.Tab:
                case Key.Return:
                    // Tab/Return are handled only after a move-next target has been set by an
                    // earlier edit.
                    if (!string.IsNullOrEmpty(currentCursorFieldCategory))
                    {
                        if (listLovField.Get(currentPropertyCategory.Replace("*", "") + "^" + currentProperty.Replace("*", "")) != null)
                        {
                            isActivateLov = true;
                        }
                        else
                        {
                            isMoveNext = true;
                        }

                        if (isActiveInPropertyDefinitions && propertyGrid.SelectedPropertyPath != null)
                        {
                            key = propertyGrid.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "").Replace("\b", "");
                            if (headerModel.Attributes.ContainsKey(key) && headerModel.Attributes[key].Index != -1)
                            {
                                // An empty value on a key that matches opens the LOV at once;
                                // ActivateLovField still checks listLovField itself.
                                if (headerModel.Variables[key].Equals(""))
                                {
                                    ActivateLovField();
                                }
                            }
                        }
                        else if (!isActiveInPropertyDefinitions && fieldPropertyGrid.SelectedPropertyPath != null)
                        {
                            key = fieldPropertyGrid.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "").Replace("\b", "").Replace(")", "");
                            if (detailModel.Attributes.ContainsKey(key) && detailModel.Attributes[key].Index != -1)
                            {
                                if (detailModel.Variables[key].Equals(""))
                                {
                                    ActivateLovField();
                                }
                            }
                        }
                    }
                    break;

                case Key.F5:
                    progressBar.Visibility = Visibility.Visible;
                    // Same revert rule and key lookup as the Revert toolbar button.
                    if (currentProperty != null && !currentProperty.Replace("*", "").Equals(level) && !currentProperty.Replace("*", "").Equals(valueL) && !string.IsNullOrEmpty(currentPropertyCategory))
                    {
                        NETKeyListener.sendStringPers("'action':7, 'content':{'property_name':'" + listProperty[(isActiveInPropertyDefinitions ? "Page^" : "") + currentProperty.Replace("*", "")] + "'}");
                    }
                    break;

                case Key.F6:
                    isNeedCancel = false;
                    Close();
                    // F6 closes and drops the global reference without clearing the lists.
                    Util.personalizationForm = null;
                    break;
            }
        }

        /// <summary>
        /// Sorts categories descending with each '\b' read as '1'. Since '1' sorts below letters,
        /// "11Qty" comes before "1111Price", so groups keep the order ShowData gave them when names
        /// start with a letter. Rows keep their numeric Description order.
        /// </summary>
        void fieldPropertyGrid_Sort(object sender, DevExpress.Xpf.PropertyGrid.PropertyGridSortingEventArgs args)
        {
            if (args.SourceCollection.All(p => p.IsCategory))
            {
                args.ResultCollection = args.SourceCollection.OrderByDescending(x => x.Header.Replace("\b", "1"));
            }
            else
            {
                args.ResultCollection = args.SourceCollection.OrderBy(x => Convert.ToInt32(x.Description));
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // A pending request reopens the barcode personalization form maximized and modal, and
            // clears the flag first so it opens once.
            if (Util.isNeedCloseBarPers)
            {
                Util.isNeedCloseBarPers = false;
                Util.barPersonalizationForm = new BarPersonalizationForm();
                Util.barPersonalizationForm.WindowState = WindowState.Maximized;
                Util.barPersonalizationForm.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                Util.barPersonalizationForm.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
                Util.barPersonalizationForm.ResizeMode = ResizeMode.NoResize;
                Util.barPersonalizationForm.ShowDialog();
            }

            // Only a state saved since the last restore is put back; null means none.
            if (memoEdit != null && lastPopupValue != null)
            {
                // Puts back the text, caret and selection saved when the popup closed, then
                // reopens the popup and clears the saved text so that the next activation does not
                // reopen it again.
                memoEdit.EditValue = lastPopupValue;
                memoEdit.CaretIndex = lastCaretIndex;
                memoEdit.SelectionStart = lastCursorPos;
                memoEdit.SelectionLength = 0;
                memoEdit.ShowPopup();
                lastPopupValue = null;
            }
        }

        void memoEdit_PopupClosing(object sender, ClosingPopupEventArgs e)
        {
            if (PopupBaseEditHelper.GetPopup(memoEdit) != null)
            {
                // Takes the first TextEdit in the popup's visual tree and saves its text (null as
                // ""), caret index and selection start.
                var edit = LayoutTreeHelper.GetVisualChildren(((Popup)PopupBaseEditHelper.GetPopup(memoEdit)).Child).OfType<TextEdit>().FirstOrDefault();
                lastPopupValue = edit.EditValue?.ToString() ?? "";
                lastCaretIndex = edit.CaretIndex;
                lastCursorPos = edit.SelectionStart;
            }
        }

        /// <summary>
        /// Unsubscribes and forgets the memo editor and its saved popup text, so Window_Activated
        /// stops reopening its popup.
        /// </summary>
        void propertyGrid_HiddenEditor(object sender, PropertyGridEditorEventArgs args)
        {
            if (args.Editor is MemoEdit)
            {
                memoEdit.PopupClosing -= memoEdit_PopupClosing;
                memoEdit = null;
                lastPopupValue = null;
            }
        }

        /// <summary>
        /// Keeps the shown memo editor and subscribes to its popup closing, so that the popup state
        /// can be saved; HiddenEditor undoes both.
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
        /// Finds the edit that owns the clicked button and opens a 1000 by 800 EditorForm holding
        /// its current text. When the dialog returns true, focus moves to the next element in the
        /// active grid.
        /// </summary>
        void Editor_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            BaseEdit editor = BaseEdit.GetOwnerEdit((DependencyObject)sender);

            if (editor == null)
            {
                return;
            }

            var editorForm = new EditorForm
            {
                baseEdit = editor,
                Height = 800,
                Width = 1000,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            editorForm.getEditor().AppendText(editor.EditValue?.ToString() ?? "");

            if (editorForm.ShowDialog() == true)
            {
                if (isActiveInPropertyDefinitions)
                {
                    propertyGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else
                {
                    fieldPropertyGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
    }
}
