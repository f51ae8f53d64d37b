/*
 * Holds a page title, a form type and two flags as plain data.
 */
using FlexiDesktop.Event;
using FlexiDesktop.Utils;

namespace FlexiDesktop.Personalization
{
    public class NewPage
    {
        public string PageTitle;
        public string FormType;
        public bool isChanged;
        public bool isDefineField;
    }
}
