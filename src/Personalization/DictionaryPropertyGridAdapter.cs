using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FlexiDesktop.Personalization
{
    /// <summary>
    /// Shows a dictionary's values in a property grid: one property per key, named by the key,
    /// whose caption, category, description and read-only state come from the attributes stored
    /// under the same key (or, failing that, under the same key in another letter case). A key
    /// with no attributes is shown under its own name. Both dictionaries are used live, not
    /// copied; Refresh makes the grid read the properties again after attributes have changed.
    /// </summary>
    public class DictionaryPropertyGridAdapter<TKey, TValue> : ICustomTypeDescriptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Both fields are kept by reference, so edits to either dictionary made elsewhere show up
        /// here.
        /// </summary>
        private readonly IDictionary<TKey, TValue> values;
        private readonly IDictionary<TKey, PropertyAttributes> attributes;

        public event PropertyChangedEventHandler PropertyChanged;

        public DictionaryPropertyGridAdapter(IDictionary<TKey, TValue> values, IDictionary<TKey, PropertyAttributes> attributes)
        {
            this.values = values;
            this.attributes = attributes;
        }

        public void Refresh()
        {
            // This drops the cached descriptors for this instance so the grid calls GetProperties
            // again. The empty property name then tells WPF bindings that every property may have
            // changed.
            TypeDescriptor.Refresh(this);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        private PropertyAttributes FindAttributes(TKey key)
        {
            if (attributes.TryGetValue(key, out PropertyAttributes found))
            {
                return found;
            }
            // With no exact key, this takes the first attribute key whose text matches ignoring
            // case, in the dictionary's enumeration order. With no match FirstOrDefault yields a
            // default pair whose Value is null, so the key is shown under its own name.
            return attributes.FirstOrDefault(x => string.Equals(x.Key.ToString(), key.ToString(), StringComparison.OrdinalIgnoreCase)).Value;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // Only keys of values become rows; attributes stored under a key missing from values
            // are never shown. Attributes are looked up again on each call.
            return new PropertyDescriptorCollection(values.Keys
                .Select(key => (PropertyDescriptor)new DictionaryPropertyDescriptor(values, key, FindAttributes(key)))
                .ToArray());
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The filter is not applied: every key is returned whatever attributes are asked for.
            return GetProperties();
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        /// <summary>
        /// One dictionary entry as a property. The attributes are read each time, so a changed
        /// caption or read-only state shows once the grid reads the property again.
        /// </summary>
        private class DictionaryPropertyDescriptor : PropertyDescriptor
        {
            private readonly IDictionary<TKey, TValue> values;
            private readonly TKey key;
            private readonly PropertyAttributes attributes;

            /// <summary>
            /// Name is the key's text, so two keys with the same text give rows with the same name.
            /// </summary>
            public DictionaryPropertyDescriptor(IDictionary<TKey, TValue> values, TKey key, PropertyAttributes attributes)
                : base(key.ToString(), null)
            {
                this.values = values;
                this.key = key;
                this.attributes = attributes;
            }

            public override string DisplayName => attributes == null ? base.DisplayName : attributes.DisplayName ?? Name;

            public override string Category => attributes == null ? base.Category : attributes.Category;

            public override string Description => attributes == null ? base.Description : attributes.Description;

            /// <summary>
            /// A key without attributes is editable.
            /// </summary>
            public override bool IsReadOnly => attributes != null && attributes.IsReadOnly;

            public override AttributeCollection Attributes => attributes == null ? base.Attributes : new AttributeCollection(
                new CategoryAttribute(attributes.Category),
                new DisplayNameAttribute(attributes.DisplayName ?? Name),
                new DescriptionAttribute(attributes.Description),
                new ReadOnlyAttribute(attributes.IsReadOnly));

            public override Type ComponentType => typeof(DictionaryPropertyGridAdapter<TKey, TValue>);

            public override Type PropertyType
            {
                get
                {
                    values.TryGetValue(key, out TValue value);
                    // The current value's runtime type picks the editor, so a boxed int gets an
                    // int editor even though TValue is object. A missing key or a null value falls
                    // back to TValue.
                    return value?.GetType() ?? typeof(TValue);
                }
            }

            public override object GetValue(object component)
            {
                // A missing key reads as default(TValue) instead of throwing.
                values.TryGetValue(key, out TValue value);
                return value;
            }

            public override void SetValue(object component, object value)
            {
                // This adds the key if it is missing. The cast throws if value is not a TValue,
                // for example a boxed long when TValue is int.
                values[key] = (TValue)value;
                OnValueChanged(component, EventArgs.Empty);
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
