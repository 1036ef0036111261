/*
 * Tests the QR page codes end to end. The page codes are built, read back with ZXing, and the
 * header, reserve line and GZip payload are split out. Also tests the size check that fits rows
 * into the lower codes, and both archivers with and without Base64.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using QRLib;
using QRLib.Data;
using Xunit;
using ZendaRen.SpravkaBK.Contracts;
using ZXing;

namespace Tests
{
    public class QRLibTests
    {
        /// <summary>
        /// Fixed, so the header time field can be compared as 2025-04-01T10:20:30.
        /// </summary>
        private static readonly DateTime PrintingTime = new DateTime(2025, 4, 1, 10, 20, 30);

        private static ReserveData Reserve()
        {
            return new ReserveData
            {
                Fio = "Иванов Петр Сергеевич", Birthday = new DateTime(1975, 3, 14), PassportData = "4509123456",
                PassportIssueDate = new DateTime(2005, 6, 1), AccountingPeriodStart = new DateTime(2024, 1, 1),
                AccountingDate = new DateTime(2024, 12, 31), FamilyMemberFio = "Иванова Мария Ивановна",
                FamilyMemberBirthday = new DateTime(1978, 8, 9), Address = "Россия&101000&Москва&&&Тверская&1&&&10&",
                OrganizationName = "ГБУ \"Центр\"", OrganizationPost = "инженер",
                SpecificType = DocSpecificEnumType.Main, CostType = CostEnumType.Spouse
            };
        }

        /// <summary>
        /// Раздел из rows строк с плохо сжимаемыми значениями
        /// </summary>
        private static string Rows(int rows)
        {
            // Seeded by the row count, so the same count always gives the same xml. The random
            // values keep the text from compressing well, so its size grows with rows.
            var random = new Random(rows);
            var xml = new StringBuilder("<Раздел>");
            for (int i = 0; i < rows; i++)
            {
                xml.AppendFormat("<Доход><Атрибут Имя=\"Вид\">Доход по месту работы №{0}</Атрибут><Атрибут Имя=\"Величина\">{1}</Атрибут></Доход>",
                    random.Next(), random.NextDouble());
            }
            return xml.Append("</Раздел>").ToString();
        }

        private static QrCodeInfo Info(string xml, byte part, byte page, byte pages)
        {
            return new QrCodeInfo(xml, part, page, pages, 7, "4509123456", "I-МЮ 123456", true, PrintingTime);
        }

        /// <summary>
        /// Читает коды ZXing и собирает страницу: заголовки, строки резервных данных и xml
        /// </summary>
        internal static string Read(IEnumerable<byte[]> codes, out List<string[]> heads, out List<string> reserves)
        {
            var reader = new BarcodeReader { Options = { PossibleFormats = new[] { BarcodeFormat.QR_CODE }, TryHarder = true } };
            var texts = codes.Select(c =>
            {
                using (var bitmap = new Bitmap(new MemoryStream(c)))
                {
                    // Count 3 splits off the header line and reserve line and keeps the rest whole
                    // as payload.
                    return reader.Decode(bitmap).Text.Split(new[] { '\n' }, 3);
                }
            }).ToList();
            heads = texts.Select(t => t[0].Split('|')).ToList();
            reserves = texts.Select(t => t[1]).ToList();
            Assert.Equal("GZip", heads[0][9]);
            // Payload parts are joined in code order before unzipping. Field 9 of the first header
            // names the archiver.
            return new GZipArc(true).UnzipString(string.Concat(texts.Select(t => t[2])));
        }

        [Fact]
        public void FirstPageCodesGiveBackHeaderReserveDataAndXml()
        {
            var xml = "<Справка><Атрибут Имя=\"ОтчетныйПериодНачало\">2024-01-01</Атрибут>" + Rows(30) + "</Справка>";
            var codes = new FirstPageQrCodes(Reserve()).GetQrCodes(Info(xml, 0, 1, 1)).ToList();

            List<string[]> heads;
            List<string> reserves;
            Assert.Equal(3, codes.Count);
            Assert.Equal(xml, Read(codes, out heads, out reserves));
            // Header fields in order: prefix, part, page, pages, the number 7, passport, document,
            // true as 1, and printing time.
            Assert.Equal(new[] { "СБК", "0", "1", "1", "7", "4509123456", "I-МЮ 123456", "1", "2025-04-01T10:20:30" }, heads[0].Take(9));
            // Field 10 numbers the codes from 1.
            Assert.Equal(new[] { "1", "2", "3" }, heads.Select(h => h[10]));
            Assert.Equal("Иванов Петр Сергеевич\t1975-03-14\t4509123456\t2005-06-01\t2024-01-01\t2024-12-31\tИванова Мария Ивановна\t" +
                         "1978-08-09\tРоссия&101000&Москва&&&Тверская&1&&&10&\tГБУ \"Центр\"\tинженер\tMain\tSpouse", reserves[0]);
            // Only the first code carries reserve data. The others have an empty line.
            Assert.Equal(new[] { "", "" }, reserves.Skip(1));
        }

        [Fact]
        public void LastRowsThatFitMakeReadableOtherPage()
        {
            // как фабрика страниц: строки добавляются, пока xml умещается в нижние коды
            var qr = new QrUtils();
            ErrorCorrectionLevelExternal level;
            int size;
            ZipType zipType;
            int rows = 1;
            // Adds rows while one more still fits, so it stops at the largest count that fits.
            while (qr.IsInsizeLowerQrCodes(Info(Rows(rows + 1), 3, 2, 3), out level, out size, out zipType))
            {
                rows++;
            }
            Assert.True(qr.IsInsizeLowerQrCodes(Info(Rows(rows), 3, 2, 3), out level, out size, out zipType));
            Assert.Equal(40, size);

            List<string[]> heads;
            List<string> reserves;
            var codes = new OtherPageQrCodes(Reserve()).GetQrCodes(Info(Rows(rows), 3, 2, 3)).ToList();
            Assert.Equal(2, codes.Count);
            Assert.Equal(Rows(rows), Read(codes, out heads, out reserves));
            // Part, page and pages are fields 1 to 3 of each header.
            Assert.Equal(new[] { "3", "2", "3" }, heads[1].Skip(1).Take(3));
            Assert.StartsWith("Иванов Петр Сергеевич\t", reserves[0]);
        }

        [Fact]
        public void XmlTooLargeForPageIsRefused()
        {
            var qr = new QrUtils();
            ErrorCorrectionLevelExternal level;
            int size;
            ZipType zipType;
            var info = Info(Rows(400), 0, 1, 1);
            Assert.False(qr.IsInsizeLowerQrCodes(info, out level, out size, out zipType));
            // CheckIsInSize throws for xml that the size check refuses.
            Assert.Throws<InvalidOperationException>(() => new FirstPageQrCodes(Reserve()).CheckIsInSize(info));
        }

        [Theory]
        [InlineData(ZipType.Zip, true, "PK")]
        [InlineData(ZipType.Zip, false, "PK")]
        [InlineData(ZipType.GZip, true, "\x1f\x8b")]
        [InlineData(ZipType.GZip, false, "\x1f\x8b")]
        public void ArchiverGivesBackRussianString(ZipType zipType, bool base64, string signature)
        {
            const string text = "Справка о доходах, расходах, об имуществе и обязательствах имущественного характера";
            var archiver = zipType == ZipType.Zip ? (iZipApi)new ZipArc(base64) : new GZipArc(base64);

            var zipped = archiver.ZipString(text);
            // Without Base64 each char holds one byte as in ISO-8859-1, so a cast gives the bytes
            // back.
            var bytes = base64 ? Convert.FromBase64String(zipped) : zipped.Select(c => (byte)c).ToArray();
            // PK opens a zip local header, and 1F 8B is the GZip magic.
            Assert.StartsWith(signature, Encoding.GetEncoding("ISO-8859-1").GetString(bytes));
            Assert.Equal(text, archiver.UnzipString(zipped));
            Assert.Equal(text, archiver.UnzipStream(new MemoryStream(bytes)));
            Assert.False(archiver.IsContainsWrongSymbols(text));
            // A lone high surrogate can't be written in strict UTF-8.
            Assert.True(archiver.IsContainsWrongSymbols("Доход\uD800"));
        }
    }
}
