/*
 * A DevExpress property grid subclass that overrides preview key handling but passes each key
 * event unchanged to the base grid.
 */
using DevExpress.Xpf.PropertyGrid;
using System.Windows;
using System.Windows.Input;

namespace FlexiDesktop.Controls
{
    public class PropertyGridControlEx : PropertyGridControl
    {
        public PropertyGridControlEx()
            : base()
        {
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) 
        {
            base.OnPreviewKeyDown(e);
        }       
    }
}
