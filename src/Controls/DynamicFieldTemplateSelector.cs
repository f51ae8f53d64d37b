/*
 * Picks the WPF data template for a DynamicField item from its Type, using five template
 * properties that the owner assigns, for example in XAML. Items that are not DynamicField, or
 * whose type has no case, fall through to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using FlexiDesktop.Beans;

namespace FlexiDesktop.Controls
{
    public class DynamicFieldTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LabelTemplate { get; set; }
        public DataTemplate TextBoxTemplate { get; set; }
        public DataTemplate ButtonTemplate { get; set; }

        public System.Windows.DataTemplate CheckBoxTemplate
        {
            get;
            set;
        }

        public System.Windows.DataTemplate HyperlinkTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is DynamicField field)
            {
                switch (field.Type)
                {
                    // A matched case returns the property as it stands, so a template left unset
                    // yields null, not the base result.
                    case FieldType.Label: return LabelTemplate;
                    case FieldType.TextBox: return TextBoxTemplate;
                    case FieldType.Button: return ButtonTemplate;
                    case FieldType.CheckBox: return CheckBoxTemplate;
                    case FieldType.Hyperlink: return HyperlinkTemplate;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
