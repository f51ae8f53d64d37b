namespace FlexiDesktop.Personalization
{
    /// <summary>
    /// How one property grid row is shown: its category, caption, description, read-only state
    /// and position, with the server's id and tag of the property.
    /// </summary>
    public class PropertyAttributes
    {
        public string Category { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string ID { get; set; }
        public string Type { get; set; }
        public string Tag { get; set; }
        public bool IsReadOnly { get; set; }
        public int Index { get; set; }
    }
}
