// Stand-in for DevExpress WPF Editors.Settings (not served by any registry here): only the members FlexiDesktop calls.
using System.Collections;
using System.Windows;

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>
    /// Describes the editor a property grid row uses; a FrameworkElement so that it takes bindings.
    /// </summary>
    public abstract class BaseEditSettings : FrameworkElement
    {
        internal abstract BaseEdit CreateEditor();
    }

    public class TextEditSettings : BaseEditSettings
    {
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;

        internal override BaseEdit CreateEditor()
        {
            return new TextEdit { TextWrapping = TextWrapping };
        }
    }

    public class ButtonEditSettings : TextEditSettings
    {
        /// <summary>
        /// Raised by the editors created from these settings; the sender is the editor.
        /// </summary>
        public event RoutedEventHandler DefaultButtonClick;

        internal override BaseEdit CreateEditor()
        {
            ButtonEdit editor = new ButtonEdit { TextWrapping = TextWrapping };
            editor.DefaultButtonClick += (sender, e) => DefaultButtonClick?.Invoke(sender, e);
            return editor;
        }
    }

    public class PopupBaseEditSettings : ButtonEditSettings
    {
    }

    public class LookUpEditSettingsBase : PopupBaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(LookUpEditSettingsBase));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string ValueMember { get; set; }

        public string DisplayMember { get; set; }

        internal override BaseEdit CreateEditor()
        {
            return new ComboBoxEdit(this);
        }
    }

    public class ComboBoxEditSettings : LookUpEditSettingsBase
    {
    }

    public class MemoEditSettings : PopupBaseEditSettings
    {
        internal override BaseEdit CreateEditor()
        {
            return new MemoEdit { TextWrapping = TextWrapping };
        }
    }
}
