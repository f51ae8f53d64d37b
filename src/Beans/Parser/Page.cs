using System.Collections.Generic;

namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// The inner content of a frame: the personalization tree, a sound, a message, an OAuth
    /// code, or the field descriptors of the DFF and barcode field forms.
    /// </summary>
    public class Page
    {
        public string type;
        public Field[] children;
        public string sound_name;
        public string content;
        public string title;
        public string user_code;
        public string link;
        public DFFProperty[] fields;
        public List<string> valid_names;
        public BarcodeRef[] barcode_ref;
    }
}
