// Stand-in for DevExpress WPF PropertyGrid (not served by any registry here): only the members FlexiDesktop calls.
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using RowGrid = System.Windows.Controls.Grid;

namespace DevExpress.Xpf.PropertyGrid
{
    /// <summary>
    /// Shows the properties of SelectedObject (TypeDescriptor.GetProperties) grouped by category, one row of
    /// header and editor each. A PropertyDefinition whose Path is the property's name (or, without a Path,
    /// whose Type fits) gives the row its header, description and editor. An edited value is written back
    /// through the property descriptor and reported by CellValueChanged.
    /// </summary>
    [ContentProperty(nameof(PropertyDefinitions))]
    public class PropertyGridControl : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGridControl),
            new PropertyMetadata(null, (d, e) => ((PropertyGridControl)d).OnSelectedObjectChanged(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty SelectedPropertyPathProperty = DependencyProperty.Register(
            nameof(SelectedPropertyPath), typeof(string), typeof(PropertyGridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PropertyGridControl)d).OnSelectedPropertyPathChanged()));

        public static readonly DependencyProperty HeaderColumnWidthProperty = DependencyProperty.Register(
            nameof(HeaderColumnWidth), typeof(GridLength), typeof(PropertyGridControl),
            new PropertyMetadata(new GridLength(1, GridUnitType.Star), (d, e) => ((PropertyGridControl)d).ScheduleRebuild()));

        public static readonly DependencyProperty ExpandCategoriesWhenSelectedObjectChangedProperty = DependencyProperty.Register(
            nameof(ExpandCategoriesWhenSelectedObjectChanged), typeof(bool), typeof(PropertyGridControl));

        public static readonly DependencyProperty SortModeProperty = DependencyProperty.Register(
            nameof(SortMode), typeof(PropertyGridSortMode), typeof(PropertyGridControl),
            new PropertyMetadata(PropertyGridSortMode.Unspecified, (d, e) => ((PropertyGridControl)d).ScheduleRebuild()));

        private readonly ScrollViewer scrollViewer = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Focusable = false };
        private readonly List<Row> rows = new List<Row>();
        private Row selectedRow;
        private bool rebuildScheduled;
        private bool selectingFromRow;
        private bool emptied;
        private bool definitionsCleared;

        public PropertyGridControl()
        {
            Template = HostTemplate.Create();
            PropertyDefinitions = new ObservableCollection<PropertyDefinitionBase>();
            PropertyDefinitions.CollectionChanged += (sender, e) =>
            {
                definitionsCleared |= e.Action == NotifyCollectionChangedAction.Reset;
                ScheduleRebuild();
            };
        }

        public event CellValueChangedEventHandler CellValueChanged;

        /// <summary>
        /// Raised while the rows are built, when a handler is attached and SortMode is Custom or Unspecified.
        /// </summary>
        public event PropertyGridSortingEventHandler Sort;

        /// <summary>
        /// Raised when a row becomes the selected one and its editor is shown.
        /// </summary>
        public event PropertyGridEditorEventHandler ShownEditor;

        /// <summary>
        /// Raised when the selected row's editor is left for another row or the rows are rebuilt.
        /// </summary>
        public event PropertyGridEditorEventHandler HiddenEditor;

        /// <summary>
        /// Raised after SelectedPropertyPath changes, by the user or by code, and when a new row of the
        /// same path becomes the selected one.
        /// </summary>
        public event RoutedEventHandler SelectionChanged;

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// The grid shows one object; setting this shows the first of them (null shows none) and keeps a
        /// binding on SelectedObject.
        /// </summary>
        public IEnumerable<object> SelectedObjects
        {
            get { return SelectedObject == null ? null : new[] { SelectedObject }; }
            set { SetCurrentValue(SelectedObjectProperty, value?.FirstOrDefault()); }
        }

        /// <summary>
        /// The path of the selected row. Setting it selects the row whose path (or "category^path") it is.
        /// </summary>
        public string SelectedPropertyPath
        {
            get { return (string)GetValue(SelectedPropertyPathProperty); }
            set { SetValue(SelectedPropertyPathProperty, value); }
        }

        public ObservableCollection<PropertyDefinitionBase> PropertyDefinitions { get; }

        public GridLength HeaderColumnWidth
        {
            get { return (GridLength)GetValue(HeaderColumnWidthProperty); }
            set { SetValue(HeaderColumnWidthProperty, value); }
        }

        /// <summary>
        /// Kept for the callers; the stand-in always shows its categories expanded.
        /// </summary>
        public bool ExpandCategoriesWhenSelectedObjectChanged
        {
            get { return (bool)GetValue(ExpandCategoriesWhenSelectedObjectChangedProperty); }
            set { SetValue(ExpandCategoriesWhenSelectedObjectChangedProperty, value); }
        }

        public PropertyGridSortMode SortMode
        {
            get { return (PropertyGridSortMode)GetValue(SortModeProperty); }
            set { SetValue(SortModeProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            HostTemplate.SetChild(this, scrollViewer);
        }

        private void OnSelectedObjectChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyPropertyChanged oldObject)
            {
                oldObject.PropertyChanged -= SelectedObject_PropertyChanged;
            }
            if (newValue is INotifyPropertyChanged newObject)
            {
                newObject.PropertyChanged += SelectedObject_PropertyChanged;
            }
            emptied |= newValue == null;
            ScheduleRebuild();
        }

        /// <summary>
        /// A change of one property updates its row; a change of all (empty name) builds the rows again.
        /// </summary>
        private void SelectedObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Row row = string.IsNullOrEmpty(e.PropertyName) ? null : rows.FirstOrDefault(item => item.Info.FullPath == e.PropertyName);
            if (row?.Editor == null)
            {
                ScheduleRebuild();
                return;
            }
            row.Updating = true;
            row.Editor.EditValue = row.Descriptor.GetValue(sender);
            row.Updating = false;
        }

        /// <summary>
        /// Rows are built once per dispatcher turn, so adding many definitions builds them once.
        /// </summary>
        private void ScheduleRebuild()
        {
            if (!rebuildScheduled)
            {
                rebuildScheduled = true;
                Dispatcher.BeginInvoke(new Action(Rebuild), DispatcherPriority.Loaded);
            }
        }

        private void Rebuild()
        {
            rebuildScheduled = false;
            bool hadFocus = IsKeyboardFocusWithin;
            if (selectedRow?.Editor != null)
            {
                HiddenEditor?.Invoke(this, new PropertyGridEditorEventArgs(selectedRow.Editor));
            }
            selectedRow = null;
            rows.Clear();

            StackPanel panel = new StackPanel();
            object selectedObject = SelectedObject;
            if (selectedObject != null)
            {
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(selectedObject))
                {
                    if (descriptor.IsBrowsable)
                    {
                        rows.Add(new Row(descriptor, FindDefinition(descriptor)));
                    }
                }

                Dictionary<RowInfo, List<Row>> categories = rows.GroupBy(row => row.Descriptor.Category ?? "")
                    .ToDictionary(group => new RowInfo { IsCategory = true, Header = group.Key, FullPath = group.Key }, group => group.ToList());
                foreach (RowInfo category in SortRows(categories.Keys.ToList()))
                {
                    List<Row> categoryRows = categories[category];
                    StackPanel categoryPanel = new StackPanel();
                    foreach (RowInfo info in SortRows(categoryRows.Select(row => row.Info).ToList()))
                    {
                        categoryPanel.Children.Add(CreateRowElement(categoryRows.First(row => row.Info == info), selectedObject));
                    }
                    panel.Children.Add(new Expander { Header = new TextBlock { Text = category.Header.Replace("\b", ""), FontWeight = FontWeights.Bold }, IsExpanded = true, Content = categoryPanel });
                }
            }
            scrollViewer.Content = panel;
            // A grid that was emptied (SelectedObject null) has no selected row until one is chosen.
            // Rows built from cleared definitions are new ones, so selecting the path again is reported.
            SelectRow(emptied ? null : FindRow(SelectedPropertyPath), hadFocus, definitionsCleared);
            emptied = definitionsCleared = false;
        }

        private PropertyDefinition FindDefinition(PropertyDescriptor descriptor)
        {
            return PropertyDefinitions.OfType<PropertyDefinition>().FirstOrDefault(definition => definition.Path == descriptor.Name)
                ?? PropertyDefinitions.OfType<PropertyDefinition>().FirstOrDefault(definition => definition.Path == null && definition.Type != null && definition.Type.IsAssignableFrom(descriptor.PropertyType));
        }

        private IEnumerable<RowInfo> SortRows(List<RowInfo> source)
        {
            switch (SortMode)
            {
                case PropertyGridSortMode.NoSort:
                    return source;
                case PropertyGridSortMode.Ascending:
                    return source.OrderBy(info => info.Header);
                case PropertyGridSortMode.Descending:
                    return source.OrderByDescending(info => info.Header);
                default:
                    if (Sort == null)
                    {
                        return source.OrderBy(info => info.Header);
                    }
                    PropertyGridSortingEventArgs args = new PropertyGridSortingEventArgs(source);
                    Sort(this, args);
                    return (args.ResultCollection ?? source).ToList();
            }
        }

        private FrameworkElement CreateRowElement(Row row, object selectedObject)
        {
            FrameworkElement editorElement;
            DataTemplate cellTemplate = row.Definition?.CellTemplate;
            if (cellTemplate != null)
            {
                // Applied as a real template, so the handlers its factories add are hooked up.
                ContentPresenter presenter = new ContentPresenter { Content = row.Info, ContentTemplate = cellTemplate };
                presenter.ApplyTemplate();
                editorElement = presenter;
                row.Editor = LayoutTreeHelper.GetVisualChildren(presenter).OfType<BaseEdit>().FirstOrDefault();
            }
            else if (row.Definition?.EditSettings != null)
            {
                // The settings' bindings (e.g. ItemsSource) resolve against the grid's DataContext.
                if (row.Definition.EditSettings.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
                {
                    row.Definition.EditSettings.SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = this });
                }
                editorElement = row.Editor = row.Definition.EditSettings.CreateEditor();
            }
            else
            {
                editorElement = row.Editor = new TextEdit();
            }

            if (row.Editor != null)
            {
                row.Editor.EditValue = row.Descriptor.GetValue(selectedObject);
                row.Editor.IsEnabled = !row.Descriptor.IsReadOnly;
                row.Editor.EditValueChanged += (sender, e) => OnEditorValueChanged(row, selectedObject);
            }

            RowGrid grid = new RowGrid { MinHeight = 22 };
            GridLength headerWidth = HeaderColumnWidth;
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = headerWidth });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(headerWidth.IsStar && headerWidth.Value < 1 ? 1 - headerWidth.Value : 1, GridUnitType.Star) });
            grid.Children.Add(new TextBlock { Text = row.Info.Header, Margin = new Thickness(3, 0, 3, 0), VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis });
            if (editorElement != null)
            {
                RowGrid.SetColumn(editorElement, 1);
                grid.Children.Add(editorElement);
            }
            // A click focuses the row's editor or else the grid, so the grid's GotFocus runs and the
            // previous row's editor loses the focus.
            grid.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                SelectRow(row, true, true);
                if (!grid.IsKeyboardFocusWithin)
                {
                    Focus();
                }
            };
            grid.IsKeyboardFocusWithinChanged += (sender, e) =>
            {
                if (grid.IsKeyboardFocusWithin)
                {
                    SelectRow(row, false, true);
                }
            };
            row.Element = grid;
            return grid;
        }

        /// <summary>
        /// Writes the editor's value through the property descriptor (converting text to the property's
        /// type) and raises CellValueChanged; a value that does not convert puts the old value back.
        /// </summary>
        private void OnEditorValueChanged(Row row, object selectedObject)
        {
            if (row.Updating)
            {
                return;
            }
            object oldValue = row.Descriptor.GetValue(selectedObject);
            object newValue = row.Editor.EditValue;
            Type type = row.Descriptor.PropertyType;
            try
            {
                if (newValue is string text && type != typeof(string) && type != typeof(object) && row.Descriptor.Converter.CanConvertFrom(typeof(string)))
                {
                    newValue = row.Descriptor.Converter.ConvertFromString(text);
                }
            }
            catch (Exception)
            {
                row.Updating = true;
                row.Editor.EditValue = oldValue;
                row.Updating = false;
                return;
            }
            if (Equals(oldValue, newValue))
            {
                return;
            }
            row.Descriptor.SetValue(selectedObject, newValue);
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(row.Info, oldValue, newValue));
        }

        private Row FindRow(string path)
        {
            return path == null ? null
                : rows.FirstOrDefault(row => row.Info.FullPath == path)
                ?? rows.FirstOrDefault(row => row.Descriptor.Category + "^" + row.Info.FullPath == path);
        }

        private void OnSelectedPropertyPathChanged()
        {
            if (!selectingFromRow)
            {
                SelectRow(FindRow(SelectedPropertyPath), IsKeyboardFocusWithin, false);
            }
            SelectionChanged?.Invoke(this, new RoutedEventArgs());
        }

        private void SelectRow(Row row, bool focusEditor, bool report)
        {
            if (row != selectedRow)
            {
                if (selectedRow != null)
                {
                    selectedRow.Element.Background = null;
                    if (selectedRow.Editor != null)
                    {
                        HiddenEditor?.Invoke(this, new PropertyGridEditorEventArgs(selectedRow.Editor));
                    }
                }
                selectedRow = row;
                if (row != null)
                {
                    row.Element.Background = SystemColors.ControlLightBrush;
                    if (row.Editor != null)
                    {
                        ShownEditor?.Invoke(this, new PropertyGridEditorEventArgs(row.Editor));
                    }
                    if (FindRow(SelectedPropertyPath) != row)
                    {
                        selectingFromRow = true;
                        SetCurrentValue(SelectedPropertyPathProperty, row.Info.FullPath);
                        selectingFromRow = false;
                    }
                    else if (report)
                    {
                        SelectionChanged?.Invoke(this, new RoutedEventArgs());
                    }
                }
            }
            if (focusEditor && row != null)
            {
                row.Editor?.FocusEditor();
                row.Element.BringIntoView();
            }
        }

        private sealed class Row
        {
            public Row(PropertyDescriptor descriptor, PropertyDefinition definition)
            {
                Descriptor = descriptor;
                Definition = definition;
                Info = new RowInfo
                {
                    Header = definition?.Header?.ToString() ?? descriptor.DisplayName,
                    Description = definition?.Description ?? descriptor.Description,
                    FullPath = descriptor.Name
                };
            }

            public PropertyDescriptor Descriptor { get; }

            public PropertyDefinition Definition { get; }

            public RowInfo Info { get; }

            public BaseEdit Editor { get; set; }

            public Panel Element { get; set; }

            public bool Updating { get; set; }
        }
    }
}
