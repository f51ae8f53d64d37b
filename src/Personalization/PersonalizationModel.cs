using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FlexiDesktop.Personalization
{
    /// <summary>
    /// DataContext of a personalization property grid: the values and attributes of its rows, the
    /// adapter the grid shows as SelectedObj, and the choice lists its drop-downs bind by name.
    /// </summary>
    public class PersonalizationModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Get-only, so an adapter built on these two dictionaries keeps seeing their changes. Keys
        /// compare case-sensitively; an attribute key that differs only in case is still found
        /// through the adapter's fallback match.
        /// </summary>
        public Dictionary<string, PropertyAttributes> Attributes { get; } = new Dictionary<string, PropertyAttributes>();
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();

        private DictionaryPropertyGridAdapter<string, object> _selectedObj;
        public DictionaryPropertyGridAdapter<string, object> SelectedObj
        {
            get { return _selectedObj; }
            set
            {
                _selectedObj = value;
                // This is raised on every assignment, even of the same adapter. The name must stay
                // equal to the property's name or the grid's binding is not updated.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedObj"));
            }
        }

        /// <summary>
        /// The lists are get-only, so fill or clear them in place; the bound drop-downs follow
        /// through the collection's change events.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> Levels { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> Enabled { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> Rendered { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> AlterCase { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> ValueType { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> LOVSourceType { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> WSType { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> OperationType { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> ContentType { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> CacheScope { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> AttachmentType { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> SizeOption { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> RenderType { get; } = new ObservableCollection<KeyValuePair<string, string>>();
        public ObservableCollection<KeyValuePair<string, string>> AuthType { get; } = new ObservableCollection<KeyValuePair<string, string>>();
    }
}
