/*
 * Lets the user pick one row from a list of values and passes the choice on. showData builds a
 * DataTable from the column names and rows of a JSON reply and shows it through its DataView in
 * the list view. When the list has only one row, showData picks it without asking. The search box
 * and its buttons filter that view on its first column. btnSelect_Click sends the selected row's
 * id and display value as action 1, updates the personalization form and closes the window.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Newtonsoft.Json;


namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for LovForm.xaml
    /// </summary>
    public partial class LovForm : Window
    {
        /// <summary>
        /// Rows of the current reply, and the view over them that the list shows and the search
        /// filters; both are null before showData and after a selection.
        /// </summary>
        private DataTable dt;
        private DataView dv;
        /// <summary>
        /// Holds the selected row's id while it is sent, then its display value.
        /// </summary>
        public string value = "";
        /// <summary>
        /// Name of the list; it becomes the table name, part of the title, and the level sent with
        /// the choice.
        /// </summary>
        public string level = "";
        /// <summary>
        /// Page counter; Window_Loaded sets it to 1, and the paging handlers act only while it is
        /// above 1.
        /// </summary>
        private int pageIndex;

        public LovForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts on page 1 with both paging buttons hidden.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pageIndex = 1;
            btnNext.Visibility = Visibility.Hidden;
            btnPrev.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// An empty string does nothing. The reply is parsed on the calling thread, and the table
        /// is built through the window's dispatcher at Render priority, because that step updates
        /// the list view.
        /// </summary>
        public void showData(String json)
        {                       
            if (json != "")
            {
                Beans.Parser.Action response = Newtonsoft.Json.JsonConvert.DeserializeObject<Beans.Parser.Action>(json);
                this.Dispatcher.Invoke(new Action(() => {
                    if (response != null)
                    {
                        this.dt = new DataTable(this.level);

                        this.Title = this.level + " LOV";

                        DataRow dr = null;
                        for (int i = 0; i < response.content.column_name.Count; i++)
                        {
                            // Each column name is trimmed and used both as the table column and as
                            // the binding path of its grid column, so the two stay matched by
                            // name.
                            this.dt.Columns.Add(response.content.column_name[i].Trim());
                            this.gridView.Columns.Add(new GridViewColumn { Header = response.content.column_name[i].Trim(), DisplayMemberBinding = new Binding(response.content.column_name[i].Trim()) });
                        }

                        for (int i = 0; i < response.content.row_value.Count; i++)
                        {
                            dr = dt.NewRow();
                            // Each row must have at least as many values as there are columns;
                            // values are trimmed and placed by position.
                            for (int j = 0; j < response.content.column_name.Count; j++)
                            {
                                dr[j] = response.content.row_value[i][j].Trim();
                            }
                            dt.Rows.Add(dr);
                            dr = null;
                        }

                        dv = dt.DefaultView;                        
                        listView.ItemsSource = this.dv;

                        if (this.dt.Rows.Count == 1) // auto select if only 1 record
                        {
                            // btnSelect_Click then sends the row and closes the window, so a
                            // one-row list is chosen without user input.
                            listView.SelectedIndex = 0;
                            btnSelect_Click(null, null);
                        }
                    }

                    response = null;
                }),System.Windows.Threading.DispatcherPriority.Render);

                // Sets the application cursor back to the arrow once the list is built.
                Mouse.OverrideCursor = Cursors.Arrow;

            }            
        }           

        /// <summary>
        /// An empty box removes the filter; with no data loaded, a message is shown instead.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (dv != null)
            {
                if (txtSearch.Text.Equals(String.Empty))
                {
                    this.dv.RowFilter = ""; 
                    return;
                }      

                // Filters on the first column only. The LIKE wildcards and brackets are put in
                // brackets so they match themselves, and single quotes are doubled so the text
                // stays a valid RowFilter literal; for example O'Neil* becomes like '%O''Neil[*]%'.
                dv.RowFilter = "[" + this.dt.Columns[0].ColumnName + "] like '%" + Regex.Replace(txtSearch.Text, @"[\[\]*%]", "[$0]").Replace("'", "''") + "%'";
            }
            else
            {
                Utils.Util.ShowDialog("Message", "Data is empty", "Message");
            }
        }

        /// <summary>
        /// Empties the box and removes any filter.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = String.Empty;
            if (dv != null)
            {
                dv.RowFilter = "";
            }

        }
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedIndex > -1)
            {
                // Reads from the view the list shows, so the list index picks the selected row also
                // while a search filter is applied. Column 0 is the id and column 1 is the display
                // value. The values are written as JSON strings, so quotes in them stay text.
                value = dv[listView.SelectedIndex][0]?.ToString() ?? "";
                // The personalization form gets the id and is told to reload.
                Utils.Util.personalizationForm.lovValueLevel = value;
                Utils.Util.personalizationForm.isReload = true;
                Event.NETKeyListener.sendStringPers("'action':1, 'content':{'level':" + JsonConvert.ToString(level) + ",'value_id':" + JsonConvert.ToString(value) + ",'value':" + JsonConvert.ToString(dv[listView.SelectedIndex][1]?.ToString()) + "}");
                // After sending, value is replaced with the display value, and the table and view
                // are released before the window closes.
                value = dv[listView.SelectedIndex][1]?.ToString() ?? "";
                dv = null;
                dt.Clear();
                dt = null;
                this.Close();
            }
            else
            {
                Utils.Util.ShowDialog("Message", "Please select row", "Message");
            }
        }

        /// <summary>
        /// Both paging handlers work only while pageIndex is above 1. Each lowers pageIndex by one
        /// and sends key code 66 for next or 65 for previous.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (pageIndex > 1)
            {
                pageIndex -= 1;
                Event.NETKeyListener.sendKey(sender, 66);
            }
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (pageIndex > 1)
            {
                pageIndex -= 1;
                Event.NETKeyListener.sendKey(sender, 65);
            }
        }

        private void txtSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Before any data has loaded there is nothing to filter.
            if (e.Key == System.Windows.Input.Key.Return && dv != null)
            {
                // Return on an empty box removes the filter, as in btnSearch_Click.
                if (txtSearch.Text.Equals(String.Empty))
                {
                    this.dv.RowFilter = "";
                    return;
                }

                // Has the same filter as btnSearch_Click.
                dv.RowFilter = "[" + this.dt.Columns[0].ColumnName + "] like '%" + Regex.Replace(txtSearch.Text, @"[\[\]*%]", "[$0]").Replace("'", "''") + "%'";
            }
        }
    }
}
