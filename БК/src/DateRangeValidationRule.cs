using System;
using System.Globalization;
using System.Windows.Controls;

namespace БК
{
    /// <summary>
    /// Проверяет, что дата задана и не раньше 1 января 2000г.
    /// </summary>
    public class DateRangeValidationRule : ValidationRule
    {
        /// <summary>
        /// Validates the specified value against the specified culture.
        /// </summary>
        /// <param name="value">The input value to be validated.</param>
        /// <param name="cultureInfo">The culture to use in this validation rule.</param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null and any value that is not a DateTime fail as "not set".
            if (!(value is DateTime date))
            {
                return new ValidationResult(false, "Значение не задано");
            }
            // The comparison is strict, so exactly 1 January 2000 passes and only earlier dates
            // fail.
            if (date < System.DateTime.Parse("2000-01-01"))
            {
                return new ValidationResult(false, "Дата должна быть больше 1 января 2000г.");
            }
            return new ValidationResult(true, "");
        }
    }
}
