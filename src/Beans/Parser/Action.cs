namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// One message frame from the server. action_type selects how content is handled; options
    /// holds the debugger's button captions.
    /// </summary>
    public class Action
    {
        public string action_type;
        public Content content;
        public string[] options;
    }
}
