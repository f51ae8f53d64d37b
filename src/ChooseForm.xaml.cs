/*
 * Closes as soon as the user picks an entry in cboType, leaving DialogResult true and the entry's
 * lowercased text in attachmentType, so "PDF" becomes "pdf".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using System.Windows.Threading;
using FlexiDesktop.Beans;
using System.Windows.Interop;
using FlexiDesktop.Utils;

namespace FlexiDesktop {
    /// <summary>
    /// Interaction logic for ChooseForm.xaml
    /// </summary>
    public partial class ChooseForm : Window {
        public string attachmentType;

        public ChooseForm() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
        }

        private void cboType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.DialogResult = true;

            // Each item must be a ComboBoxItem, because the cast reads its Content.
            attachmentType = ((ComboBoxItem)this.cboType.SelectedItem).Content.ToString().ToLower();
            this.Close();
        }
    }
}
