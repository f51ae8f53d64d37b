using FlexiDesktop.Utils;
using System;
using System.Windows.Controls;

namespace FlexiDesktop.Controls
{
    /// <summary>
    /// Search box over UIForm's menu list: as the user types, the menu shows only the entries
    /// whose text contains the typed text, ignoring case. An empty box shows every entry.
    /// </summary>
    public partial class FlexiMenuSearch : UserControl
    {
        public FlexiMenuSearch()
        {
            InitializeComponent();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Util.render?.lvMenu == null)
                return;

            string search = txtSearch.Text;
            Util.render.lvMenu.Items.Filter = search.Length == 0 ? null : new Predicate<object>(item => ItemText(item).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The text of a menu entry: the text of its content when it is an item container, else the
        /// entry itself.
        /// </summary>
        private static string ItemText(object item)
        {
            object content = item is ContentControl contentControl ? contentControl.Content : item;
            return content is TextBlock textBlock ? textBlock.Text : content?.ToString() ?? "";
        }
    }
}
