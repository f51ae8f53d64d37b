// Stand-in for DevExpress WPF Editors (not served by any registry here): only the members FlexiDesktop calls.
using DevExpress.Xpf.Core;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Base of the editors: holds EditValue and shows a child element that the subclasses build.
    /// </summary>
    public class BaseEdit : Control
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BaseEdit)d).OnEditValueChanged()));

        public static readonly DependencyProperty DisplayTextConverterProperty = DependencyProperty.Register(
            nameof(DisplayTextConverter), typeof(IValueConverter), typeof(BaseEdit),
            new PropertyMetadata(null, (d, e) => ((BaseEdit)d).Rebuild()));

        public static readonly DependencyProperty DisplayTemplateProperty = DependencyProperty.Register(
            nameof(DisplayTemplate), typeof(ControlTemplate), typeof(BaseEdit),
            new PropertyMetadata(null, (d, e) => ((BaseEdit)d).Rebuild()));

        private TextBlock displayText;
        private DisplayHost displayHost;

        public BaseEdit()
        {
            Template = HostTemplate.Create();
            // Focus goes to the input element inside, not to the editor itself.
            Focusable = false;
        }

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public IValueConverter DisplayTextConverter
        {
            get { return (IValueConverter)GetValue(DisplayTextConverterProperty); }
            set { SetValue(DisplayTextConverterProperty, value); }
        }

        public ControlTemplate DisplayTemplate
        {
            get { return (ControlTemplate)GetValue(DisplayTemplateProperty); }
            set { SetValue(DisplayTemplateProperty, value); }
        }

        /// <summary>
        /// Raised after every change of EditValue; the property grid stand-in commits cell values through it.
        /// </summary>
        internal event EventHandler EditValueChanged;

        /// <summary>
        /// The editor that holds the element: the element itself or the nearest editor above it.
        /// </summary>
        public static BaseEdit GetOwnerEdit(DependencyObject element)
        {
            for (DependencyObject current = element; current != null;
                current = (current is Visual || current is Visual3D ? VisualTreeHelper.GetParent(current) : null) ?? LogicalTreeHelper.GetParent(current))
            {
                if (current is BaseEdit edit)
                {
                    return edit;
                }
            }
            return null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Rebuild();
        }

        /// <summary>
        /// Moves keyboard focus into the editor's input element; a display-only editor has none.
        /// </summary>
        internal virtual void FocusEditor()
        {
        }

        /// <summary>
        /// Builds the child element anew (after a property that changes its look).
        /// </summary>
        protected void Rebuild()
        {
            displayText = null;
            displayHost = null;
            HostTemplate.SetChild(this, CreateEditorContent());
        }

        /// <summary>
        /// The element the editor shows; the base shows its display text.
        /// </summary>
        protected virtual UIElement CreateEditorContent()
        {
            return CreateDisplayElement(DisplayTemplate);
        }

        /// <summary>
        /// Shows the display text, in the given template's PART_Editor TextBlock when there is one.
        /// </summary>
        protected UIElement CreateDisplayElement(ControlTemplate template)
        {
            if (template != null)
            {
                displayHost = new DisplayHost { Template = template, Focusable = false };
                displayHost.ApplyTemplate();
                displayText = template.FindName("PART_Editor", displayHost) as TextBlock;
                UpdateDisplayText();
                return displayHost;
            }
            displayText = new TextBlock { Margin = new Thickness(3, 0, 3, 0), VerticalAlignment = VerticalAlignment.Center };
            UpdateDisplayText();
            return displayText;
        }

        /// <summary>
        /// EditValue as text, passed through DisplayTextConverter when one is set.
        /// </summary>
        protected string DisplayText
        {
            get
            {
                IValueConverter converter = DisplayTextConverter;
                object shown = converter != null ? converter.Convert(EditValue, typeof(string), null, CultureInfo.CurrentCulture) : null;
                return (shown ?? EditValue)?.ToString();
            }
        }

        protected virtual void OnEditValueChanged()
        {
            UpdateDisplayText();
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateDisplayText()
        {
            if (displayText != null)
            {
                displayText.Text = DisplayText;
            }
            if (displayHost != null)
            {
                displayHost.DisplayText = DisplayText;
            }
        }

        /// <summary>
        /// Hosts a display template; as the editor it stands for, it has the DisplayText the template binds to.
        /// </summary>
        public class DisplayHost : Control
        {
            public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register(
                nameof(DisplayText), typeof(string), typeof(DisplayHost));

            public string DisplayText
            {
                get { return (string)GetValue(DisplayTextProperty); }
                set { SetValue(DisplayTextProperty, value); }
            }
        }
    }
}
