using System.Collections.Generic;

namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// One field descriptor of the DFF and barcode field forms.
    /// </summary>
    public class DFFProperty
    {
        public string name;
        public string prompt;
        public string type;
        public List<string> options;
    }
}
