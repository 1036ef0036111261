/*
 * Sums bound values for a MultiBinding when the converter parameter is the string "+", optionally
 * logging the count and the sum; converting back is not supported.
 */
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace System.ObjectModel.DataProcessing.Converters
{
    /// <summary>
    /// Многозначный преобразователь: при параметре "+" складывает числовые значения (пустые и нечисловые пропускаются).
    /// </summary>
    public class LengthConverter : IMultiValueConverter
    {
        /// <summary>
        /// Больше нуля — результат выводится в отладочный журнал.
        /// </summary>
        public int DebugInfo { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other parameter, including null, yields UnsetValue, so the binding uses its
            // fallback value.
            if ((parameter as string) != "+")
            {
                return DependencyProperty.UnsetValue;
            }
            var sum = 0m;
            foreach (var value in values)
            {
                decimal number;
                // Each value is turned into text with the culture and parsed with
                // NumberStyles.Any; e.g. 10, "2,5" under ru-RU and "abc" sum to 12.5, with "abc"
                // skipped.
                if (value != null && decimal.TryParse(System.Convert.ToString(value, culture), NumberStyles.Any, culture, out number))
                {
                    sum += number;
                }
            }
            if (DebugInfo > 0)
            {
                Debug.WriteLine(string.Format("LengthConverter: {0} значений, сумма {1}", values.Length, sum));
            }
            return sum;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
