/*
 * A user control that wraps a chart and a no-data label from its XAML. ShowChart binds a DataTable
 * to the chart, and the getters hand both elements to callers so they can style the chart or
 * toggle the label.
 */
using DevExpress.Xpf.Charts;
using FlexiDesktop.Beans;
using System.ComponentModel;
using System.Data;
using System.Windows.Controls;
using System.Windows.Media;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// Interaction logic for FlexiChartUI.xaml
    /// </summary>
    public partial class FlexiChartUI : UserControl, INotifyPropertyChanged
    {
        private string controlName;
        public event PropertyChangedEventHandler PropertyChanged;
        public FlexiChartUI()
        {
            // This must run first, because it creates chartControl and lblNoData, which the
            // methods below use.
            InitializeComponent();
            BrushConverter converter = new BrushConverter();
            Foreground = (Brush)converter.ConvertFromString(AppTheme.BodyTextColor.ToString());
        }

        public void ShowChart(DataTable dt)
        {
            chartControl.DataSource = dt;
        }

        public ChartControl GetChartControl()
        {
            return chartControl;
        }

        public Label GetLabel()
        {
            return lblNoData;
        }

        public string ControlName { get => controlName; set => controlName = value; }

        /// <summary>
        /// Derived classes call this to notify bindings; the null-conditional call does nothing
        /// when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
