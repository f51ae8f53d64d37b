/*
 * Describes one field: its caption, value, type, source column and name.
 */
namespace FlexiDesktop.Beans
{
    public class DynamicField
    {
        public string Caption { get; set; }
        public object Value { get; set; }
        public FieldType Type { get; set; }
        public string Column { get; set; }
        public string Name { get; set; }
    }
}
