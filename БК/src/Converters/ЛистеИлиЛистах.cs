/*
 * Chooses the Russian word "листе" or "листах" to follow a sheet count, for WPF bindings of a
 * nullable uint to a string; ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace БК.Converters
{
    /// <summary>
    /// Определяет, какое слово нужно дописать после числа - "листе" или "листах"
    /// </summary>
    [ValueConversion(typeof(uint?), typeof(string))]
    class ЛистеИлиЛистах : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Only a string target is served; any other target type, or a non-null value that is not a
        /// uint, ends in NotSupportedException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(string))
            {
                if (value == null)
                {
                    return ToString(null);
                }
                // Конвертировать только целочисленные значения (nullable).
                if ((value is uint?))
                {
                    return ToString((uint?)value);
                }
            }
            throw new NotSupportedException();
        }
        public static string ToString(uint? value)
        {
            // Singular only when the last digit is 1 but the last two are not 11: 21 and 101 give
            // "листе", while 11 and 111 give "листах".
            if ((value != null)
                && ((value.Value % 10 == 1) && (value.Value % 100 != 11)))
            {
                return "листе";
            }
            else
            {
                if (value == null)
                {
                    // A missing count returns a placeholder before the plural word.
                    return "...  листах";
                }
            }
            return "листах";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
