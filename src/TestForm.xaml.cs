/*
 * Test window that fills its controls with sample data on load. A property grid is bound to a
 * personalization model holding one string property, and a list view with Code and Name columns is
 * fed from an observable collection of row view models. A matching ExpandoObject item is built
 * next to it. The button handler shows the current value of the editor that owns the clicked
 * button.
 */
using FlexiDesktop.Beans;
using FlexiDesktop.Controls;
using FlexiDesktop.Personalization;
using FlexiDesktop.Utils;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PropertyAttributes = FlexiDesktop.Personalization.PropertyAttributes;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for TestForm.xaml
    /// </summary>
    public partial class TestForm : Window
    {
        /// <summary>
        /// Signature of the function stored as the expando item's ToString member.
        /// </summary>
        public delegate string ToStringF();

        public TestForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PersonalizationModel pModel = new PersonalizationModel();
            PropertyAttributes pattr = new PropertyAttributes();

            pattr.Category = "";
            pattr.IsReadOnly = false;
            pattr.Description = "";
            pattr.DisplayName = "Show popup";
            pattr.ID = "TestP";
            pattr.Type = "String";
            pattr.Index = 1;

            pModel.Attributes.Add("Show Popup", pattr);

            pModel.Variables["Show popup"] = "Test";
            // The adapter wraps the model's Variables and Attributes dictionaries as the grid's
            // selected object. DataContext is set after that, so the grid binds to a filled model.
            pModel.SelectedObj = new DictionaryPropertyGridAdapter<string, Object>(pModel.Variables, pModel.Attributes);

            MyPG.DataContext = pModel;

            #region Display LOV
            // This table gets one row (Code 1, Name "ABC"). The list view's items come from
            // _source, not from this table.
            DataTable dtLOV = new DataTable();
            dtLOV.Columns.Add("Code");
            dtLOV.Columns.Add("Name");
            DataRow dr1 = dtLOV.NewRow();
            dr1["Code"] = 1;
            dr1["Name"] = "ABC";
            dtLOV.Rows.Add(dr1);
            // Columns bind by property name, so each row object must expose members named Code and
            // Name.
            gvLOV.Columns.Add(new GridViewColumn { Header = "Code", DisplayMemberBinding = new Binding("Code") });
            gvLOV.Columns.Add(new GridViewColumn { Header = "Name", DisplayMemberBinding = new Binding("Name") });

            _expandoSource = new ObservableCollection<ExpandoObject>();
            _source = new ObservableCollection<RowViewModel>();
            
            // ItemsSource is set before any rows exist. ObservableCollection tells the view about
            // later Add calls, so the row added below still appears.
            lvLOV.ItemsSource = _source;

            dynamic lovItem = new ExpandoObject();
            lovItem.Code = 1;
            lovItem.Name = "ABC";
            // The lambda captures lovItem and reads Code and Name when called, giving "1 ABC"
            // here.
            lovItem.ToString = new ToStringF(() => lovItem.Code + " " + lovItem.Name);
            _expandoSource.Add(lovItem);

            // Used through dynamic, so Code and Name are set by member name to match the column
            // bindings.
            dynamic row = new RowViewModel();
            row.Code = 1;
            row.Name = "ABC";
            _source.Add(row);
            #endregion
            lvLOV.Focus();
        }

        private ObservableCollection<ExpandoObject> _expandoSource;
        private ObservableCollection<RowViewModel> _source;
        private void ButtonEditSettings_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Walks from the clicked button to the editor that owns it. If none is found, nothing
            // happens.
            var edit = DevExpress.Xpf.Editors.BaseEdit.GetOwnerEdit((DependencyObject)sender);
            if (edit == null) return;
            
            // A null value shows "<null>"; otherwise the value's ToString text is shown.
            MessageBox.Show(edit.EditValue == null ? "<null>" : edit.EditValue.ToString());
        }

    }
}
