// Stand-in for DevExpress.Mvvm.UI's LayoutTreeHelper (not served by any registry here): only the members FlexiDesktop calls.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DevExpress.Mvvm.UI
{
    public static class LayoutTreeHelper
    {
        /// <summary>
        /// Every visual descendant of the element, depth first.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject element)
        {
            if (!(element is Visual || element is Visual3D))
            {
                yield break;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                yield return child;
                foreach (DependencyObject descendant in GetVisualChildren(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
