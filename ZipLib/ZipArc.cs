/*
 * Supplies a one-entry zip archive as the stream format for StreamZipArc: Compress stores the
 * UTF-8 bytes as one entry and Decompress reads that same entry back.
 */
using System.IO;
using System.IO.Compression;

namespace ZendaRen.SpravkaBK.Contracts
{
    /// <summary>
    /// Архиватор ZipType.Zip: zip-архив из одного файла
    /// </summary>
    public class ZipArc : StreamZipArc
    {
        /// <summary>
        /// Decompress finds data only under this name, so an archive without it gets null from
        /// GetEntry and fails on Open.
        /// </summary>
        private const string EntryName = "data";

        public ZipArc(bool isUseBase64Encoding)
            : base(isUseBase64Encoding)
        {
        }

        protected override void Compress(Stream output, byte[] data)
        {
            // The entry stream is disposed before the archive, which writes its directory on
            // disposal, so output holds a whole zip only after both usings end.
            using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry(EntryName).Open())
            {
                entry.Write(data, 0, data.Length);
            }
        }

        protected override void Decompress(Stream input, Stream output)
        {
            using (var zip = new ZipArchive(input, ZipArchiveMode.Read))
            using (var entry = zip.GetEntry(EntryName).Open())
            {
                entry.CopyTo(output);
            }
        }
    }
}
