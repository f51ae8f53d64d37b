using FlexiDesktop.Utils;
using System;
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

        /// <summary>
        /// A closed window cannot be shown again; the next loading dialog makes a new one.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Util.waitForm = null;
        }
    }
}
