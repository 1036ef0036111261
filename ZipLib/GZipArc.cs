/*
 * Supplies the GZip stream format for StreamZipArc, which does the string, UTF-8 and Base64 steps
 * around these two methods.
 */
using System.IO;
using System.IO.Compression;

namespace ZendaRen.SpravkaBK.Contracts
{
    /// <summary>
    /// Архиватор ZipType.GZip: поток GZip
    /// </summary>
    public class GZipArc : StreamZipArc
    {
        public GZipArc(bool isUseBase64Encoding)
            : base(isUseBase64Encoding)
        {
        }

        protected override void Compress(Stream output, byte[] data)
        {
            // leaveOpen keeps the caller's MemoryStream usable, and disposing the GZipStream
            // writes the last block before ZipString reads the bytes.
            using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
            {
                gzip.Write(data, 0, data.Length);
            }
        }

        protected override void Decompress(Stream input, Stream output)
        {
            // No leaveOpen here, so disposing the GZipStream also closes the stream passed to
            // UnzipStream.
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            {
                gzip.CopyTo(output);
            }
        }
    }
}
