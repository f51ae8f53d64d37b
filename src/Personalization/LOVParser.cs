/*
 * Plain data holders. LOV pairs a name with a value, and LOVParser holds a list of them.
 */
using System.Collections.Generic;

namespace FlexiDesktop.Personalization
{
    public class LOV
    {
        public string lovname;
        public string lov_value;
    }

    public class LOVParser
    {
        public List<LOV> lov;
    }
}
