namespace Common
{
    /// <summary>
    /// Хеш-функции для строк
    /// </summary>
    public static class HashMethods
    {
        /// <summary>
        /// Хеш BKDR (основание 131) по первым length символам строки
        /// </summary>
        public static uint BKDRHash(string str, uint length)
        {
            const uint seed = 131;
            uint hash = 0;
            // Wraps modulo 2^32. Example: "ab" gives 97*131+98 = 12805. A length beyond str.Length
            // throws.
            for (var i = 0; i < length; i++)
                hash = unchecked(hash * seed + str[i]);
            return hash;
        }
    }
}
