/*
 * Holds a list of valid names and a list of field entries.
 */
using System.Collections.Generic;

namespace FlexiDesktop.Personalization
{
    public class DFFParser
    {
        public string[] validnames;
        public List<Data> fields;
    }
}
