using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FlexiDesktop.Beans;
using FlexiDesktop.Beans.Parser;
using FlexiDesktop.Event;
using FlexiDesktop.Utils;

namespace FlexiDesktop.Controls
{
    public partial class FlexiDataGrid : INotifyPropertyChanged
    {
        private Brush _headerColor;

        public string sort_column { get; set; }
        public string sort_order { get; set; }
        public int currentPage { get; set; }
        public bool showSelection = false;
        public int rowSize;
        public int oldValue;

        private bool? _isSelectedAll;

        public bool? IsSelectedAll
        {
            get => _isSelectedAll;
            set
            {
                if (value != _isSelectedAll)
                {
                    _isSelectedAll = value;
                    OnPropertyChanged("IsSelectedAll");
                }
            }
        }

        public List<Field> fields = new List<Field>();

        public event PropertyChangedEventHandler PropertyChanged;

        public FlexiDataGrid()
        {
            InitializeComponent();
            // Lets code that holds only the inner DataGrid reach this control.
            dataGrid.Tag = this;
            dataGrid.FontSize = int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);

            var bc = new BrushConverter();

            HeaderColor = (Brush)bc.ConvertFromString(AppTheme.Color.ToString());
            // Runs after HeaderColor is set, so the Material style's white header wins.
            setStyle();

            dataGrid.Loaded += (s, e) => DataGridChangeStyle();
            dataGrid.Sorting += (s, e) =>
            {
                // Sorting is done by the host. Marking it handled stops the grid from reordering
                // rows locally.
                e.Handled = true;
                var order = "ASC";
                if (e.Column.SortDirection.HasValue)
                {
                    // An ascending column switches to DESC; unsorted or descending sends ASC. For
                    // example, the third column sorted ascending sends "2,DESC".
                    if (e.Column.SortDirection.ToString().ToLower().Equals("ascending"))
                        order = "DESC";
                }
                NETKeyListener.sendTableSort("105", "", e.Column.DisplayIndex + "," + order, Name);
            };
        }

        private void DataGridChangeStyle()
        {
            DataGridRow row = null;
            DataGridCell cell = null;
            var dv = dataGrid.ItemsSource as DataView;
            // fields is indexed by row position and must have an entry for every row in the view.
            for (var i = 0; i < dv.Count; i++)
            {
                if (!fields[i].properties._isSelectable)
                {
                    // Rows not yet realised return null and keep their default colour.
                    dataGrid.Columns[dataGrid.Columns.Count - 1].IsReadOnly = true;
                    row = dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                    if (row != null) row.Background = new SolidColorBrush(Colors.Gray);
                }


                // Colour j applies to column j + 1, so the first column is skipped. Values are
                // either "r,g,b" such as "255,0,0" or a colour name.
                if (fields[i].properties._colors != null)
                    for (var j = 0; j < fields[i].properties._colors.Length; j++)
                    {
                        row = dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                        if (row != null && dataGrid.Columns[j + 1].GetCellContent(row) != null)
                        {
                            cell = dataGrid.Columns[j + 1].GetCellContent(row).Parent as DataGridCell;
                            if (fields[i].properties._colors[j].IndexOf(",") >= 0)
                            {
                                var rgb = fields[i].properties._colors[j].Split(',');
                                cell.Background = new SolidColorBrush(Color.FromRgb(Convert.ToByte(rgb[0]), Convert.ToByte(rgb[1]), Convert.ToByte(rgb[2])));
                            }
                            else cell.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(fields[i].properties._colors[j].ToLower()));
                        }
                    }
            }
        }

        public void setPaging(int total, int page)
        {
            // No pages shows "Page 0 of 0".
            if (total == 0) page = 0;

            currentPage = page;

            // The pager is hidden and given zero height for zero or one page.
            if (total == 1 || total == 0)
            {
                pagination.Visibility = Visibility.Collapsed;
                pagination.Height = 0;
            }
            else
            {
                pagination.Visibility = Visibility.Visible;
                pagination.Height = 34;
            }

            lblPaging.Text = "Page " + page + " of " + total;

            if (SystemConfiguration.UserConfig["TABLE_SCROLL_TYPE"].Equals("PAGING"))
            {
                // In paging mode the scrollbar mirrors the page. oldValue records the page so the
                // next scroll can tell which direction it moved.
                customSC.Value = page;
                oldValue = page;
                customSC.Maximum = total;
            }

            //DARK MODE CHECK
            bool status = Util.IsWindowsInDarkMode();
            if (status)
                lblPaging.Foreground = Brushes.Black;
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            NETKeyListener.sendString("96", "", Name);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            NETKeyListener.sendString("97", "", Name);
        }

        public Brush HeaderColor
        {
            get => _headerColor;
            set
            {
                if (value != _headerColor)
                {
                    _headerColor = value;
                    OnPropertyChanged("HeaderColor");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,
                    new PropertyChangedEventArgs(propertyName));
        }

        private void customSC_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            if (SystemConfiguration.UserConfig["TABLE_SCROLL_TYPE"].Equals("PAGING"))
            {
                // Each scroll event sends a single previous or next request, whatever the distance
                // moved. The request is limited to the range 1 to Maximum.
                if (oldValue > e.NewValue && e.NewValue >= 1) NETKeyListener.sendString("96", "", Name);
                else if (oldValue < e.NewValue && e.NewValue <= customSC.Maximum) NETKeyListener.sendString("97", "", Name);
            }
            else
            {
                if (!(e.NewValue < customSC.Maximum || e.NewValue >= 0d))
                    return;

                // In non-paging mode the scrollbar position selects the row at that index.
                dataGrid.SelectedIndex = Convert.ToInt16(e.NewValue);
            }
        }

        public void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            var value = "";
            value = Util.gridTextBoxValue;
            // The text of the current FlexiText, when there is one, takes priority over the shared
            // grid text value.
            if (Util.render.currentField is FlexiText) value = (Util.render.currentField as FlexiText).Text;
            // The target is the checkbox Tag with "_COLUMN" appended.
            NETKeyListener.sendString("99", value, ((CheckBox)sender).Tag + "_COLUMN");
        }

        private void DataGrid_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Get the clicked cell
            DependencyObject parent = (DependencyObject)e.OriginalSource;
            // Walks up from the clicked element to the cell that contains it.
            while (parent != null && !(parent is DataGridCell))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent is DataGridCell cell)
            {
                cell.Focus(); // Ensure the cell gets focus

                // Get the cell value
                if (cell.Content is TextBlock textBlock)
                {
                    cell.ContextMenu = (ContextMenu)FindResource("CellContextMenu");
                    cell.ContextMenu.Tag = textBlock.Text; // Store cell value
                }
            }
        }
        private void CopyValue_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                ContextMenu contextMenu = menuItem.Parent as ContextMenu;
                if (contextMenu != null)
                {
                    string cellValue = contextMenu.Tag as string;
                    if (cellValue != null)
                    {
                        // Clipboard access can fail, for example when another process holds it.
                        // The failure is shown to the user rather than thrown.
                        try
                        {
                            Clipboard.SetText(cellValue); // Copy to clipboard
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Could not copy to clipboard: " + ex.Message, "Copy Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
        }

        private void setStyle() {
            var bc = new BrushConverter();
            // A null theme value counts as not Material.
            if ((AppTheme.dataTable ?? "").Equals("Material"))
            {
                dataGrid.Background = Brushes.White;
                HeaderColor = Brushes.White;
                var color = (Brush)bc.ConvertFromString(AppTheme.Color.ToString());
                dataGrid.BorderBrush = color;
                dataGrid.VerticalGridLinesBrush = Brushes.Transparent;
                dataGrid.HorizontalGridLinesBrush = color;
            }
        }
    }
}
