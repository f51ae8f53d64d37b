/*
 * A DevExpress chart whose text color follows the app theme; ShowChart sets a DataTable as the
 * chart's data source.
 */
using DevExpress.Xpf.Charts;
using FlexiDesktop.Beans;
using System.Data;
using System.Windows.Markup.Localizer;
using System.Windows.Media;

namespace FlexiDesktop.Controls
{
    public class FlexiChart : ChartControl
    {
        private string controlName;

        public FlexiChart()
        {
            BrushConverter converter = new BrushConverter();
            // The theme color goes through its string form, which BrushConverter must be able to
            // parse back into a Brush.
            base.Foreground = (Brush)converter.ConvertFromString(AppTheme.BodyTextColor.ToString());
        }

        public void ShowChart(DataTable dt)
        {
            base.DataSource = dt;
        }

        public string ControlName { get => controlName; set => controlName = value; }
    }    
}
