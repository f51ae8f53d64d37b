// Stand-in for DevExpress WPF Charts' ChartControl (not served by any registry here): only the members FlexiDesktop calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// Draws a DataTable (or DataView) given as DataSource as a bar chart: the first column gives the
    /// argument labels, every further column is a series of bars, named in a legend at the top.
    /// </summary>
    public class ChartControl : Control
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            nameof(DataSource), typeof(object), typeof(ChartControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Brush[] SeriesBrushes = { Brushes.SteelBlue, Brushes.DarkOrange, Brushes.SeaGreen, Brushes.IndianRed, Brushes.MediumPurple, Brushes.Goldenrod };

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        // As a chart control does, it takes a size of its own where the space is unbounded (a
        // StackPanel's height, a ScrollViewer), and the space it is given elsewhere.
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(double.IsInfinity(constraint.Width) ? 300 : constraint.Width, double.IsInfinity(constraint.Height) ? 200 : constraint.Height);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            // Only a DataTable or DataView is drawn here, and every column after the first becomes
            // a bar series by itself. The DevExpress control accepts other lists as DataSource and
            // draws the series defined in its diagram.
            DataTable table = DataSource as DataTable ?? (DataSource as DataView)?.Table;
            if (table == null || table.Rows.Count == 0 || table.Columns.Count < 2)
            {
                return;
            }

            List<DataColumn> series = table.Columns.Cast<DataColumn>().Skip(1).ToList();
            double[,] values = new double[table.Rows.Count, series.Count];
            for (int row = 0; row < table.Rows.Count; row++)
            {
                for (int column = 0; column < series.Count; column++)
                {
                    double.TryParse(Convert.ToString(table.Rows[row][series[column]], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out values[row, column]);
                }
            }
            double max = Math.Max(values.Cast<double>().Max(), 0);
            double min = Math.Min(values.Cast<double>().Min(), 0);
            if (max == min)
            {
                max = min + 1;
            }

            double textHeight = Text("0").Height + 4;
            double legendX = 0;
            for (int column = 0; column < series.Count; column++)
            {
                drawingContext.DrawRectangle(SeriesBrushes[column % SeriesBrushes.Length], null, new Rect(legendX, 4, 10, 10));
                FormattedText name = Text(series[column].ColumnName);
                drawingContext.DrawText(name, new Point(legendX + 14, 0));
                legendX += name.Width + 28;
            }

            double top = textHeight + 4;
            double plotHeight = Math.Max(ActualHeight - top - textHeight, 0);
            double zeroY = top + plotHeight * max / (max - min);
            double slot = ActualWidth / table.Rows.Count;
            double barWidth = slot * 0.8 / series.Count;
            drawingContext.DrawLine(new Pen(Foreground, 1), new Point(0, zeroY), new Point(ActualWidth, zeroY));
            for (int row = 0; row < table.Rows.Count; row++)
            {
                for (int column = 0; column < series.Count; column++)
                {
                    double y = top + plotHeight * (max - values[row, column]) / (max - min);
                    drawingContext.DrawRectangle(SeriesBrushes[column % SeriesBrushes.Length], null,
                        new Rect(new Point(row * slot + slot * 0.1 + column * barWidth, y), new Point(row * slot + slot * 0.1 + (column + 1) * barWidth, zeroY)));
                }
                FormattedText label = Text(Convert.ToString(table.Rows[row][0], CultureInfo.CurrentCulture));
                label.MaxTextWidth = Math.Max(slot, 1);
                label.MaxLineCount = 1;
                label.Trimming = TextTrimming.CharacterEllipsis;
                drawingContext.DrawText(label, new Point(row * slot + Math.Max((slot - label.Width) / 2, 0), top + plotHeight + 2));
            }
        }

        private FormattedText Text(string text)
        {
            return new FormattedText(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
