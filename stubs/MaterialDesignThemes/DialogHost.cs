// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): only the members FlexiDesktop uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogOpenedEventHandler(object sender, DialogOpenedEventArgs eventArgs);

    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogOpenedEventArgs : RoutedEventArgs
    {
    }

    public class DialogClosingEventArgs : RoutedEventArgs
    {
        public DialogClosingEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        /// <summary>The CommandParameter of the CloseDialogCommand that closes the dialog.</summary>
        public object Parameter { get; }

        public bool IsCancelled { get; private set; }

        /// <summary>Keeps the dialog open.</summary>
        public void Cancel()
        {
            IsCancelled = true;
        }
    }

    /// <summary>
    /// Hosts its content and, while IsOpen is true, dims it and shows DialogContent centred over it.
    /// OpenDialogCommand opens it; CloseDialogCommand raises DialogClosing with the command's parameter
    /// and closes unless a handler cancels.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand();
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(OpenDialogCommand, (sender, e) => IsOpen = true));
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (sender, e) => Close(e.Parameter)));
        }

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public event DialogOpenedEventHandler DialogOpened;

        public event DialogClosingEventHandler DialogClosing;

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                ((DialogHost)d).DialogOpened?.Invoke(d, new DialogOpenedEventArgs());
        }

        private void Close(object parameter)
        {
            var args = new DialogClosingEventArgs(parameter);
            DialogClosing?.Invoke(this, args);
            if (!args.IsCancelled)
                IsOpen = false;
        }
    }
}
