using System.Collections.Generic;

namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// One node of a page tree: its type, its properties and its child nodes.
    /// </summary>
    public class Field
    {
        public string type;
        public FieldProperties properties;
        public Field[] children;
    }

    /// <summary>
    /// The properties of a Field node; which of them are filled depends on the node's type.
    /// </summary>
    public class FieldProperties
    {
        public string id;
        public string label;
        public string name;
        public string type;
        public string value;
        public bool is_changed;
        public bool @checked;
        public Dictionary<string, string> options;
        public bool _isSelectable;
        public string[] _colors;
        public string sort_column;
        public string sort_order;
    }
}
