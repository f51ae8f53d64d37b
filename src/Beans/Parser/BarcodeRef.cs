using System.Collections.Generic;

namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// A barcode type and the references a component of it may be placed next to.
    /// </summary>
    public class BarcodeRef
    {
        public string name;
        public List<string> valid_reference;
    }
}
