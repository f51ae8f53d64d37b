/*
 * Converts enum values to and from strings using each member's Description attribute text. A
 * member without that attribute falls back to its name. Only string is accepted as the source or
 * target type.
 */
using System;
using System.ComponentModel;

namespace FlexiDesktop.Personalization
{
    class LevelConverter : EnumConverter
    {
        private Type _enumType;
        public LevelConverter(Type type)
            : base(type)
        {
            _enumType = type;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            // Finds the field that matches the value's name and reads its Description attribute. A
            // member marked Description("Site Level") converts to "Site Level", and a member with
            // no attribute converts to its own name.
            DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(_enumType.GetField(Enum.GetName(_enumType, value)), typeof(DescriptionAttribute));
            return attr != null ? attr.Description : value.ToString();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Scans every field of the enum and returns the first member whose Description equals
            // the input exactly, with case counting.
            foreach (var fi in _enumType.GetFields())
            {
                var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                if (attr != null && (string)value == attr.Description)
                    return Enum.Parse(_enumType, fi.Name);
            }

            // If no description matches, the input is parsed as a member name. Enum.Parse throws
            // when the name does not match either.
            return Enum.Parse(_enumType, (string)value);
        }
    }
}
