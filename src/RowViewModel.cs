using System.Collections.Generic;
using System.Dynamic;

namespace FlexiDesktop
{
    /// <summary>
    /// A list row whose members are set by name at run time; bindings read them by the same
    /// names.
    /// </summary>
    public class RowViewModel : DynamicObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return values.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            values[binder.Name] = value;
            return true;
        }
    }
}
