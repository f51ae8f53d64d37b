/*
 * Plain data holders for personalization entries. Data is one named entry with a prompt, value,
 * type and list values, and DataParser groups such entries into global, page and field lists.
 */
using FlexiDesktop.Utils;
using System.Collections.Generic;

namespace FlexiDesktop.Personalization
{
    public class Data
    {
        public string name;
        public string prompt;
        public string value;
        public string type;
        public string lovstatement;
        public List<string> listvalue;
    }

    public class DataDetail
    {
        public string fieldname;
        public List<Data> properties;
    }

    public class DataParser
    {
        public List<Data> @global;
        public List<Data> page;
        public List<Data> fields;
    }
}
