using System.ComponentModel;
using System.Globalization;

namespace System.ObjectModel.DataProcessing.Converters
{
    /// <summary>
    /// Преобразование строки в необязательное число <see cref="decimal"/> и обратно; пустая строка — null,
    /// пробелы между разрядами допускаются.
    /// </summary>
    public class DecimalConverter : System.ComponentModel.DecimalConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null)
            {
                text = text.Replace(" ", string.Empty).Replace("\u00A0", string.Empty);
                return text.Length == 0 ? null : base.ConvertFrom(context, culture, text);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
