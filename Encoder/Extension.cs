using System.Text;

namespace Encoder.Extension
{
    /// <summary>
    /// Методы расширения для строк
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Повторяет строку указанное число раз; при count &lt;= 0 возвращает пустую строку
        /// </summary>
        public static string Replicate(this string s, int count)
        {
            var sb = new StringBuilder();
            // A count of zero or less skips the loop and returns an empty string, so padding to a
            // width shorter than the string adds nothing.
            for (var i = 0; i < count; i++)
                sb.Append(s);
            return sb.ToString();
        }
    }
}
