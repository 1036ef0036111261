using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ZendaRen.SpravkaBK.Contracts;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace QRLib
{
    /// <summary>
    /// Сжатие xml, проверка ёмкости QR-кодов и раскладка данных по кодам
    /// </summary>
    public class QrUtils
    {
        /// <summary>
        /// Наибольшая версия QR-кода. Код печатается квадратом 170/96 дюйма: при 600 dpi на модуль версии 40 приходится 5 точек
        /// </summary>
        private const int MaxVersion = 40;

        /// <summary>
        /// Место под резервные данные (байт UTF-8), которое оставляется в первом коде страницы при проверке размера
        /// </summary>
        private const int ReserveDataBudget = 1024;

        /// <summary>
        /// Количество QR-кодов внизу страницы
        /// </summary>
        internal const int LowerQrCodesCount = 2;

        /// <summary>
        /// Метка начала заголовка кода
        /// </summary>
        private const string Marker = "СБК";

        private static readonly Encoding TextEncoding = Encoding.UTF8;

        /// <summary>
        /// Уровни коррекции ZXing в порядке ErrorCorrectionLevelExternal
        /// </summary>
        private static readonly ErrorCorrectionLevel[] Levels = { ErrorCorrectionLevel.L, ErrorCorrectionLevel.M, ErrorCorrectionLevel.Q, ErrorCorrectionLevel.H };

        /// <summary>
        /// Ёмкость кода в байтах по уровню коррекции и версии
        /// </summary>
        private static readonly int[,] Capacity = GetCapacity();

        private static int[,] GetCapacity()
        {
            var capacity = new int[Levels.Length, MaxVersion + 1];
            for (int level = 0; level < Levels.Length; level++)
            {
                for (int number = 1; number <= MaxVersion; number++)
                {
                    var version = ZXing.QrCode.Internal.Version.getVersionForNumber(number);
                    // байтовый режим с ECI UTF-8: 4 + 8 бит ECI, 4 бита режима, 8 (до версии 10) или 16 бит длины
                    capacity[level, number] = version.TotalCodewords - version.getECBlocksForLevel(Levels[level]).TotalECCodewords - (number < 10 ? 3 : 4);
                }
            }
            return capacity;
        }

        /// <summary>
        /// Проверяет, уместится ли xml страницы в нижние QR-коды наибольшего размера (с местом под резервные данные)
        /// </summary>
        /// <param name="errorCorrectionLevel">Выбранный уровень коррекции</param>
        /// <param name="qrCodeSize">Выбранная версия QR-кода</param>
        /// <param name="zipType">Выбранный архиватор</param>
        public bool IsInsizeLowerQrCodes(QrCodeInfo info, out ErrorCorrectionLevelExternal errorCorrectionLevel, out int qrCodeSize, out ZipType zipType)
        {
            return Compose(info, new string(' ', ReserveDataBudget), LowerQrCodesCount, out errorCorrectionLevel, out qrCodeSize, out zipType) != null;
        }

        /// <summary>
        /// Сжимает xml и раскладывает его по qrCount кодам. Код: строка "СБК|id|архиватор|номер кода (с 1)|qrCount",
        /// затем часть сжатого xml в Base64
        /// </summary>
        /// <param name="wlCount">Количество кодов с данными</param>
        /// <param name="reservsCount">Количество кодов без данных (только заголовок)</param>
        /// <param name="size">Ширина и высота изображения, пикселей</param>
        public IEnumerable<byte[]> GetZipCompressedQrCodes(string xml, Guid id, int qrCount, out ErrorCorrectionLevelExternal errorCorrectionLevel,
            out int wlCount, out int reservsCount, int size, ZipType zipType)
        {
            var heads = Enumerable.Range(1, qrCount).Select(i => string.Join("|", Marker, id.ToString("N"), zipType, i, qrCount) + "\n").ToList();
            int version;
            var contents = Split(heads, GetArchiver(zipType).ZipString(xml), out errorCorrectionLevel, out version);
            if (contents == null)
            {
                throw new InvalidOperationException(string.Format("Данные не умещаются в {0} QR-кодов", qrCount));
            }
            wlCount = contents.Where((c, i) => c.Length > heads[i].Length).Count();
            reservsCount = qrCount - wlCount;
            var level = errorCorrectionLevel;
            return contents.Select(c => Render(c, level, version, size)).ToList();
        }

        /// <summary>
        /// Составляет содержимое QR-кодов страницы (формат описан у PageQrCodes): сжимает xml архиватором GZip,
        /// выбирает версию и уровень коррекции. Возвращает null, если данные не умещаются
        /// </summary>
        internal static List<string> Compose(QrCodeInfo info, string reserveLine, int codesCount, out ErrorCorrectionLevelExternal level,
            out int version, out ZipType zipType)
        {
            zipType = ZipType.GZip;
            var payload = GetArchiver(zipType).ZipString(info.Xml);
            var heads = new List<string>();
            for (int i = 1; i <= codesCount; i++)
            {
                heads.Add(string.Join("|", Marker, info.PartNumber, info.PageNumberAtPart, info.PagesCountAtPart, info.TotalPagesCount,
                              info.DeclarantPassport, info.RelationIdNumber, info.IsUpdating ? 1 : 0,
                              info.PrintingTime.ToString("s", CultureInfo.InvariantCulture), zipType, i, codesCount)
                          + "\n" + (i == 1 ? reserveLine : string.Empty) + "\n");
            }
            return Split(heads, payload, out level, out version);
        }

        /// <summary>
        /// Подбирает наименьшую версию и при ней наибольший уровень коррекции, при которых строка умещается в коды
        /// после их заголовков, и заполняет коды по порядку. Возвращает null, если строка не умещается
        /// </summary>
        private static List<string> Split(IList<string> heads, string payload, out ErrorCorrectionLevelExternal level, out int version)
        {
            var headBytes = heads.Select(h => TextEncoding.GetByteCount(h)).ToList();
            for (int number = 1; number <= MaxVersion; number++)
            {
                for (int l = Levels.Length - 1; l >= 0; l--)
                {
                    int capacity = Capacity[l, number];
                    if (headBytes.Any(b => b > capacity) || headBytes.Sum(b => capacity - b) < payload.Length)
                    {
                        continue;
                    }
                    var contents = new List<string>();
                    int start = 0;
                    for (int i = 0; i < heads.Count; i++)
                    {
                        int length = Math.Min(capacity - headBytes[i], payload.Length - start);
                        contents.Add(heads[i] + payload.Substring(start, length));
                        start += length;
                    }
                    level = (ErrorCorrectionLevelExternal)l;
                    version = number;
                    return contents;
                }
            }
            level = ErrorCorrectionLevelExternal.L;
            version = 0;
            return null;
        }

        /// <summary>
        /// Рисует QR-код и возвращает изображение PNG
        /// </summary>
        internal static byte[] Render(string content, ErrorCorrectionLevelExternal level, int version, int size)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions
                {
                    CharacterSet = "UTF-8",
                    ErrorCorrection = Levels[(int)level],
                    QrVersion = version,
                    Width = size,
                    Height = size
                }
            };
            using (var img = writer.Write(content))
            using (var ms = new MemoryStream())
            {
                img.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        private static iZipApi GetArchiver(ZipType zipType)
        {
            switch (zipType)
            {
                case ZipType.Zip:
                    return new ZipArc(true);
                case ZipType.GZip:
                    return new GZipArc(true);
                default:
                    throw new NotSupportedException(string.Format("Архиватор {0} не поддерживается", zipType));
            }
        }
    }
}
