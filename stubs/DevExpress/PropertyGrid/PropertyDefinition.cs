// Stand-in for DevExpress WPF PropertyGrid (not served by any registry here): only the members FlexiDesktop calls.
using DevExpress.Xpf.Editors.Settings;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Xpf.PropertyGrid
{
    /// <summary>
    /// Customises the grid rows whose property path is Path (or, without a Path, whose property is of Type).
    /// </summary>
    public abstract class PropertyDefinitionBase : FrameworkElement
    {
        public object Header { get; set; }

        public string Path { get; set; }

        public string Description { get; set; }
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        /// <summary>
        /// The editor of the row; CellTemplate, when set, wins over it.
        /// </summary>
        public BaseEditSettings EditSettings { get; set; }

        /// <summary>
        /// The template of the row's cell; the first editor in it is the row's editor.
        /// </summary>
        public DataTemplate CellTemplate { get; set; }

        public Type Type { get; set; }
    }

    /// <summary>
    /// A row of the grid as the sorting and value-change events describe it: a category or a property.
    /// </summary>
    public class RowInfo
    {
        public bool IsCategory { get; internal set; }

        public string Header { get; internal set; }

        public string Description { get; internal set; }

        public string FullPath { get; internal set; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        public CellValueChangedEventArgs(RowInfo row, object oldValue, object newValue)
        {
            Row = row;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public RowInfo Row { get; }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public delegate void PropertyGridSortingEventHandler(object sender, PropertyGridSortingEventArgs e);

    /// <summary>
    /// Raised once for the categories and once for the rows of each category; a handler that leaves
    /// ResultCollection null keeps the source order.
    /// </summary>
    public class PropertyGridSortingEventArgs : RoutedEventArgs
    {
        public PropertyGridSortingEventArgs(IEnumerable<RowInfo> sourceCollection)
        {
            SourceCollection = sourceCollection;
        }

        public IEnumerable<RowInfo> SourceCollection { get; }

        public IEnumerable<RowInfo> ResultCollection { get; set; }
    }

    public delegate void PropertyGridEditorEventHandler(object sender, PropertyGridEditorEventArgs e);

    public class PropertyGridEditorEventArgs : RoutedEventArgs
    {
        public PropertyGridEditorEventArgs(Editors.BaseEdit editor)
        {
            Editor = editor;
        }

        public Editors.BaseEdit Editor { get; }
    }

    public enum PropertyGridSortMode
    {
        Unspecified,
        Ascending,
        Descending,
        Custom,
        NoSort
    }
}
