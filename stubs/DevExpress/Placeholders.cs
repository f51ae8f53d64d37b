// Stand-in for DevExpress WPF Docking and Grid (not served by any registry here): FlexiDesktop only imports
// these namespaces and uses none of their types, so each holds one placeholder type.
namespace DevExpress.Xpf.Docking
{
    public class DockLayoutManager : System.Windows.Controls.Control
    {
    }
}

namespace DevExpress.Xpf.Grid
{
    public class GridControl : System.Windows.Controls.Control
    {
    }
}
