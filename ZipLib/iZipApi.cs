using System.Collections.Generic;
using System.Text;

namespace ZendaRen.SpravkaBK.Contracts
{
    /// <summary>
    /// Zip and GZip are the types that ZipArc and GZipArc state they implement.
    /// </summary>
    public enum ZipType
    {
        Zip,
        GZip,
        Encoder,
        EncoderGZip
    }
    /// <summary>
    /// Интерфейс, описывающий методы работ с архиватором
    /// </summary>
    public interface iZipApi
    {
        /// <summary>
        /// Сжимает указанную строку
        /// </summary>
        /// <param name="data">Строка для сжатия</param>
        string ZipString(string data);

        /// <summary>
        /// Распаковывает поток из памяти в строку 
        /// </summary>
        /// <param name="memStream">Поток из памяти</param>
        string UnzipStream(System.IO.MemoryStream memStream);

        /// <summary>
        /// Распаковывает сжатую строку
        /// </summary>
        /// <param name="data">Сжатая строка</param>
        string UnzipString(string data);

        /// <summary>
        /// Проверяет наличие недопустимых символов
        /// </summary>
        /// <param name="data">Строка, в которой проверяется наличие символов</param>
        bool IsContainsWrongSymbols(string data);

        /// <summary>
        /// Returns the words of data the archiver cannot encode by its dictionary; StreamZipArc
        /// always returns none.
        /// </summary>
        IEnumerable<string> GetNotInDictionaryWords(string data);
    }
}
