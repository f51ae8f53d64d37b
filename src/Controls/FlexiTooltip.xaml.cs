using System.Windows.Controls;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// Help icon placed next to a field by FlexiText, FlexiChoice and FlexiDateCustom.
    /// </summary>
    public partial class FlexiTooltip : UserControl
    {
        public FlexiTooltip()
        {
            InitializeComponent();
        }
    }
}
