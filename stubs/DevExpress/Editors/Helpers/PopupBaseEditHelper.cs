// Stand-in for DevExpress WPF Editors.Helpers (not served by any registry here): only the members FlexiDesktop calls.
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Editors.Helpers
{
    public static class PopupBaseEditHelper
    {
        /// <summary>
        /// The editor's popup, or null while it has never been shown.
        /// </summary>
        public static Popup GetPopup(PopupBaseEdit editor)
        {
            return editor.Popup;
        }
    }
}
