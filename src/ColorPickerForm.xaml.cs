/*
 * Dialog that reports only acceptance: Save sets DialogResult to true and closes, and loading does
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for ColorPickerForm.xaml
    /// </summary>
    public partial class ColorPickerForm : Window
    {
        public ColorPickerForm()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // WPF allows setting DialogResult only on a window opened with ShowDialog; otherwise
            // it throws InvalidOperationException.
            GetWindow(this).DialogResult = true;
            GetWindow(this).Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
