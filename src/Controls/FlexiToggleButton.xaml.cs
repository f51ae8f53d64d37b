/*
 * Reports each click of the toggle button by calling NETKeyListener.sendString with code "99", an
 * empty value and the control's Name.
 */
using FlexiDesktop.Event;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FlexiDesktop.Controls
{
    public partial class FlexiToggleButton : UserControl
    {
        public FlexiToggleButton()
        {
            InitializeComponent();
        }

        private void tb_Click(object sender, RoutedEventArgs e)
        {
            NETKeyListener.sendString("99", "", this.Name);
        }
    }
}
