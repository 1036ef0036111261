using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZendaRen.SpravkaBK.Contracts
{
    /// <summary>
    /// Архиватор строк через поток сжатия. Строка сжимается в кодировке UTF-8; сжатые байты отдаются
    /// текстом Base64, если архиватор работает с Base64, иначе по одному символу на байт (ISO-8859-1)
    /// </summary>
    public abstract class StreamZipArc : BaseZipArc, iZipApi
    {
        /// <summary>
        /// No BOM is written, and throwOnInvalid makes encoding throw on unpaired surrogates and
        /// decoding throw on invalid UTF-8.
        /// </summary>
        private static readonly Encoding TextEncoding = new UTF8Encoding(false, true);
        /// <summary>
        /// ISO-8859-1 maps bytes 0–255 one-to-one to chars U+0000–U+00FF, so compressed bytes
        /// survive the trip through a string.
        /// </summary>
        private static readonly Encoding ByteEncoding = Encoding.GetEncoding("ISO-8859-1");

        protected StreamZipArc(bool isUseBase64Encoding)
            : base(isUseBase64Encoding)
        {
        }

        /// <summary>
        /// Записывает сжатые данные в поток
        /// </summary>
        protected abstract void Compress(Stream output, byte[] data);

        /// <summary>
        /// Распаковывает сжатый поток в выходной поток
        /// </summary>
        protected abstract void Decompress(Stream input, Stream output);

        public string ZipString(string data)
        {
            var output = new MemoryStream();
            // Null data throws ArgumentNullException here, and a string with unpaired surrogates
            // throws EncoderFallbackException.
            Compress(output, TextEncoding.GetBytes(data));
            var bytes = output.ToArray();
            // Base64 gives 4 chars per 3 bytes (30 bytes become 40 chars); the other branch gives
            // exactly one char per byte.
            return _isUseBase64Encoding ? Convert.ToBase64String(bytes) : ByteEncoding.GetString(bytes);
        }

        public string UnzipStream(MemoryStream memStream)
        {
            var output = new MemoryStream();
            Decompress(memStream, output);
            // Decompressed bytes that are not valid UTF-8 throw DecoderFallbackException.
            return TextEncoding.GetString(output.ToArray());
        }

        public string UnzipString(string data)
        {
            return UnzipStream(new MemoryStream(_isUseBase64Encoding ? Convert.FromBase64String(data) : ByteEncoding.GetBytes(data)));
        }

        /// <summary>
        /// Недопустимы символы, которые нельзя записать в UTF-8 (непарные суррогаты)
        /// </summary>
        public bool IsContainsWrongSymbols(string data)
        {
            try
            {
                // Counting is enough to run the strict encoder, which throws on the first unpaired
                // surrogate.
                TextEncoding.GetByteCount(data);
                return false;
            }
            catch (EncoderFallbackException)
            {
                return true;
            }
        }

        /// <summary>
        /// Архиватор сжимает любые слова и словаря не имеет
        /// </summary>
        public IEnumerable<string> GetNotInDictionaryWords(string data)
        {
            return Enumerable.Empty<string>();
        }
    }
}
