namespace FlexiDesktop.Beans
{
    /// <summary>
    /// The kind of a DynamicField, which picks its template.
    /// </summary>
    public enum FieldType
    {
        Label,
        TextBox,
        Button,
        CheckBox,
        Hyperlink
    }
}
