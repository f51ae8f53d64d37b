// Stand-in for DevExpress WPF Core's ThemeManager (not served by any registry here): only the members FlexiDesktop calls.
using System.Threading.Tasks;

namespace DevExpress.Xpf.Core
{
    public static class ThemeManager
    {
        /// <summary>
        /// The stand-in controls draw with the plain WPF look, so there is no theme to load.
        /// </summary>
        public static Task PreloadThemeResourceAsync(string themeName)
        {
            return Task.CompletedTask;
        }
    }
}
