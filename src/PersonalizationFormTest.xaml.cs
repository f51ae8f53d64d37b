/*
 * Shows the personalization settings of a parsed page tree (the Beans.Parser.Action in action) in
 * two DevExpress property grids and relays every edit as a message through NETKeyListener.
 * ShowData fills headerModel from the Global and Page nodes and detailModel from each field group,
 * and it fills listProperty, which maps a row key to its property id. The grid handlers mark
 * edited rows with a trailing '*', record the new value in listFieldChanged under that id, send
 * it, and move focus to the next row. isActiveInPropertyDefinitions, set by focus and selection,
 * decides which grid and model the LOV, default-value, revert and F1 paths work on. Window_Loaded
 * must run before ShowData because it creates the collections that ShowData clears and fills, and
 * the toolbar buttons and function keys send the closing actions and empty that state through
 * CloseObject.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.PropertyGrid;
using FlexiDesktop.Controls;
using FlexiDesktop.Event;
using FlexiDesktop.Personalization;
using FlexiDesktop.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using PropertyAttributes = FlexiDesktop.Personalization.PropertyAttributes;

namespace FlexiDesktop
{
    public partial class PersonalizationFormTest : Window, INotifyCollectionChanged
    {
        /// <summary>
        /// Set to the new value whenever a header row whose path contains "Level" changes.
        /// </summary>
        public string currentLevel;
        public string json;
        /// <summary>
        /// Maps a property id, taken from listProperty, to the latest value as text. It is created
        /// in Window_Loaded, emptied and nulled by CloseObject, and its entries are what
        /// ChangePersMode and EnableExpressScanning serialize.
        /// </summary>
        public NameValueCollection listFieldChanged;
        /// <summary>
        /// Maps a row key to its property id. Page rows use "Page^label", and field rows use
        /// "category^label" with the category's '\b' and '*' removed.
        /// </summary>
        public NameValueCollection listProperty;
        /// <summary>
        /// Only membership is tested, with keys of the form "category^path". A hit makes Tab or
        /// Return and ActivateLovField treat the row as a list-of-values row.
        /// </summary>
        public NameValueCollection listLovField;
        /// <summary>
        /// True while the header grid (propertyGrid) has focus or selection, and false after the
        /// field grid gains focus. It picks the model, key format and message field used by
        /// ActivateLovField, setDefaultValue, revert and F1.
        /// </summary>
        private bool isActiveInPropertyDefinitions;
        /// <summary>
        /// True from Window_Loaded on. CloseObject, the page wizard button and F6 set it to false.
        /// </summary>
        public bool isNeedCancel;
        /// <summary>
        /// Read into headerModel's "Value" once the LOV dialog closes. It is cleared when Level
        /// changes, and propertyGrid_SelectionChanged checks whether it is empty.
        /// </summary>
        public string lovValueLevel;
        /// <summary>
        /// Read into the selected field row once the LOV dialog closes.
        /// </summary>
        public string lovValueDFF;
        public bool isNewField;
        public string dffAppId;
        public string dffTitleId;
        public NameValueCollection listDffField;
        public bool hasDff;
        /// <summary>
        /// Set by Tab or Return on a row found in listLovField. A CellValueChanged handler consumes
        /// it and opens the LOV after it has recorded the value.
        /// </summary>
        public bool isActivateLov;
        /// <summary>
        /// Set by Tab or Return on any other row. It lets Editor and lov rows send their value and
        /// move on, and the SelectionChanged handlers clear it.
        /// </summary>
        public bool isMoveNext;
        /// <summary>
        /// Names of custom fields (those starting with '*') and of fields that carry a delete
        /// button, each added once per load. The Delete menu item removes entries.
        /// </summary>
        public ArrayList listNewFields;
        public ArrayList listFieldName;
        /// <summary>
        /// The selected row's path with '*' and angle brackets removed. Revert, setDefaultValue and
        /// the menu items act on this row.
        /// </summary>
        public string currentProperty;
        public string currentPropertyCategory;
        /// <summary>
        /// The next row to focus after an edit, and its category, which SetFocusOnProperty joins
        /// into "category^name". Tab and Return do nothing special until an edit has set the
        /// category.
        /// </summary>
        private string currentCursorField;
        private string currentCursorFieldCategory;
        /// <summary>
        /// One row per field property: the plain category, the cleaned id, and the count of leading
        /// '\b' characters in the category.
        /// </summary>
        public DataTable listAllProperty;
        /// <summary>
        /// One row per distinct field name, holding a 1-based Order, the category as built (with
        /// '\b' and any '*') and an IsCustom flag of 1 or 0.
        /// </summary>
        public DataTable addFieldOrdering;
        public DataTable category;
        public bool isOfflineMode;
        /// <summary>
        /// The parsed page tree that ShowData reads. When json is empty, ShowData loads it from a
        /// file.
        /// </summary>
        public Beans.Parser.Action action;
        public bool isLevelChanged;
        /// <summary>
        /// Set when a message that reloads the form is sent, such as choosing Site or leaving Value
        /// for Level. Each header selection change resets it.
        /// </summary>
        public bool isReload;
        /// <summary>
        /// The last value written through either grid. It starts as the Level value and is cleared
        /// when the field grid moves to a different row.
        /// </summary>
        public string lastValue;

        /// <summary>
        /// Model of the header grid: Global and Page rows, keyed by label without '*'.
        /// </summary>
        public PersonalizationModel headerModel;
        /// <summary>
        /// Model of the field grid: rows keyed "fieldName^label", where fieldName keeps only
        /// letters, digits and '_'.
        /// </summary>
        public PersonalizationModel detailModel;

        /// <summary>
        /// The memo editor currently shown in the header grid. While one is shown, its popup text,
        /// caret and selection are saved when the popup closes so that Window_Activated can reopen
        /// it.
        /// </summary>
        private MemoEdit memoEdit;
        private string lastPopupValue;
        private int lastCursorPos;
        private int lastCaretIndex;

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public PersonalizationFormTest()
        {
            InitializeComponent();
        }

        #region Function
        /// <summary>
        /// Opens the list-of-values dialog for the selected row of the active grid and writes the
        /// chosen value back into that grid's model. It does nothing unless the row's
        /// "category^path" key is in listLovField. The chosen value is read from lovValueLevel or
        /// lovValueDFF after the modal dialog returns; this method never sets those fields.
        /// </summary>
        public void ActivateLovField()
        {
            string key = String.Empty;

            if (isActiveInPropertyDefinitions && propertyGrid.SelectedPropertyPath != null)
            {
                // Header categories are used as they are ("Global", "Page"). Field categories are
                // stripped of the '\b' indentation and the changed '*' that ShowData adds, so the
                // key matches listLovField.
                key = headerModel.Attributes[propertyGrid.SelectedPropertyPath].Category + "^" + propertyGrid.SelectedPropertyPath.Replace("*", "");
            }
            else if (!isActiveInPropertyDefinitions && fieldPropertyGrid.SelectedPropertyPath != null)
            {
                key = detailModel.Attributes[fieldPropertyGrid.SelectedPropertyPath].Category.Replace("\b", "").Replace("*", "") + "^" + fieldPropertyGrid.SelectedPropertyPath.Replace("*", "");
            }

            // An empty key means no row was selected in the active grid, and then nothing happens.
            if (!String.IsNullOrEmpty(key) && listLovField.Get(key) != null)
            {
                // This matches any key containing "Value", such as "Global^Value", and also field
                // keys whose label contains that word.
                if (key.Contains("Value"))
                {
                    String level = String.Empty;
                    // Level names other than Responsibility, Organization and User all count as
                    // "Site". At Site level no message is sent.
                    switch (headerModel.Variables["Level"].ToString())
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
                        // JsonConvert.ToString wraps the value in double quotes and escapes it,
                        // and + "" turns a null value into "". For example, level "User" with
                        // value ab gives content {'level':'User','value':"ab"}.
                        NETKeyListener.sendStringPers("'action':2, 'content':{'level':'" + level + "','value':" + JsonConvert.ToString(headerModel.Variables["Value"] + "") + "}");
                    }
                }

                // The dialog is kept in Util.lovForm. Its level stays unset for Site.
                Util.lovForm = new LovForm();
                Util.lovForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (!(headerModel.Variables["Level"].Equals("Site")))
                {
                    Util.lovForm.level = headerModel.Variables["Level"].ToString();
                }

                // This blocks until the dialog closes. Only then are the chosen values read below.
                Util.lovForm.ShowDialog();

                // The header grid takes the choice only for its "Value" row, and only when Level
                // is not Site.
                if (isActiveInPropertyDefinitions)
                {
                    if (!(headerModel.Variables["Level"].Equals("Site")))
                    {
                        headerModel.Variables["Value"] = lovValueLevel;
                    }
                }
                else
                {
                    // Field rows are keyed by their path in detailModel and listProperty.
                    key = fieldPropertyGrid.SelectedPropertyPath.Replace("*", "");
                    // The grid shows the chosen value at once. The change list is updated only if
                    // this property already has an entry there.
                    detailModel.Variables[key] = lovValueDFF;

                    if (listFieldChanged != null && listFieldChanged.Get(listProperty[key]) != null)
                    {
                        listFieldChanged[listProperty[key]] = lovValueDFF + "";
                    }
                }
            }
        }

        /// <summary>
        /// Sends the changed values with a mode switch. The message is "@{CHG_OFFLINE," or
        /// "@{CHG_ONLINE,", then Level, Value, the changed pairs and an end marker. Pair and row
        /// separators come from Util. For example, Level User, Value U1 and changes A=x and B=y
        /// give "@{CHG_ONLINE,User,U1,A&lt;field sep&gt;x&lt;row sep&gt;B&lt;field
        /// sep&gt;y&lt;end&gt;".
        /// </summary>
        private void ChangePersMode(Boolean isOffline)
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

            // Null Level or Value values append as empty text.
            builder.Append(headerModel.Variables["Level"])
                             .Append(",")
                             .Append(headerModel.Variables["Value"])
                             .Append(",");

            // Keys containing "OfflineModeFlag" are left out. If the skipped key is the last one,
            // the pair before it still ends with a row separator.
            for (int iLoop = 0; iLoop < listFieldChanged.Count; iLoop++)
            {
                if (!listFieldChanged.GetKey(iLoop).Contains("OfflineModeFlag"))
                {
                    // Only the last pair in the collection goes out without a trailing row
                    // separator.
                    if (iLoop == listFieldChanged.Count - 1)
                    {
                        builder.Append(listFieldChanged.GetKey(iLoop).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[iLoop]);
                    }
                    else
                    {
                        builder.Append(listFieldChanged.GetKey(iLoop).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[iLoop]).Append(Util.getDelimiterRowPers());
                    }
                }
            }

            builder.Append(Util.getEndAsciiPers());
            // This uses sendString, not sendStringPers, so the text is passed on without the
            // action/content wrapping used elsewhere.
            NETKeyListener.sendString(builder.ToString());
            builder = null;
        }

        /// <summary>
        /// Drops all per-load state: it empties and nulls each collection, closes the window held
        /// in Util.personalizationForm, then clears that reference. After this, Window_Loaded has
        /// to run again before ShowData can be called.
        /// </summary>
        private void CloseObject()
        {
            // Cleared first so that anything reacting to the close sees that no cancel is pending.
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

            // Util.personalizationForm is closed here before the remaining tables are cleared, and
            // it is nulled only at the end.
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
        /// Sends the same changed-values message as ChangePersMode, but with the "@{REFRESH,"
        /// prefix. It is called when a row whose path contains "Show Express Scan Properties"
        /// changes.
        /// </summary>
        private void EnableExpressScanning(string value)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("@{REFRESH,");
            builder.Append(headerModel.Variables["Level"]).Append(",").Append(headerModel.Variables["Value"]).Append(",");

            // Follows the same pair and separator rules as ChangePersMode.
            for (int iLoop = 0; iLoop < listFieldChanged.Count; iLoop++)
            {
                if (!listFieldChanged.GetKey(iLoop).Contains("OfflineModeFlag"))
                {
                    if (iLoop == listFieldChanged.Count - 1)
                    {
                        builder.Append(listFieldChanged.GetKey(iLoop).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[iLoop]);
                    }
                    else
                    {
                        builder.Append(listFieldChanged.GetKey(iLoop).Replace("*", "")).Append(Util.getDelimiterFieldPers()).Append(listFieldChanged[iLoop]).Append(Util.getDelimiterRowPers());
                    }
                }
            }

            builder.Append(Util.getEndAsciiPers());
            NETKeyListener.sendString(builder.ToString());
            builder = null;
        }

        /// <summary>
        /// From now on ActivateLovField, setDefaultValue, revert and F1 work on detailModel.
        /// </summary>
        void fieldPropertyGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            isActiveInPropertyDefinitions = false;
        }

        /// <summary>
        /// Handles an edit in the field grid. It records the value under the row's property id, may
        /// open the LOV, marks the row changed and, for most row types, saves the value, sends it
        /// and moves focus to the next row. Finally it refreshes the grid.
        /// </summary>
        private void fieldPropertyGrid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Any exception in this handler ends it quietly, so the steps after the failing one do
            // not run.
            try
            {
                string selectedPropertyPath = (fieldPropertyGrid.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                // The edited row's own path takes the place of the selection. Both are normalized
                // by removing '<', '>', '*' and '\b' so they match detailModel keys such as
                // "MyField^Label".
                selectedPropertyPath = (e.Row.FullPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                String checkCategory = detailModel.Attributes[selectedPropertyPath].Category;

                if (detailModel.Attributes.ContainsKey(selectedPropertyPath))
                {
                    if (listFieldChanged != null)
                    {
                        // The change list is keyed by property id, looked up through listProperty,
                        // and keeps one latest value per id.
                        if (listFieldChanged.Get(listProperty[selectedPropertyPath]) != null)
                        {
                            listFieldChanged[listProperty[selectedPropertyPath]] = e.NewValue + "";
                        }
                        else
                        {
                            listFieldChanged.Add(listProperty[selectedPropertyPath] + "", e.NewValue + "");
                        }

                        // The LOV opens only after the typed value has been recorded, so the
                        // dialog's choice then replaces it.
                        if (isActivateLov)
                        {
                            isActivateLov = false;
                            ActivateLovField();
                        }
                    }

                    int currentIndex = detailModel.Attributes[selectedPropertyPath].Index;
                    // Rows whose Index is -1, or beyond the grid's definitions, are recorded but
                    // not marked, sent or moved past.
                    if (currentIndex != -1 && currentIndex <= (fieldPropertyGrid.PropertyDefinitions.Count - 1))
                    {
                        // Removing '*' first keeps a single mark: "Label" becomes "Label*", and
                        // "Label*" stays "Label*".
                        detailModel.Attributes[selectedPropertyPath].DisplayName = detailModel.Attributes[selectedPropertyPath].DisplayName.Replace("*", "") + "*";

                        // Editor and lov rows are sent only after Tab or Return has set
                        // isMoveNext. Every other type is sent on each change.
                        if ((!detailModel.Attributes[selectedPropertyPath].Type.Equals("Editor") && !detailModel.Attributes[selectedPropertyPath].Type.Equals("lov")) || isMoveNext)
                        {
                            // The indented JObject text "{\n  \"value\": \"abc\"\n}" loses its
                            // outer braces here and in the next line. What remains is a bare
                            // "value" member that is spliced into the single-quoted content below.
                            string changeValue = new JObject(new JProperty("value", e.NewValue + "")).ToString().Substring(1);
                            changeValue = changeValue.Substring(0, changeValue.Length - 1);
                            // A cleared cell is stored as "" rather than null.
                            if (e.NewValue == null)
                            {
                                detailModel.Variables[selectedPropertyPath] = "";
                            }
                            else
                            {
                                detailModel.Variables[selectedPropertyPath] = e.NewValue;
                            }

                            // Field rows are identified by Tag, which is the id with ')' kept. The
                            // header grid uses ID instead.
                            NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + detailModel.Attributes[selectedPropertyPath].Tag + "'," + changeValue + "}");
                            // Because Attributes were added in load order with Index equal to
                            // their position, the entry at Index + 1 is the next row. Its key
                            // "field^label" supplies the new cursor field and category. The last
                            // row has none.
                            if (currentIndex + 1 < detailModel.Attributes.Count)
                            {
                                String[] fieldPath = detailModel.Attributes.ElementAt(currentIndex + 1).Key.Split('^');
                                currentCursorField = fieldPath[1].Replace("*", "");
                                currentCursorFieldCategory = fieldPath[0].Replace("*", "");
                                SetFocusOnProperty(ref fieldPropertyGrid, currentCursorField, currentCursorFieldCategory, currentIndex + 1);
                            }
                        }
                    }

                    // lastValue is set whatever the row's Index, together with the express-scan
                    // check below.
                    lastValue = e.NewValue + "";
                    if (selectedPropertyPath.Contains("Show Express Scan Properties"))
                    {
                        EnableExpressScanning(e.NewValue.ToString());
                    }

                    // Makes the adapter over Variables and Attributes refresh, so the grid shows
                    // the new value and the '*' on the display name.
                    detailModel.SelectedObj.Refresh();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tracks the field grid's selected row: it updates currentProperty and its category, shows
        /// the path in the details label and re-applies a pending move-next focus.
        /// </summary>
        private void fieldPropertyGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The same normalization as in the edit handler, except that '\b' is not removed.
            string selectedPropertyPath = (fieldPropertyGrid.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "");
            if (detailModel.Attributes.ContainsKey(selectedPropertyPath))
            {
                if (fieldPropertyGrid.SelectedPropertyPath != null)
                {
                    // Moving to a different row in this grid forgets the last value written.
                    if (!String.IsNullOrEmpty(currentProperty) && !currentProperty.Equals(selectedPropertyPath) && !isActiveInPropertyDefinitions)
                    {
                        lastValue = "";
                    }

                    currentProperty = selectedPropertyPath;
                    // The path shown here has its '*' marks removed.
                    fieldDetailsLabel.Text = "Field Details > " + selectedPropertyPath;
                    currentPropertyCategory = detailModel.Attributes[selectedPropertyPath].Category.Replace("*", "");
                }

                // When a move-next is pending and the selection landed somewhere other than the
                // cursor target, focus is set again. The selected row's Index is passed as the
                // position.
                if (!String.IsNullOrEmpty(currentCursorField) && !selectedPropertyPath.Equals(currentCursorField))
                {
                    if (isMoveNext)
                    {
                        isMoveNext = false;
                        SetFocusOnProperty(ref fieldPropertyGrid, currentCursorField, currentCursorFieldCategory, detailModel.Attributes[selectedPropertyPath].Index);
                    }
                }
            }
            else
            {
                // A path that is not in detailModel, such as a category row, clears the category,
                // and that turns off revert for it.
                currentProperty = selectedPropertyPath;
                currentPropertyCategory = string.Empty;
            }
        }

        /// <summary>
        /// Handles the context menu of the field grid, acting on the field part of currentProperty.
        /// For example, "MyField^Label" gives "MyField", while a value with no '^', or one starting
        /// with '^', is used whole.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            String fieldName = string.Empty;
            if (!String.IsNullOrEmpty(currentProperty))
            {
                if (currentProperty.IndexOf("^") > 0)
                {
                    fieldName = currentProperty.Substring(0, currentProperty.IndexOf("^")).Replace("*", "").Replace("\b", "");
                }
                else
                {
                    fieldName = currentProperty.Replace("*", "").Replace("\b", "");
                }

                String header = ((e.Source as MenuItem).Header) as string;
                if (header != null)
                {
                    // Sends action 9 with the field name, then forgets the field as new.
                    // isNewField is set to true.
                    if (header.Equals("Delete"))
                    {
                        NETKeyListener.sendStringPers("'action':9, 'content':{'name':'" + fieldName + "'}");
                        listNewFields.Remove(fieldName);
                        isNewField = true;
                    }
                    else if (header.Equals("Move Field"))
                    {
                        // The move dialog is modal. This method passes it nothing.
                        MoveForm moveForm = new MoveForm();
                        moveForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        moveForm.ShowDialog();
                    }
                    else if (header.Equals("Copy Field Name"))
                    {
                        // Copies the field name without '*' or '\b'.
                        Clipboard.SetText(fieldName);
                    }
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name when anyone is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// From now on ActivateLovField, setDefaultValue, revert and F1 work on headerModel.
        /// </summary>
        void propertyGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            isActiveInPropertyDefinitions = true;
        }

        /// <summary>
        /// Handles an edit in the header grid. Level changes may discard pending changes or switch
        /// the form to Site. Page rows are recorded, marked, sent and moved past, and the Global
        /// Level and Value rows are marked and move focus. The offline and express-scan rows send
        /// their mode messages. Any exception ends the handler quietly.
        /// </summary>
        private void propertyGrid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                string selectedPropertyPath = (propertyGrid.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                // The edited row's path replaces the selection, normalized to the headerModel key
                // form.
                selectedPropertyPath = (e.Row.FullPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "").Replace("\b", "");
                String checkCategory = headerModel.Attributes[selectedPropertyPath].Category ?? "";

                // This matches any header row whose path contains "Level", not only the Global
                // Level row.
                if (selectedPropertyPath.Contains("Level"))
                {
                    // The old Value is kept so that declining the confirmation can restore it.
                    // Value and the last LOV choice are cleared because they belong to the
                    // previous level.
                    String oldValue = (headerModel.Variables["Value"] + "");
                    currentLevel = e.NewValue + "";
                    headerModel.Variables["Value"] = "";
                    lovValueLevel = string.Empty;

                    // With unsent changes pending, the user must confirm. Without any, the new
                    // level takes effect directly.
                    if (listFieldChanged.Count > 0)
                    {
                        if (Util.ShowDialog("Confirm", "All changes will be discarded, are you sure want to change the level?", "Confirm", null))
                        {
                            // Site makes Value read-only and sends action 1 with the fixed
                            // Site/Global content, which sets isReload. Other levels leave Value
                            // editable.
                            if ((e.NewValue + "").Contains("Site"))
                            {
                                headerModel.Attributes["Value"].IsReadOnly = true;
                                isReload = true;
                                NETKeyListener.sendStringPers("'action':1, 'content':{'level':'Site','value_id':'Global','value':'Global'}");
                            }
                            else
                            {
                                headerModel.Attributes["Value"].IsReadOnly = false;
                            }
                        }
                        else
                        {
                            // Declining puts Level and Value back. The rest of the handler still
                            // runs with e.NewValue.
                            headerModel.Variables[selectedPropertyPath] = e.OldValue;
                            headerModel.Variables["Value"] = oldValue;
                        }
                    }
                    else if ((e.NewValue + "").Equals("Site"))
                    {
                        headerModel.Attributes["Value"].IsReadOnly = true;
                        isReload = true;
                        NETKeyListener.sendStringPers("'action':1, 'content':{'level':'Site','value_id':'Global','value':'Global'}");
                    }
                    else
                    {
                        headerModel.Attributes["Value"].IsReadOnly = false;
                    }
                }

                // Recorded before the Page, LOV and mode checks below, and recorded again at the
                // end.
                lastValue = e.NewValue + "";
                if (checkCategory.Equals("Page"))
                {
                    // Page rows are found in listProperty under "Page^label", the same form
                    // ShowData used to add them.
                    String key = "Page^" + selectedPropertyPath.Replace("*", "");
                    if (listFieldChanged != null)
                    {
                        if (listFieldChanged.Get(listProperty[key]) != null)
                        {
                            listFieldChanged[listProperty[key]] = e.NewValue + "";
                        }
                        else
                        {
                            listFieldChanged.Add(listProperty[key] + "", e.NewValue + "");
                        }
                    }
                }

                // The LOV opens after the value is recorded, and never at Site level.
                if (isActivateLov && !(headerModel.Variables["Level"].Equals("Site")))
                {
                    isActivateLov = false;
                    ActivateLovField();
                }

                if (checkCategory.Equals("Page"))
                {
                    // Page attributes get Index equal to Attributes.Count, which counts the Global
                    // rows that come before them. The range checks below keep ElementAt within the
                    // grid's definitions; the last row has no next one.
                    int currentIndex = headerModel.Attributes[selectedPropertyPath].Index;
                    // Rows with Index -1 or beyond the definitions are neither marked nor sent.
                    if (currentIndex != -1 && currentIndex <= (propertyGrid.PropertyDefinitions.Count - 1))
                    {
                        // Marks the display name with one '*', as in the field grid.
                        headerModel.Attributes[selectedPropertyPath].DisplayName = headerModel.Attributes[selectedPropertyPath].DisplayName.Replace("*", "") + "*";
                        // Only Editor rows wait for Tab or Return here. Unlike the field grid, lov
                        // rows in this grid are sent on every change.
                        if ((!headerModel.Attributes[selectedPropertyPath].Type.Equals("Editor")) || isMoveNext)
                        {
                            string changeValue = new JObject(new JProperty("value", e.NewValue + "")).ToString().Substring(1);
                            changeValue = changeValue.Substring(0, changeValue.Length - 1);
                            if (e.NewValue == null)
                            {
                                headerModel.Variables[selectedPropertyPath] = "";
                            }
                            else
                            {
                                headerModel.Variables[selectedPropertyPath] = e.NewValue;
                            }

                            // Header rows are identified by ID in the action 6 message.
                            NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + headerModel.Attributes[selectedPropertyPath].ID + "'," + changeValue + "}");
                            // The next definition's Path is a headerModel key, so its category
                            // comes from that entry. The last definition has no next row.
                            if (currentIndex + 1 < propertyGrid.PropertyDefinitions.Count)
                            {
                                PropertyDefinitionBase nextDefinition = propertyGrid.PropertyDefinitions.ElementAt(currentIndex + 1);
                                currentCursorField = nextDefinition.Path;
                                currentCursorFieldCategory = headerModel.Attributes[nextDefinition.Path.Replace("*", "")].Category;
                                SetFocusOnProperty(ref propertyGrid, currentCursorField, currentCursorFieldCategory, currentIndex + 1);
                            }
                        }
                    }
                }
                else if (checkCategory.Contains("Global") && selectedPropertyPath.Contains("Level"))
                {
                    // The Global Level row gets its '*' mark. Site jumps to Title at position 2,
                    // skipping the read-only Value row. Any other level goes to Value at position
                    // 1.
                    headerModel.Attributes["Level"].DisplayName = headerModel.Attributes["Level"].DisplayName.Replace("*", "") + "*";
                    if ((e.NewValue).Equals("Site"))
                    {
                        SetFocusOnProperty(ref propertyGrid, headerModel.Attributes["Title"].DisplayName, headerModel.Attributes["Title"].Category, 2);
                    }
                    else
                    {
                        SetFocusOnProperty(ref propertyGrid, headerModel.Attributes["Value"].DisplayName, headerModel.Attributes["Value"].Category, 1);
                    }
                }
                else if (checkCategory.Contains("Global") && selectedPropertyPath.Contains("Value"))
                {
                    // Only the mark is applied to Value. Its new value is handled by the grid's
                    // own binding.
                    headerModel.Attributes["Value"].DisplayName = headerModel.Attributes["Value"].DisplayName.Replace("*", "") + "*";
                }

                // Exactly "Yes" switches to offline mode, and any other value switches back to
                // online mode. Each switch sends all pending changes.
                if (selectedPropertyPath.Contains("Show Offline"))
                {
                    if ((e.NewValue + "").Equals("Yes"))
                    {
                        ChangePersMode(true);
                    }
                    else
                    {
                        ChangePersMode(false);
                    }
                }

                // The new value is converted with ToString, so a null value here throws and ends
                // the handler through the catch.
                if (selectedPropertyPath.Contains("Show Express Scan Properties"))
                {
                    EnableExpressScanning(e.NewValue.ToString());
                }

                lastValue = e.NewValue + "";
                // Makes the header grid show the new values and marks.
                headerModel.SelectedObj.Refresh();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tracks the header grid's selected row, sends a reload when moving from Value to Level,
        /// checks that a Global value exists for Site rows, and re-applies a pending move-next
        /// focus.
        /// </summary>
        private void propertyGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // isReload is reset on each header selection change, so it only reports reloads
            // started by this change or the edit that follows.
            isReload = false;
            if (headerModel != null)
            {
                isActiveInPropertyDefinitions = true;
                string selectedPropertyPath = (propertyGrid.SelectedPropertyPath ?? "").Replace("<", "").Replace(">", "").Replace("*", "");
                // Moving from Value to Level sends a "99" message carrying Level's ID through the
                // four-argument sendStringPers.
                if (selectedPropertyPath.Equals("Level"))
                {
                    if ((currentProperty ?? "").Equals("Value"))
                    {
                        isReload = true;
                        NETKeyListener.sendStringPers("99", "", false, headerModel.Attributes[selectedPropertyPath].ID);
                    }
                }

                if (headerModel.Attributes.ContainsKey(selectedPropertyPath))
                {
                    // A Page row whose own value is "Site" needs a LOV choice for the Global
                    // Value. Without one, focus goes back to the row, a message is shown and the
                    // field grid is disabled until a choice exists.
                    if (headerModel.Attributes[selectedPropertyPath].Category.Equals("Page") && headerModel.Variables[selectedPropertyPath].Equals("Site"))
                    {
                        if (String.IsNullOrEmpty(lovValueLevel))
                        {
                            SetFocusOnProperty(ref propertyGrid, headerModel.Attributes[selectedPropertyPath].DisplayName, headerModel.Attributes[selectedPropertyPath].Category, 1);
                            Util.ShowDialog("Message", "Please fill Global - Value", "Message", null);
                            fieldPropertyGrid.IsEnabled = false;
                        }
                        else
                        {
                            fieldPropertyGrid.IsEnabled = true;
                        }
                    }

                    // Only paths found in headerModel become the current property. Other paths
                    // leave it unchanged.
                    currentProperty = selectedPropertyPath;
                    currentPropertyCategory = headerModel.Attributes[selectedPropertyPath].Category.Replace("*", "");
                    // When a move-next is pending and the selection reached the cursor target,
                    // focus is set once more and the flag is cleared.
                    if (!String.IsNullOrEmpty(currentCursorField) && selectedPropertyPath.Equals(currentCursorField))
                    {
                        if (isMoveNext)
                        {
                            isMoveNext = false;
                            SetFocusOnProperty(ref propertyGrid, currentCursorField, currentCursorFieldCategory, headerModel.Attributes[currentProperty].Index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Orders the header grid. When sorting categories, they go in header order, so "Global"
        /// comes before "Page". Rows are ordered by their Description parsed as a number, which is
        /// the load position ShowData stored, so they keep the order of the page tree.
        /// </summary>
        private void propertyGrid_Sort(object sender, PropertyGridSortingEventArgs args)
        {
            if (args.SourceCollection.All((RowInfo x) => x.IsCategory))
                args.ResultCollection = args.SourceCollection.OrderBy((RowInfo x) => x.Header);
            else
                args.ResultCollection = args.SourceCollection.OrderBy((RowInfo x) => Convert.ToInt32(x.Description));
        }
        #endregion

        #region Function
        /// <summary>
        /// Rebuilds both grids from action. Global rows go to headerModel, Page rows to headerModel
        /// and propertyGrid, and each field group's rows to detailModel and fieldPropertyGrid,
        /// while listProperty, listAllProperty, addFieldOrdering and listNewFields are filled along
        /// the way. The collections must already exist, which Window_Loaded ensures.
        /// </summary>
        private void ShowData()
        {
            // NameValueCollection.Add appends to an existing key instead of replacing it (a second
            // Add gives "id,id"), so the map is emptied before reloading, as are the rows and field
            // lists of the last load.
            listProperty.Clear();
            propertyGrid.PropertyDefinitions.Clear();
            fieldPropertyGrid.PropertyDefinitions.Clear();
            listAllProperty.Clear();
            addFieldOrdering.Clear();

            // When json is already set it is not parsed here. Whatever is in action is used.
            if (String.IsNullOrEmpty(json))
            {
                json = System.IO.File.ReadAllText(@"D:\Pers.txt");
                action = JsonConvert.DeserializeObject<Beans.Parser.Action>(json);
            }

            // New models on each load drop the old attributes, values and option lists.
            headerModel = new PersonalizationModel();
            detailModel = new PersonalizationModel();

            String displayName = String.Empty;

            // With no action, both models stay empty and the method returns before the progress
            // bar is hidden.
            if (action == null)
            {
                return;
            }

            // children[0] holds the Global rows and children[1] the Page rows. children[2] up to
            // the next-to-last child hold one field group each. The last child is not read.
            Beans.Parser.Page p = action.content.content;
            if (p != null)
            {
                for (int iLoop = 0; iLoop < p.children[0].children.Length; iLoop++)
                {
                    // The ACTION_NEW_FIELD entry is compared case-insensitively and is never
                    // shown.
                    if (!p.children[0].children[iLoop].properties.id.ToUpper().Equals("ACTION_NEW_FIELD"))
                    {
                        // A changed row loses the default-value marker from
                        // Util.getDefaultValueAscii and gets a trailing '*'. Everywhere else the
                        // '*' is stripped to form keys.
                        if (p.children[0].children[iLoop].properties.is_changed)
                        {
                            displayName = p.children[0].children[iLoop].properties.label.Replace(Util.getDefaultValueAscii(), "") + "*";
                        }
                        else
                        {
                            displayName = p.children[0].children[iLoop].properties.label;
                        }

                        // The options of the row whose label contains "Level" become
                        // headerModel.Levels.
                        if (displayName.IndexOf("Level") >= 0)
                        {
                            foreach (KeyValuePair<string, string> item in p.children[0].children[iLoop].properties.options)
                            {
                                headerModel.Levels.Add(new KeyValuePair<string, string>(item.Key, item.Value));
                            }
                        }

                        // A Global row's Index is its position in children[0], which counts the
                        // skipped ACTION_NEW_FIELD entry. Its Description is the number of
                        // attributes added before it. Type comes from properties.type.
                        PropertyAttributes pa = new PropertyAttributes() { Category = "Global", IsReadOnly = false, Description = (headerModel.Attributes.Count.ToString()) ?? "", DisplayName = displayName, ID = p.children[0].children[iLoop].properties.id, Type = p.children[0].children[iLoop].properties.type, Index = iLoop };
                        headerModel.Attributes.Add(displayName.Replace("*", ""), pa);
                        // Values are trimmed, and the quote marker from Util.getQuoteAscii is
                        // turned back into an apostrophe.
                        headerModel.Variables[displayName.Replace("*", "")] = p.children[0].children[iLoop].properties.value.Trim().Replace(Util.getQuoteAscii(), "'");
                    }
                }

                // Site starts with Value read-only, matching what the Level handler does.
                if ((headerModel.Variables["Level"] + "").Equals("Site"))
                {
                    headerModel.Attributes["Value"].IsReadOnly = true;
                }

                lastValue = headerModel.Variables["Level"] + "";

                // enabled becomes true after the "Enabled" row. Before it, rows are inserted at
                // fixed positions, and after it they are appended.
                string pageClass = string.Empty;
                bool enabled = false;
                //Page
                for (int iLoop = 0; iLoop < p.children[1].children.Length; iLoop++)
                {
                    // The same changed-row marking as for Global rows.
                    if (p.children[1].children[iLoop].properties.is_changed)
                    {
                        displayName = p.children[1].children[iLoop].properties.label.Replace(Util.getDefaultValueAscii(), "") + "*";
                    }
                    else
                    {
                        displayName = p.children[1].children[iLoop].properties.label;
                    }

                    // page_class is remembered but never shown as a row; the check below leaves
                    // it out.
                    if ((p.children[1].children[iLoop].properties.name ?? "").ToLower().Equals("page_class"))
                    {
                        pageClass = p.children[1].children[iLoop].properties.value;
                    }

                    // Rows whose label contains "Additional Field" are skipped entirely, including
                    // listProperty.
                    if (!displayName.Contains("Additional Field"))
                    {
                        if (!(p.children[1].children[iLoop].properties.name ?? "").Equals("page_class"))
                        {
                            // Unlike Global rows, Type comes from the node's own type, not from
                            // properties.type.
                            PropertyAttributes pa = new PropertyAttributes() { Category = "Page", IsReadOnly = false, Description = (headerModel.Attributes.Count.ToString()) ?? "", DisplayName = displayName, ID = p.children[1].children[iLoop].properties.id, Type = p.children[1].children[iLoop].type, Index = headerModel.Attributes.Count };
                            headerModel.Attributes.Add(displayName.Replace("*", ""), pa);

                            // The header shows the '*' mark, while Path is the unmarked label that
                            // keys headerModel.
                            PropertyDefinitionBase pd = new PropertyDefinition();
                            pd.Header = displayName;
                            pd.Path = displayName.Replace("*", "");

                            // The "Enabled" row gets no grid definition. Its options fill
                            // headerModel.Enabled, and its value and id are still stored below.
                            if (!displayName.Contains("Enabled"))
                            {
                                // Rows other than Title and Color get a non-editable button editor
                                // that shows only the first line through FirstLineConverter. Its
                                // button opens EditorForm through Editor_DefaultButtonClick.
                                if (!displayName.Contains("Title") && !displayName.Contains("Color"))
                                {
                                    ButtonEditSettings editSettings = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
                                    editSettings.TextWrapping = TextWrapping.NoWrap;
                                    editSettings.DefaultButtonClick += Editor_DefaultButtonClick;
                                    (pd as PropertyDefinition).EditSettings = editSettings;

                                    DataTemplate dataTemplate = new DataTemplate();
                                    FrameworkElementFactory buttonEditFactory = new FrameworkElementFactory(typeof(ButtonEdit));
                                    // PART_Editor is the name DevExpress looks for in a cell
                                    // template's editor.
                                    buttonEditFactory.Name = "PART_Editor";
                                    buttonEditFactory.SetValue(ButtonEdit.DisplayTextConverterProperty, new FirstLineConverter());
                                    buttonEditFactory.SetValue(ButtonEdit.IsTextEditableProperty, false);
                                    buttonEditFactory.AddHandler(ButtonEdit.DefaultButtonClickEvent, new RoutedEventHandler(Editor_DefaultButtonClick));
                                    // Both the display and the non-editable templates use the
                                    // window's SingleLineTemplate resource.
                                    buttonEditFactory.SetValue(BaseEdit.DisplayTemplateProperty, this.Resources["SingleLineTemplate"] as ControlTemplate);
                                    buttonEditFactory.SetValue(TextEditBase.EditNonEditableTemplateProperty, this.Resources["SingleLineTemplate"] as ControlTemplate);
                                    dataTemplate.VisualTree = buttonEditFactory;

                                    (pd as PropertyDefinition).CellTemplate = dataTemplate;
                                }

                                if (enabled)
                                {
                                    propertyGrid.PropertyDefinitions.Add(pd);
                                }
                                else
                                {
                                    // Before the Enabled row, the definition goes to position
                                    // iLoop + 2, so the first Page row is inserted at position 2.
                                    propertyGrid.PropertyDefinitions.Insert(iLoop + 2, pd);
                                }
                            }
                            else
                            {
                                enabled = true;
                                foreach (KeyValuePair<string, string> item in p.children[1].children[iLoop].properties.options)
                                {
                                    headerModel.Enabled.Add(new KeyValuePair<string, string>(item.Key, item.Value));
                                }
                            }

                            // The value and the "Page^label" id entry are stored for every Page
                            // row that passes the checks above, including Enabled.
                            headerModel.Variables[displayName.Replace("*", "")] = p.children[1].children[iLoop].properties.value.Trim().Replace(Util.getQuoteAscii(), "'");
                            listProperty.Add("Page^" + displayName.Replace(Util.getDefaultValueAscii(), "").Replace("*", ""), p.children[1].children[iLoop].properties.id);
                        }
                    }
                }

                // The adapter exposes Variables as grid properties described by Attributes. The
                // grid expands its categories when the object changes.
                headerModel.SelectedObj = new DictionaryPropertyGridAdapter<String, Object>(headerModel.Variables, headerModel.Attributes);
                propertyGrid.DataContext = headerModel;
                propertyGrid.ExpandCategoriesWhenSelectedObjectChanged = true;

                string fieldName = String.Empty;
                string currentCategory = string.Empty;
                bool isChanged = false;
                // tabcount grows by 2 for each field group. Each group's category therefore starts
                // with its own number of '\b' characters, which keeps same-named groups apart and
                // sets their sort order.
                int tabcount = 0;
                // Each pass handles one field group. The group's first node names it, and the
                // later nodes are its properties.
                for (int iLoop2 = 2; iLoop2 < p.children.Length - 1; iLoop2++)
                {
                    for (int iLoop3 = 0; iLoop3 < p.children[iLoop2].children.Length; iLoop3++)
                    {
                        // The id's part before '^' gives the field name and the category. For
                        // example, id "MYFIELD^LABEL" in the second group gives fieldName
                        // "MYFIELD" and category "\b\b\b\bMYFIELD".
                        if (iLoop3 == 0)
                        {
                            tabcount += 2;
                            currentCategory = new String('\b', tabcount) + p.children[iLoop2].children[iLoop3].properties.id.Substring(0, p.children[iLoop2].children[iLoop3].properties.id.IndexOf("^"));
                            fieldName = p.children[iLoop2].children[iLoop3].properties.id.Substring(0, p.children[iLoop2].children[iLoop3].properties.id.IndexOf("^"));
                        }

                        // A heading node is not shown. Its label, without '+', becomes the field
                        // name for the rows that follow.
                        if (p.children[iLoop2].children[iLoop3].properties.id.ToUpper().Contains("HEADING"))
                        {
                            fieldName = p.children[iLoop2].children[iLoop3].properties.label.Replace("+", "").Trim();
                        }
                        else
                        {
                            bool changeReadOnly = false;
                            // The "DFF Name" row is read-only.
                            if (p.children[iLoop2].children[iLoop3].properties.label.Replace(Util.getDefaultValueAscii(), "").Equals("DFF Name"))
                            {
                                changeReadOnly = true;
                            }

                            // A field name starting with '*' is a custom field and is added to
                            // listNewFields once.
                            if (fieldName[0] == '*' && !listNewFields.Contains(fieldName))
                            {
                                listNewFields.Add(fieldName);
                            }

                            // A "delete" button node is not shown. It only marks the field as
                            // deletable in listNewFields.
                            if (p.children[iLoop2].children[iLoop3].type.Equals("button", StringComparison.OrdinalIgnoreCase) && p.children[iLoop2].children[iLoop3].properties.label.Equals("delete", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!listNewFields.Contains(fieldName))
                                {
                                    listNewFields.Add(fieldName);
                                }
                            }
                            else
                            {
                                // One changed row is enough to mark the whole group's category
                                // after the loop.
                                if (p.children[iLoop2].children[iLoop3].properties.is_changed)
                                {
                                    displayName = p.children[iLoop2].children[iLoop3].properties.label.Replace(Util.getDefaultValueAscii(), "") + "*";
                                    isChanged = true;
                                }
                                else
                                {
                                    displayName = p.children[iLoop2].children[iLoop3].properties.label;
                                }

                                // The default-value marker in a category becomes a trailing '*'.
                                // After the first row no marker remains, so this runs once per
                                // group.
                                if (currentCategory.Contains(Util.getDefaultValueAscii()))
                                {
                                    currentCategory = currentCategory.Replace(Util.getDefaultValueAscii(), "") + "*";
                                }

                                // listProperty maps "category^label" to the cleaned id. The
                                // category has no '\b' or '*', and the label has no marker.
                                listProperty.Add(currentCategory.Replace("\b", "").Replace("*", "") + "^" + p.children[iLoop2].children[iLoop3].properties.label.Replace(Util.getDefaultValueAscii(), ""), p.children[iLoop2].children[iLoop3].properties.id.Replace(Util.getDefaultValueAscii(), "").Replace("*", ""));

                                // TabCount counts the leading '\b' characters: "\b\b\b\bMYFIELD"
                                // splits into five parts, giving 4.
                                DataRow dr = listAllProperty.NewRow();
                                dr[0] = currentCategory.Replace("\b", "").Replace("*", "");
                                dr[1] = p.children[iLoop2].children[iLoop3].properties.id.Replace(Util.getDefaultValueAscii(), "").Replace("*", "");
                                dr[2] = currentCategory.Split('\b').Length - 1;
                                listAllProperty.Rows.Add(dr);

                                // Apostrophes are doubled for the DataTable.Select filter, so one
                                // row per name is kept no matter how many properties the field
                                // has.
                                DataRow[] resultRow = addFieldOrdering.Select("Name='" + fieldName.Replace("*", "").Replace(Util.getDefaultValueAscii(), "").Replace("'", "''") + "'");
                                DataRow addFieldDr = null;
                                if (resultRow.Length == 0)
                                {
                                    addFieldDr = addFieldOrdering.NewRow();
                                    addFieldDr["Name"] = fieldName.Replace("*", "").Replace(Util.getDefaultValueAscii(), "");
                                    // Order is 1-based and follows first appearance. IsCustom is 1
                                    // for names that start with '*'.
                                    addFieldDr["Order"] = addFieldOrdering.Rows.Count + 1;
                                    addFieldDr["FullName"] = currentCategory;

                                    if (fieldName[0] == '*')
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

                                // Keeps only letters, digits and '_', so "*My Field-2" becomes
                                // "MyField2". Later rows of the group see this cleaned name, so
                                // the '*' checks above only see the raw name on the group's first
                                // row.
                                fieldName = Regex.Replace(fieldName.Replace("*", "").Replace(" ", ""), "[^0-9a-zA-Z_]+", "");

                                // Index and Description are the entry's position in
                                // detailModel.Attributes. ID removes ')' from the id, while Tag
                                // keeps it.
                                PropertyAttributes pa = new PropertyAttributes() { Category = currentCategory, IsReadOnly = changeReadOnly, Description = (detailModel.Attributes.Count.ToString()) ?? "", DisplayName = displayName, ID = p.children[iLoop2].children[iLoop3].properties.id.Replace(Util.getDefaultValueAscii(), "").Replace("*", "").Replace(")", ""), Tag = p.children[iLoop2].children[iLoop3].properties.id.Replace(Util.getDefaultValueAscii(), "").Replace("*", ""), Type = p.children[iLoop2].children[iLoop3].type, Index = detailModel.Attributes.Count };

                                // A repeated key keeps the first attributes, but a grid definition
                                // is still added below.
                                if (!detailModel.Attributes.ContainsKey((fieldName.Replace("*", "") + "^" + displayName.Replace("*", ""))))
                                {
                                    detailModel.Attributes.Add(fieldName.Replace("*", "") + "^" + displayName.Replace("*", ""), pa);
                                }

                                PropertyDefinitionBase pd = new PropertyDefinition();
                                pd.Header = displayName;
                                // Tag and Description on the definition hold the count after the
                                // add, one more than the entry's Index.
                                pd.Tag = detailModel.Attributes.Count.ToString() ?? "";
                                pd.Description = detailModel.Attributes.Count.ToString() ?? "";
                                pd.Name = (fieldName.Replace("*", "").Replace(" ", "") + "_" + displayName.Replace("*", "").Replace(" ", ""));
                                // Path is the detailModel key "fieldName^label" without '*'.
                                pd.Path = (fieldName.Replace("*", "") + "^" + displayName.Replace("*", ""));

                                string propertyLabel = displayName.Replace("*", "");
                                // Choice rows get a combo box bound to the model list named by the
                                // label without spaces, such as ValueType or LOVSourceType.
                                if (propertyLabel == "Rendered" || propertyLabel == "Alter Case" || propertyLabel == "Value Type" || propertyLabel == "LOV Source Type")
                                {
                                    // The lists are read only while Rendered, AlterCase or
                                    // ValueType is still empty. Once all three have items, later
                                    // groups' options are ignored.
                                    if (detailModel.Rendered.Count == 0 || detailModel.AlterCase.Count == 0 || detailModel.ValueType.Count == 0)
                                    {
                                        if (displayName.Equals("Rendered"))
                                        {
                                            detailModel.Rendered.Clear();
                                        }
                                        if (displayName.Equals("Alter Case"))
                                        {
                                            detailModel.AlterCase.Clear();
                                        }
                                        if (displayName.Equals("Value Type"))
                                        {
                                            detailModel.ValueType.Clear();
                                        }
                                        if (displayName.Equals("LOV Source Type"))
                                        {
                                            detailModel.LOVSourceType.Clear();
                                        }

                                        foreach (KeyValuePair<string, string> item in p.children[iLoop2].children[iLoop3].properties.options)
                                        {
                                            if (displayName.Equals("Rendered"))
                                            {
                                                detailModel.Rendered.Add(new KeyValuePair<string, string>(item.Key, item.Value));
                                            }
                                            else if (displayName.Equals("Alter Case"))
                                            {
                                                detailModel.AlterCase.Add(new KeyValuePair<string, string>(item.Key, item.Value));
                                            }
                                            else if (displayName.Equals("Value Type"))
                                            {
                                                detailModel.ValueType.Add(new KeyValuePair<string, string>(item.Key, item.Value));
                                            }
                                            else if (displayName.Equals("LOV Source Type"))
                                            {
                                                detailModel.LOVSourceType.Add(new KeyValuePair<string, string>(item.Key, item.Value));
                                            }
                                        }
                                    }

                                    ComboBoxEditSettings editSettings = new ComboBoxEditSettings();

                                    // Both the stored and the shown value are the option's Value.
                                    editSettings.SetBinding(LookUpEditSettingsBase.ItemsSourceProperty, new Binding(displayName.Replace("*", "").Replace(" ", "")));
                                    editSettings.ValueMember = "Value";
                                    editSettings.DisplayMember = "Value";
                                    (pd as PropertyDefinition).EditSettings = editSettings;
                                }
                                else if (propertyLabel == "Date Format" || propertyLabel == "Rendered Logic" || propertyLabel == "Subsequent Value" || propertyLabel.Contains("On ") || propertyLabel.Contains("Before ") || propertyLabel.Contains("After ") || propertyLabel.Contains("Statement") || propertyLabel == "Request Content" || propertyLabel == "Script" || propertyLabel == "Column Map")
                                {
                                    // Script-like rows (formats, logic, event handlers,
                                    // statements, scripts, maps) get the same button editor as
                                    // Page rows.
                                    ButtonEditSettings editSettings = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
                                    editSettings.TextWrapping = TextWrapping.NoWrap;
                                    editSettings.DefaultButtonClick += Editor_DefaultButtonClick;
                                    (pd as PropertyDefinition).EditSettings = editSettings;
                                    DataTemplate dataTemplate = new DataTemplate();
                                    FrameworkElementFactory buttonEditFactory = new FrameworkElementFactory(typeof(ButtonEdit));
                                    buttonEditFactory.Name = "PART_Editor";
                                    buttonEditFactory.SetValue(ButtonEdit.DisplayTextConverterProperty, new FirstLineConverter());
                                    buttonEditFactory.SetValue(ButtonEdit.IsTextEditableProperty, false);
                                    buttonEditFactory.AddHandler(ButtonEdit.DefaultButtonClickEvent, new RoutedEventHandler(Editor_DefaultButtonClick));
                                    buttonEditFactory.SetValue(BaseEdit.DisplayTemplateProperty, this.Resources["SingleLineTemplate"] as ControlTemplate);
                                    buttonEditFactory.SetValue(TextEditBase.EditNonEditableTemplateProperty, this.Resources["SingleLineTemplate"] as ControlTemplate);
                                    dataTemplate.VisualTree = buttonEditFactory;
                                    (pd as PropertyDefinition).CellTemplate = dataTemplate;
                                }

                                fieldPropertyGrid.PropertyDefinitions.Add(pd);

                                // An empty or null choice value is stored as "" by the default
                                // branch.
                                switch (String.IsNullOrEmpty(p.children[iLoop2].children[iLoop3].properties.value) ? "" : displayName.Replace("*", ""))
                                {
                                    case "Rendered":
                                    case "Alter Case":
                                    case "Value Type":
                                    case "LOV Source Type":
                                        // Choice values get a capital first letter: "none" is
                                        // stored as "None".
                                        detailModel.Variables[fieldName.Replace("*", "") + "^" + displayName.Replace("*", "")] = (p.children[iLoop2].children[iLoop3].properties.value.ToUpper()[0] + (p.children[iLoop2].children[iLoop3].properties.value.Substring(1))).Replace(Util.getQuoteAscii(), "'");
                                        break;
                                    default:
                                        {
                                            // Check box rows store properties.@checked instead of
                                            // the text value.
                                            if ((p.children[iLoop2].children[iLoop3].type ?? "").ToLower() == "propertycheckbox")
                                            {
                                                detailModel.Variables[fieldName.Replace("*", "") + "^" + displayName.Replace("*", "")] = p.children[iLoop2].children[iLoop3].properties.@checked;
                                            }
                                            else
                                            {
                                                detailModel.Variables[fieldName.Replace("*", "") + "^" + displayName.Replace("*", "")] = (p.children[iLoop2].children[iLoop3].properties.value ?? "").Replace(Util.getQuoteAscii(), "'");
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                    }

                    // When any row in the group changed, every attribute whose key contains the
                    // cleaned field name followed by '^' gets '*' added to its category. For
                    // example, "\b\bMYFIELD" becomes "\b\bMYFIELD*".
                    if (isChanged)
                    {
                        foreach (var att in detailModel.Attributes.Where(x => x.Key.Contains(fieldName + "^")))
                        {
                            detailModel.Attributes[att.Key].Category = detailModel.Attributes[att.Key].Category + "*";
                        }
                    }
                    isChanged = false;
                }


                // The adapter and DataContext are set only after all groups are built, so the
                // field grid binds to the complete model.
                detailModel.SelectedObj = new DictionaryPropertyGridAdapter<String, Object>(detailModel.Variables, detailModel.Attributes);
                fieldPropertyGrid.DataContext = detailModel;
            }

            // Reached only when action exists.
            progressBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs setDefaultValue on the window's UI thread. Invoke blocks the caller until it
        /// finishes.
        /// </summary>
        public void ShowDefaultValue(string value)
        {
            this.Dispatcher.Invoke(new Action(() => { setDefaultValue(value); }));
        }

        /// <summary>
        /// Applies a value to the current row of the active grid. It stores the value, rebinds and
        /// reselects the row, sends action 6, and records the value in listFieldChanged under the
        /// row's property id. Rebuilding the adapter and resetting DataContext makes the grid show
        /// the new value.
        /// </summary>
        public void setDefaultValue(string value)
        {
            String key = String.Empty;
            // Same trimming of JObject text as in CellValueChanged. A null value is taken as an
            // empty string.
            value = value ?? "";
            string changeValue = new JObject(new JProperty("value", value)).ToString().Substring(1);
            changeValue = changeValue.Substring(0, changeValue.Length - 1);
            // The header branch ends with key changed to "Page^label", and the field branch keeps
            // "field^label". Each then matches listProperty for the shared record step below.
            if (isActiveInPropertyDefinitions)
            {
                // Page rows are keyed by label in headerModel and by "Page^label" in listProperty.
                key = currentProperty.Replace("*", "");
                // Only lowercase "true" and "false" become booleans. "True" stays text.
                if (value.Equals("false") || value.Equals("true"))
                {
                    headerModel.Variables[key] = bool.Parse(value);
                }
                else
                {
                    headerModel.Variables[key] = value;
                }
                headerModel.SelectedObj = new DictionaryPropertyGridAdapter<String, Object>(headerModel.Variables, headerModel.Attributes);
                propertyGrid.DataContext = headerModel;
                // Reselects the row that was just rewritten.
                propertyGrid.SelectedPropertyPath = key;
                NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + headerModel.Attributes[key].ID + "'," + changeValue + "}");
                key = "Page^" + key;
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
                detailModel.SelectedObj = new DictionaryPropertyGridAdapter<String, Object>(detailModel.Variables, detailModel.Attributes);
                fieldPropertyGrid.DataContext = detailModel;
                fieldPropertyGrid.SelectedPropertyPath = key;
                // Field rows are sent by Tag, and header rows by ID.
                NETKeyListener.sendStringPers("'action':6, 'content':{'property_name':'" + detailModel.Attributes[key].Tag + "'," + changeValue + "}");
            }

            // An id already recorded is overwritten. A new one is added.
            if (listFieldChanged != null)
            {
                if (listFieldChanged.Get(listProperty[key]) != null)
                {
                    listFieldChanged[listProperty[key]] = value + "";
                }
                else
                {
                    listFieldChanged.Add(listProperty[key] + "", value + "");
                }
            }

            progressBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Rebuilds the grids on the UI thread at Render priority, blocking the caller until
        /// ShowData returns.
        /// </summary>
        public void ShowPersonalization()
        {
            this.Dispatcher.Invoke(new Action(() => { ShowData(); }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Handles the toolbar by button name. Save sends action 3, Default sends action 4 after
        /// confirmation, Cancel sends action 5 and closes the window, and Revert sends action 7 for
        /// the current row. Other buttons open dialogs. Most buttons also run CloseObject before
        /// the action is sent.
        /// </summary>
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sbJson = new StringBuilder();

            // A button with no name matches no case and goes on to CloseObject.
            string senderName = ((e.Source as Button).Name) ?? "";
            switch (senderName)
            {
                // The barcode form opens maximized, non-resizable and modal.
                case "tbtnBarcode":
                    Util.barPersonalizationForm = new BarPersonalizationForm();
                    Util.barPersonalizationForm.WindowState = WindowState.Maximized;
                    Util.barPersonalizationForm.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                    Util.barPersonalizationForm.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
                    Util.barPersonalizationForm.ResizeMode = ResizeMode.NoResize;
                    Util.barPersonalizationForm.ShowDialog();
                    break;
                case "tbtnCancel":
                    sbJson.Append("'action':5");
                    Close();
                    break;
                // Declining the reset returns before CloseObject, so nothing is sent and no state
                // is dropped.
                case "tbtnDefault":
                    if (Util.ShowDialog("Confirm", "Are you sure you want to reset?", "Confirm", null))
                    {
                        sbJson.Append("'action':4");
                        break;
                    }
                    return;
                // Info and New share this branch. The field dialog opens only if Util.dffForm is
                // not already set.
                case "tbtnInfo":
                case "tbtnNew":
                    isNewField = true;
                    progressBar.Visibility = Visibility.Visible;
                    if (Util.dffForm == null)
                    {
                        Util.dffForm = new DFFForm();
                        Util.dffForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        Util.dffForm.ShowDialog();
                    }
                    break;
                // Closes without sending a message. isNeedCancel is cleared first.
                case "tbtnPageWizard":
                    isNeedCancel = false;
                    Close();
                    break;
                case "tbtnRevert":
                    progressBar.Visibility = Visibility.Visible;
                    // Level, Value and rows without a category cannot be reverted. Header rows are
                    // looked up as "Page^label".
                    if (currentProperty != null && !currentProperty.Replace("*", "").Equals("Level") && !currentProperty.Replace("*", "").Equals("Value") && !String.IsNullOrEmpty(currentPropertyCategory))
                    {
                        NETKeyListener.sendStringPers("'action':7, 'content':{'property_name':'" + listProperty[(isActiveInPropertyDefinitions ? "Page^" : "") + currentProperty.Replace("*", "")] + "'}");
                    }
                    break;
                case "tbtnSave":
                    sbJson.Append("'action':3");
                    break;
            }

            // Save, Default, Info, the page wizard and unnamed buttons drop all state here.
            // Barcode, Cancel, New and Revert keep it.
            if (!senderName.Equals("tbtnBarcode", StringComparison.OrdinalIgnoreCase) && !senderName.Equals("tbtnCancel", StringComparison.OrdinalIgnoreCase) && !senderName.Equals("tbtnNew", StringComparison.OrdinalIgnoreCase) && !senderName.Equals("tbtnRevert", StringComparison.OrdinalIgnoreCase))
            {
                CloseObject();
            }

            // For Save, the message goes out after CloseObject.
            if (!String.IsNullOrEmpty(sbJson.ToString()))
            {
                NETKeyListener.sendStringPers(sbJson.ToString());
            }

            sbJson = null;
        }

        /// <summary>
        /// Focuses the definition at index when it exists, then selects "category^name", for
        /// example "Global^Value". The selection is set even when the index is out of range.
        /// </summary>
        private void SetFocusOnProperty(ref PropertyGridControlEx propGrid, String propertyName, String category, int index)
        {
            if (index < propGrid.PropertyDefinitions.Count)
            {
                var item = propGrid.PropertyDefinitions.ElementAt(index);
                item.Focus();
            }

            propGrid.SelectedPropertyPath = category + "^" + propertyName;
        }
        #endregion

        /// <summary>
        /// Creates every collection that ShowData clears and fills, resets the flags, shows the
        /// progress bar and loads the grids.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            listFieldChanged = new NameValueCollection();
            listProperty = new NameValueCollection();
            listLovField = new NameValueCollection();
            listDffField = new NameValueCollection();
            listNewFields = new ArrayList();

            // Column order matches the indexes 0 to 2 that ShowData writes.
            listAllProperty = new DataTable();
            listAllProperty.Columns.Add("Category");
            listAllProperty.Columns.Add("Fields");
            listAllProperty.Columns.Add("TabCount");

            // Order is an int column so that the numbers compare as numbers.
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

            // isNeedCancel starts true, and the close paths clear it.
            isNeedCancel = true;
            isNewField = false;
            isActivateLov = false;
            isOfflineMode = false;
            // Mouse.OverrideCursor applies to the whole application until it is changed again.
            Mouse.OverrideCursor = Cursors.Arrow;

            Util.isLov = false;

            // The name column takes a fifth of the width in both grids.
            propertyGrid.HeaderColumnWidth = new GridLength(0.2, GridUnitType.Star);
            fieldPropertyGrid.HeaderColumnWidth = new GridLength(0.2, GridUnitType.Star);

            progressBar.Visibility = Visibility.Visible;

            ShowData();
        }

        /// <summary>
        /// Keyboard shortcuts. F1 shows the row description. F2, F3 and F4 send save, cancel and
        /// reset and then drop state. F5 reverts, F6 closes. Tab and Return prepare the move-next
        /// or LOV behavior used by the CellValueChanged handlers.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // F1 shows the Description that ShowData stored for the selected row. Spaces are
                // removed from the path before the lookup.
                case Key.F1:
                    string selectedPropertyPath = "";
                    if (isActiveInPropertyDefinitions && propertyGrid.SelectedPropertyPath != null)
                    {
                        selectedPropertyPath = propertyGrid.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "");
                        if (headerModel.Attributes.ContainsKey(selectedPropertyPath))
                        {
                            Util.ShowDialog(selectedPropertyPath + " Information", headerModel.Attributes[selectedPropertyPath].Description ?? "", "Message", null);
                            return;
                        }
                    }
                    else if (!isActiveInPropertyDefinitions && fieldPropertyGrid.SelectedPropertyPath != null)
                    {
                        selectedPropertyPath = fieldPropertyGrid.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "");
                        if (detailModel.Attributes.ContainsKey(selectedPropertyPath))
                        {
                            Util.ShowDialog(selectedPropertyPath + " Information", detailModel.Attributes[selectedPropertyPath].Description ?? "", "Message", null);
                            return;
                        }
                    }
                    break;
                // F2 sends the same message as Save. Unlike the F3 path, the window itself is not
                // closed here.
                case Key.F2:
                    NETKeyListener.sendStringPers("'action':3");
                    CloseObject();
                    break;
                // F3 sends the Cancel message but runs CloseObject instead of closing the window.
                case Key.F3:
                    NETKeyListener.sendStringPers("'action':5");
                    CloseObject();
                    break;
                // F4 asks for confirmation, like the Default button. Declining does nothing.
                case Key.F4:
                    if (Util.ShowDialog("Confirm", "Are you sure you want to reset?", "Confirm", null))
                    {
                        NETKeyListener.sendStringPers("'action':4");
                        CloseObject();
                    }
                    break;
                // Does nothing until an edit has set a cursor category. The row's listLovField
                // entry decides between opening the LOV and moving on.
                case Key.Tab:
                case Key.Return:
                    {
                        if (!String.IsNullOrEmpty(currentCursorFieldCategory))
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
                                selectedPropertyPath = propertyGrid.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "").Replace("\b", "");
                                // An empty value on a LOV row opens the dialog at once, because no
                                // edit will arrive to trigger it.
                                if (headerModel.Attributes.ContainsKey(selectedPropertyPath) && headerModel.Attributes[selectedPropertyPath].Index != -1 && headerModel.Variables[selectedPropertyPath].Equals(""))
                                {
                                    ActivateLovField();
                                }
                            }
                            else if (!isActiveInPropertyDefinitions && fieldPropertyGrid.SelectedPropertyPath != null)
                            {
                                selectedPropertyPath = fieldPropertyGrid.SelectedPropertyPath.Replace("*", "").Replace(" ", "").Replace("<", "").Replace(">", "").Replace("\b", "").Replace(")", "");
                                if (detailModel.Attributes.ContainsKey(selectedPropertyPath) && detailModel.Attributes[selectedPropertyPath].Index != -1 && detailModel.Variables[selectedPropertyPath].Equals(""))
                                {
                                    ActivateLovField();
                                }
                            }
                        }
                    }
                    break;
                // F5 matches the Revert button, including its exceptions for Level, Value and rows
                // without a category.
                case Key.F5:
                    progressBar.Visibility = Visibility.Visible;
                    if (currentProperty != null && !currentProperty.Replace("*", "").Equals("Level") && !currentProperty.Replace("*", "").Equals("Value") && !String.IsNullOrEmpty(currentPropertyCategory))
                    {
                        NETKeyListener.sendStringPers("'action':7, 'content':{'property_name':'" + listProperty[(isActiveInPropertyDefinitions ? "Page^" : "") + currentProperty.Replace("*", "")] + "'}");
                    }
                    break;
                // F6 matches the page wizard button and also clears Util.personalizationForm.
                case Key.F6:
                    isNeedCancel = false;
                    Close();
                    Util.personalizationForm = null;
                    break;
            }
        }

        /// <summary>
        /// Orders the field grid. Rows are ordered by their numeric Description, as in the header
        /// grid. For categories, '\b' is replaced by '1' and the headers are sorted in descending
        /// order, so fewer leading '1's rank higher. For letter-initial names, "\b\bAlpha" becomes
        /// "11Alpha" and sorts before "\b\b\b\bBeta" ("1111Beta"), because the letter outranks '1'
        /// at the third character. Groups therefore keep their load order.
        /// </summary>
        private void fieldPropertyGrid_Sort(object sender, PropertyGridSortingEventArgs args)
        {
            if (args.SourceCollection.All((RowInfo x) => x.IsCategory))
            {
                args.ResultCollection = args.SourceCollection.OrderByDescending((RowInfo x) => x.Header.Replace("\b", "1"));
            }
            else
                args.ResultCollection = args.SourceCollection.OrderBy((RowInfo x) => Convert.ToInt32(x.Description));
        }

        /// <summary>
        /// Reopens the barcode form when Util.isNeedCloseBarPers asks for it, and restores the memo
        /// popup.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (Util.isNeedCloseBarPers)
            {
                // The flag is cleared before ShowDialog. When the dialog closes and this window is
                // activated again, the form is not opened once more.
                Util.isNeedCloseBarPers = false;
                Util.barPersonalizationForm = new BarPersonalizationForm();
                Util.barPersonalizationForm.WindowState = WindowState.Maximized;
                Util.barPersonalizationForm.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                Util.barPersonalizationForm.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
                Util.barPersonalizationForm.ResizeMode = ResizeMode.NoResize;
                Util.barPersonalizationForm.ShowDialog();
            }

            // Reopens the memo popup with the text, caret and cursor saved when it closed.
            // Clearing lastPopupValue to null keeps a stale text from being shown next time; with
            // none saved, the editor is left as it is.
            if (memoEdit != null && lastPopupValue != null)
            {
                memoEdit.EditValue = lastPopupValue;
                memoEdit.CaretIndex = lastCaretIndex;
                memoEdit.SelectionStart = lastCursorPos;
                memoEdit.SelectionLength = 0;
                memoEdit.ShowPopup();

                lastPopupValue = null;
            }
        }

        /// <summary>
        /// Saves the memo popup's text, caret and selection start, read from the first TextEdit in
        /// the popup's visual tree. Because null text becomes "", each close leaves a saved value
        /// that Window_Activated will restore.
        /// </summary>
        private void memoEdit_PopupClosing(object sender, ClosingPopupEventArgs e)
        {
            if (PopupBaseEditHelper.GetPopup(memoEdit) != null)
            {
                TextEdit textEdit = LayoutTreeHelper.GetVisualChildren(((Popup)PopupBaseEditHelper.GetPopup(memoEdit)).Child).OfType<TextEdit>().FirstOrDefault();

                lastPopupValue = (textEdit.EditValue) + "";
                lastCaretIndex = textEdit.CaretIndex;
                lastCursorPos = textEdit.SelectionStart;
            }
        }

        /// <summary>
        /// Once the memo editor is hidden, it is unhooked and forgotten along with its saved text,
        /// so Window_Activated has nothing to reopen.
        /// </summary>
        private void propertyGrid_HiddenEditor(object sender, PropertyGridEditorEventArgs args)
        {
            if (args.Editor is MemoEdit)
            {
                memoEdit.PopupClosing -= memoEdit_PopupClosing;
                memoEdit = null;
                lastPopupValue = null;
            }
        }

        /// <summary>
        /// Tracks the shown memo editor so that its popup closing can be saved.
        /// </summary>
        private void propertyGrid_ShownEditor(object sender, PropertyGridEditorEventArgs args)
        {
            if (args.Editor is MemoEdit)
            {
                memoEdit = args.Editor as MemoEdit;
                memoEdit.PopupClosing += memoEdit_PopupClosing;
            }
        }

        /// <summary>
        /// Opens an 800 by 600 modal EditorForm for the editor that owns the clicked button. The
        /// form gets the owning editor as baseEdit and starts with its current value as text. When
        /// no owning editor is found, nothing happens.
        /// </summary>
        private void Editor_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            BaseEdit ownerEdit = BaseEdit.GetOwnerEdit((DependencyObject)sender);
            if (ownerEdit == null)
                return;
            EditorForm editorForm = new EditorForm();
            editorForm.baseEdit = ownerEdit;
            editorForm.getEditor().Text = ownerEdit.EditValue + "";
            editorForm.Height = 600;
            editorForm.Width = 800;
            editorForm.ShowDialog();
        }
    }
}
