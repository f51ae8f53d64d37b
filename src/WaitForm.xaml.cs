using System.Windows;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for WaitForm.xaml
    /// </summary>
    public partial class WaitForm : Window
    {
        /// <summary>
        /// Empty window whose load handler does nothing.
        /// </summary>
        public WaitForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
