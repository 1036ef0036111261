/*
 * Lets property editors edit both DateTime and Date values by delegating to DateTimeConverter and
 * wrapping or unwrapping a Date around it.
 */
using System.ComponentModel;
using System.Globalization;

namespace System.ObjectModel.DataProcessing.Converters
{
    /// <summary>
    /// Преобразование даты (<see cref="DateTime"/> или <see cref="Date"/>) в строку и обратно для редакторов свойств;
    /// пустая строка — пустая дата.
    /// </summary>
    public class DateConverter : DateTimeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var result = base.ConvertFrom(context, culture, value);
            // Only a property declared as Date gets a Date; DateTime.MinValue, which the base
            // returns for an empty string, becomes null.
            if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(Date))
            {
                var date = (DateTime)result;
                return date == DateTime.MinValue ? null : new Date(date);
            }
            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var date = value as Date;
            // A Date is unwrapped to its Value so the base can format it; other values pass
            // through unchanged.
            return base.ConvertTo(context, culture, date != null ? date.Value : value, destinationType);
        }
    }
}
