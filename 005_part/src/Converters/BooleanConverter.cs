using System;
using System.ComponentModel;
using System.Globalization;

namespace БК.Converters
{
    /// <summary>
    /// Представляет логическое значение в редакторах словами "Да" и "Нет"
    /// </summary>
    class BooleanConverter : System.ComponentModel.BooleanConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is bool)
            {
                return (bool)value ? "Да" : "Нет";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null && (string.Equals(text.Trim(), "Да", StringComparison.OrdinalIgnoreCase) || string.Equals(text.Trim(), "Нет", StringComparison.OrdinalIgnoreCase)))
            {
                return string.Equals(text.Trim(), "Да", StringComparison.OrdinalIgnoreCase);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
