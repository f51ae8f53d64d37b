using System.Windows.Controls;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// Wraps one RadioButton, rdoButton, whose Click and LostFocus BeanPool hooks up.
    /// </summary>
    public partial class FlexiRadioButton : UserControl
    {
        public FlexiRadioButton()
        {
            InitializeComponent();
        }
    }
}
