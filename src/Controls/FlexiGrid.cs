/*
 * Grid carrying public layout-tracking state: row and column counters and totals, a width, column
 * ratios, and a control list starting empty.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace FlexiDesktop.Controls
{
    public class FlexiGrid : Grid
    {
        public int currentRow;
        public int currentColumn;
        public int totalColumn;
        public int totalRow;
        public double virWidth;
        public string[] columnRatio;
        public List<Control> fields;

        public FlexiGrid()
        {
            fields = new List<Control>();
        }
    }
}
