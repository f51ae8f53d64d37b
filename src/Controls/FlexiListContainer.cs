using System.Windows.Controls;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// Vertical panel that holds the rows of a list ("lstc").
    /// </summary>
    public class FlexiListContainer : StackPanel
    {
    }
}
