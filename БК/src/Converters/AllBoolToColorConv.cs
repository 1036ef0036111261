using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace БК.Converters
{
    /// <summary>
    /// Кисть фона по логическим значениям: второй цвет параметра, когда все значения истинны, иначе первый.
    /// Параметр — массив цветов [обычный, выделенный] (или ArrayExtension с ним)
    /// </summary>
    public class AllBoolToColorConv : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter may be given inline as an ArrayExtension, which only yields the array
            // through ProvideValue. At least two colours are needed: index 0 for normal, index 1
            // for highlighted.
            var массив = parameter is ArrayExtension ? ((ArrayExtension)parameter).ProvideValue(null) : parameter;
            var цвета = ((IEnumerable)массив).Cast<Color>().ToArray();
            return new SolidColorBrush(цвета[Выделить(values) ? 1 : 0]);
        }

        /// <summary>
        /// Возвращает признак выделения: все значения истинны
        /// </summary>
        protected virtual bool Выделить(object[] values)
        {
            // Non-bool values such as unset bindings count as false. An empty set of values counts
            // as all true.
            return values.All(i => i is bool && (bool)i);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
