// Helper of the DevExpress stand-in (not served by any registry here): the template the stand-in controls use
// to show a child element that they build in code.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    internal static class HostTemplate
    {
        private const string HostName = "PART_Host";

        /// <summary>
        /// A template holding one Border that takes the control's background, border and padding.
        /// </summary>
        public static ControlTemplate Create()
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border), HostName);
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
            return new ControlTemplate(typeof(Control)) { VisualTree = border };
        }

        /// <summary>
        /// Puts the child into the applied template; returns false while the template is not applied yet.
        /// </summary>
        public static bool SetChild(Control control, UIElement child)
        {
            if (control.Template?.FindName(HostName, control) is Border host)
            {
                host.Child = child;
                return true;
            }
            return false;
        }
    }
}
