using System.Text;

namespace Encoder
{
    /// <summary>
    /// Общие сведения о кодировании строк
    /// </summary>
    public static class EncodeHelper
    {
        /// <summary>
        /// Возвращает однобайтовую кодировку, в которой передаются закодированные строки (windows-1251)
        /// </summary>
        public static Encoding GetEncoding()
        {
            // Code page 1251 is single-byte, so each encoded character takes exactly one byte.
            return Encoding.GetEncoding(1251);
        }
    }
}
