/*
 * Turns one server content into what UIForm shows. A frame with no page only updates the message.
 * Dialog and popup types open a window over the current page and stop there. Otherwise the title
 * and sign-on state are updated, and the body becomes either a LOV table, a menu list, or a form
 * page built by addField, which creates controls through BeanPool and recurses into their
 * children. createTable feeds grids and charts. The fields listed at the top are reset for each
 * form page and then read by other classes, and listen makes a pick in a menu or LOV send code
 * "99" through NETKeyListener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FlexiDesktop.Beans;
using FlexiDesktop.Beans.Parser;
using FlexiDesktop.Controls;
using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using Page = FlexiDesktop.Beans.Parser.Page;

namespace FlexiDesktop.Client
{
    /// <summary>
    /// Builds each INTERFACE content the server sends into UIForm and keeps the page's state that
    /// the listeners read: the page's input fields in order, the current field and the kind of
    /// list shown. One instance per session, held in Util.render.
    /// </summary>
    public class Render
    {
        /// <summary>
        /// Control the cursor is put on after a form page is built; null when the page has no input
        /// field and content.value matches no control.
        /// </summary>
        public FrameworkElement currentField;
        public string currentFieldName = "";
        public string previousCursorControlName = "";
        /// <summary>
        /// Text, choice and date inputs of the current form page, in the depth-first order addField
        /// creates them, including those inside grids, group boxes and panels; it is cleared only
        /// when a form page is built, not for list or dialog frames.
        /// </summary>
        public List<FrameworkElement> pageFields = new List<FrameworkElement>();
        public Queue scannedData = new Queue();
        public bool isFirstScan;
        /// <summary>
        /// True for both "menu" and "lov", while isLov is true only for "lov"; both are set on
        /// every frame that is not a dialog or popup.
        /// </summary>
        public bool isList;
        public bool isLov;
        public ListBox lvMenu;
        public ListView lvLOV;
        /// <summary>
        /// The last FlexiDataGrid added on the current form page, so with two grids it holds the
        /// later one; null when the page has none.
        /// </summary>
        public FlexiDataGrid dataGrid;
        public string lastErrorMessage;
        public string lastStatusMessage = "";

        private readonly BeanPool beanPool = new BeanPool();

        /// <summary>
        /// Blocks until the socket is open; failures are thrown to the caller.
        /// </summary>
        public void ConnectWebSocket(string host, int port, bool isSecure)
        {
            ClientService.Connect(host, port, isSecure);
        }

        /// <summary>
        /// content.type chooses what the content is: "" a form page, "menu" and "lov" a list,
        /// "dialog" and "input" a DialogForm, "image", "pdf", "video" and "browser" a popup form.
        /// Runs on the UI thread.
        /// </summary>
        public void ParseJsonContent(Content content)
        {
            UIForm form = Util.uiForm;
            Page page = content.content;

            // Set before the null check so that a frame without a page still shows its status and
            // message.
            form.SetMessage(content.return_status, content.message, 0);
            if (page == null)
            {
                return;
            }

            // Dialogs and popups open over the current page and leave it as it is.
            switch (content.type)
            {
                case "dialog":
                case "input":
                    DialogForm dialog = new DialogForm();
                    dialog.Title = page.title ?? "";
                    dialog.message = page.content ?? "";
                    // Each child of the page becomes one button caption from its label; with no
                    // children the dialog gets null options.
                    dialog.options = page.children?.Length > 0 ? page.children.Select(x => x.properties.label).ToArray() : null;
                    dialog.type = content.type.Equals("input") ? content.type : "";
                    dialog.Owner = form;
                    // ShowDialog blocks until the dialog closes, so this return comes after it;
                    // the popups below use Show and return at once.
                    dialog.ShowDialog();
                    return;
                case "image":
                    new ImagePopupForm { data = page.content, Owner = form }.Show();
                    return;
                case "pdf":
                    new PdfPopupForm { data = page.content, Owner = form }.Show();
                    return;
                case "video":
                    new VideoPopupForm { data = page.content, Owner = form }.Show();
                    return;
                case "browser":
                    new BrowserForm { url = page.content, Owner = form }.Show();
                    return;
            }

            form.title.Text = page.title ?? "";
            form.lblSubTitle.Content = page.content;
            // NaN lets the subtitle row size to its text, and zero hides it when there is no
            // subtitle.
            form.divSubTitle.Height = string.IsNullOrEmpty(page.content) ? 0 : double.NaN;
            // The sign-on ends with the first page that is not the sign-on page; until then Back
            // closes the window.
            bool wasLoginPage = Util.isLoginPage;
            // Because of the &&, the flag can only go from true to false here. A title of "Sign
            // On" keeps it true, and the first other title, such as "Main Menu", clears it for
            // good.
            Util.isLoginPage = Util.isLoginPage && form.title.Text.ToLower().Equals("sign on");
            // With REMEMBER_PASSWORD, a passed sign-on is kept encrypted in enclog.txt for FlexiText's
            // auto-fill.
            if (wasLoginPage && !Util.isLoginPage && Util.isStorePassword && !string.IsNullOrEmpty(Util.password))
            {
                // Written only on that one true-to-false step, and each write replaces the file's
                // previous content.
                File.WriteAllText(SystemConfiguration.GetApplicationData() + "enclog.txt", Util.EncryptPlainTextToCipherText(Util.userName + ":" + Util.password));
            }

            isLov = content.type.Equals("lov");
            isList = isLov || content.type.Equals("menu");
            form.bodyScrollViewer.Visibility = isList ? Visibility.Hidden : Visibility.Visible;
            form.bodyList.Visibility = isList && !isLov ? Visibility.Visible : Visibility.Hidden;
            // So "menu" shows bodyList, "lov" shows bodyLOV, and any other type shows the scroll
            // viewer.
            form.bodyLOV.Visibility = isLov ? Visibility.Visible : Visibility.Hidden;

            if (isLov)
            {
                // Same columns and rows as the LOV reply that LovForm reads.
                DataTable table = new DataTable();
                form.gvLOV.Columns.Clear();
                foreach (string column in content.column_name ?? new List<string>())
                {
                    table.Columns.Add(column.Trim());
                    // The binding path is the same trimmed name as the table column, so each
                    // GridView column shows its own DataTable column.
                    form.gvLOV.Columns.Add(new GridViewColumn { Header = column.Trim(), DisplayMemberBinding = new Binding(column.Trim()) });
                }
                foreach (List<string> row in content.row_value ?? new List<List<string>>())
                {
                    // Take cuts a row to the column count, so with 3 columns a 4-value row keeps
                    // its first 3 values. A shorter row fills only the leading columns.
                    table.Rows.Add(row.Take(table.Columns.Count).ToArray<object>());
                }
                form.lblLOVPaging.Text = page.content ?? "";
                lvLOV = form.lvLOV;
                lvLOV.ItemsSource = table.DefaultView;
                // Selecting the first row lets Enter send a pick without moving first.
                lvLOV.SelectedIndex = 0;
                lvLOV.Focus();
                listen(lvLOV);
                return;
            }

            if (isList)
            {
                lvMenu = form.listView;
                lvMenu.Items.Clear();
                foreach (Field field in page.children ?? new Field[0])
                {
                    // Tag carries the id that sendSelection sends when this item is picked.
                    lvMenu.Items.Add(new ListBoxItem { Content = field.properties.label, Tag = field.properties.id });
                }
                lvMenu.SelectedIndex = 0;
                lvMenu.Focus();
                listen(lvMenu);
                return;
            }

            form.bodyContent.Children.Clear();
            form.btnContainerContent.Children.Clear();
            pageFields.Clear();
            dataGrid = null;
            // Both panels, the field list, the grid and the page parameters are emptied, so
            // nothing of the previous page is kept; addField fills them again.
            Util.PageParameters.Clear();
            foreach (Field field in page.children ?? new Field[0])
            {
                // With the action-button row shown, the page's buttons go there.
                bool isButton = field.type is "btn" or "btnlgn" or "Signature" or "Document";
                // Buttons go to the action-button row only while it is visible; otherwise they are
                // placed in the body in page order with the other fields.
                addField(isButton && form.btnContainer.Visibility == Visibility.Visible ? form.btnContainerContent : form.bodyContent, field);
            }

            // The cursor goes to the control the server names in content.value, else to the first field.
            string name = (content.value ?? "").Replace(".", "_");
            currentField = pageFields.Find(x => x.Name == name)
                ?? (name == "" ? null : (LogicalTreeHelper.FindLogicalNode(form.bodyContent, name) ?? LogicalTreeHelper.FindLogicalNode(form.btnContainerContent, name)) as FrameworkElement)
                ?? pageFields.FirstOrDefault();
            currentFieldName = currentField?.Name ?? "";
            previousCursorControlName = currentFieldName;
            if (currentField != null)
            {
                // Taken as a local so the queued focus call targets this control even if
                // currentField changes before it runs.
                FrameworkElement field = currentField;
                // Deferred at Input priority so it runs after this method returns; composite
                // controls hand focus to their inner element.
                field.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    if (field is FlexiText text) text.SetFocus();
                    else if (field is FlexiDate date) date.SetFocus();
                    else if (field is FlexiDateCustom dateCustom) dateCustom.SetFocus();
                    else if (field is FlexiChoice choice) choice.SetFocus();
                    else if (field is FlexiRadioButton radio) radio.rdoButton.Focus();
                    else if (field is FlexiToggleButton toggle) toggle.tb.Focus();
                    else field.Focus();
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Creates the field's control through BeanPool from its type code, fills it from the
        /// field's properties and adds it, and its children, to the parent panel.
        /// </summary>
        private FrameworkElement addField(Panel parent, Field field)
        {
            // Missing properties become an empty object, so the reads below see nulls and false
            // instead of failing.
            FieldProperties p = field.properties ?? new FieldProperties();
            FrameworkElement control = beanPool.getControl(field.type ?? "") as FrameworkElement;
            if (control == null)
            {
                // A type code BeanPool does not map is skipped with its whole subtree, and a
                // FlexiGrid caller then leaves that cell empty.
                return null;
            }
            if (!string.IsNullOrEmpty(p.id))
            {
                // WPF names cannot hold '.'; NETKeyListener turns LOGIN names back on sending.
                control.Name = p.id.Replace(".", "_");
                if (p.value != null) Util.PageParameters.Add(p.id, p.value);
            }
            parent.Children.Add(control);

            if (control is FlexiLabel label)
            {
                // A label without a label text shows its value, and an empty string if both are
                // missing.
                label.lbl.Text = p.label ?? p.value ?? "";
            }
            else if (control is FlexiText text)
            {
                text.SetLabel(p.label ?? "");
                text.Text = p.value ?? "";
                // The remembered password completes the auto-filled sign-on.
                if (Util.isLoginPage && Util.isSendPassword && "pwtxt".Equals(field.type)) text.Text = Util.password;
            }
            else if (control is FlexiChoice choice)
            {
                choice.combo.DisplayMemberPath = "Value";
                choice.combo.SelectedValuePath = "Key";
                // options maps keys to texts: the list shows each Value, and the selected value is
                // its Key.
                choice.combo.ItemsSource = p.options;
                choice.SetLabel(p.label ?? "");
                choice.Text = p.value;
            }
            else if (control is FlexiDate date)
            {
                // For date fields the properties' type holds the date format, "DD/MM/YYYY" when
                // absent.
                date.setDateFormat(p.type ?? "DD/MM/YYYY");
                date.SetLabel(p.label ?? "");
                date.Text = p.value ?? "";
            }
            else if (control is FlexiDateCustom dateCustom)
            {
                dateCustom.setDateFormat(p.type ?? "DD/MM/YYYY");
                dateCustom.SetLabel(p.label ?? "");
                dateCustom.Text = p.value ?? "";
            }
            else if (control is FlexiButton button)
            {
                button.Content = p.label ?? "";
                button.isAttachment = "Document".Equals(field.type);
                // For buttons the checked flag sets isMulti.
                button.isMulti = p.@checked;
            }
            else if (control is CheckBox check)
            {
                check.Content = p.label;
                check.IsChecked = p.@checked;
            }
            else if (control is FlexiRadioButton radio)
            {
                radio.rdoButton.Content = p.label;
                radio.rdoButton.IsChecked = p.@checked;
            }
            else if (control is FlexiToggleButton toggle)
            {
                toggle.tb.Content = p.label;
                toggle.tb.IsChecked = p.@checked;
            }
            else if (control is FlexiPicture picture && !string.IsNullOrEmpty(p.value))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole base64-decoded stream during EndInit, so the image does
                // not depend on the stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(Convert.FromBase64String(p.value));
                image.EndInit();
                picture.Source = image;
            }
            else if (control is FlexiDataGrid grid)
            {
                // One child per row; value is "<page>,<total pages>".
                grid.fields = new List<Field>(field.children ?? new Field[0]);
                grid.sort_column = p.sort_column;
                grid.sort_order = p.sort_order;
                grid.dataGrid.ItemsSource = createTable(field).DefaultView;
                string[] paging = (p.value ?? "1,1").Split(',');
                // "3,10" calls setPaging(10, 3): total pages first, then the current page. A
                // missing value counts as page 1 of 1.
                grid.setPaging(Convert.ToInt32(paging[1]), Convert.ToInt32(paging[0]));
                dataGrid = grid;
            }
            else if (control is FlexiChart chart)
            {
                chart.ShowChart(createTable(field));
            }
            else if (control is FlexiCard card)
            {
                // One child per row; the row's children are its detail cells.
                card.GetItemControl().ItemsSource = (field.children ?? new Field[0]).Select(x => new ExpandableList
                {
                    RowId = x.properties.id,
                    Fields = (x.children ?? new Field[0]).Select(cell => new DynamicField
                    {
                        Caption = cell.properties.label,
                        Value = cell.properties.value,
                        Name = cell.properties.id,
                        Type = cell.type == "txt" ? FieldType.TextBox : cell.type == "btn" ? FieldType.Button : cell.type == "chk" ? FieldType.CheckBox : FieldType.Label
                    }).ToList()
                }).ToList();
            }
            else if (control is FlexiGrid table)
            {
                // Each child is a row whose children are its cells.
                foreach (Field row in field.children ?? new Field[0])
                {
                    // Each child row gets a new grid row, which is the index Count - 1 used below.
                    table.RowDefinitions.Add(new RowDefinition());
                    int column = 0;
                    foreach (Field cell in row.children ?? new Field[0])
                    {
                        // Columns grow to fit the widest row, so rows of 2 and 3 cells give 3
                        // columns.
                        if (table.ColumnDefinitions.Count <= column) table.ColumnDefinitions.Add(new ColumnDefinition());
                        // The recursive call adds the cell to the grid and, when it is an input,
                        // to pageFields.
                        FrameworkElement cellControl = addField(table, cell);
                        if (cellControl != null)
                        {
                            Grid.SetRow(cellControl, table.RowDefinitions.Count - 1);
                            Grid.SetColumn(cellControl, column);
                        }
                        // The column advances even for a skipped cell, so the cells after it keep
                        // their positions.
                        column++;
                    }
                }
            }
            else if (control is GroupBox fieldset)
            {
                // A GroupBox holds a single content element, so its children are stacked in one
                // panel.
                StackPanel body = new StackPanel();
                fieldset.Header = p.label;
                fieldset.Content = body;
                foreach (Field child in field.children ?? new Field[0]) addField(body, child);
            }
            else if (control is Panel panel)
            {
                // Any other panel takes its children in order; the branches above win for the
                // types they match.
                foreach (Field child in field.children ?? new Field[0]) addField(panel, child);
            }

            if (control is FlexiText || control is FlexiChoice || control is FlexiDate || control is FlexiDateCustom)
            {
                pageFields.Add(control);
            }
            return control;
        }

        /// <summary>
        /// One row per child; each child's options map column names to cell values.
        /// </summary>
        private static DataTable createTable(Field field)
        {
            DataTable table = new DataTable();
            Field[] rows = field.children ?? new Field[0];
            // Columns are the union of every row's option keys in first-seen order, so rows {a,b}
            // and {b,c} give columns a, b, c.
            foreach (string column in rows.SelectMany(x => x.properties.options.Keys).Distinct())
            {
                table.Columns.Add(column);
            }
            foreach (Field row in rows)
            {
                DataRow dataRow = table.NewRow();
                foreach (KeyValuePair<string, string> cell in row.properties.options)
                {
                    // A row that lacks a column's key leaves that cell DBNull.
                    dataRow[cell.Key] = cell.Value;
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }

        /// <summary>
        /// A click on an item or Enter in a menu or LOV list sends its id as target of code "99",
        /// as FlexiCard does for a row. The handlers are static so that a new Render does not add
        /// them twice.
        /// </summary>
        private static void listen(ListBox list)
        {
            list.PreviewMouseLeftButtonUp -= list_PreviewMouseLeftButtonUp;
            // Removing before adding keeps exactly one subscription, although listen runs for
            // every list frame on the same list.
            list.PreviewMouseLeftButtonUp += list_PreviewMouseLeftButtonUp;
            list.KeyDown -= list_KeyDown;
            list.KeyDown += list_KeyDown;
        }

        private static void list_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a click inside an item container sends; clicks on empty space or the scrollbar
            // do nothing.
            if (ItemsControl.ContainerFromElement((ItemsControl)sender, (DependencyObject)e.OriginalSource) != null)
            {
                sendSelection((ListBox)sender);
            }
        }

        private static void list_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                sendSelection((ListBox)sender);
                // Marked handled so Enter goes no further once the pick is sent.
                e.Handled = true;
            }
        }

        private static void sendSelection(ListBox list)
        {
            if (list.SelectedItem is ListBoxItem item)
            {
                // A menu item sends its Tag id; a LOV row sends its first column's value. With
                // nothing selected nothing is sent.
                NETKeyListener.sendString("99", "", item.Tag as string);
            }
            else if (list.SelectedItem is DataRowView row)
            {
                NETKeyListener.sendString("99", "", row[0].ToString());
            }
        }
    }
}
