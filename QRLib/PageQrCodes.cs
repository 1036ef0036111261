using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QRLib.Data;
using ZendaRen.SpravkaBK.Contracts;

namespace QRLib
{
    /// <summary>
    /// QR-коды страницы справки. Каждый код — текст UTF-8 из трех строк, разделенных '\n':
    /// 1) заголовок "СБК|раздел|страница в разделе|страниц в разделе|всего страниц|паспорт декларанта|документ родственника|
    ///    уточняющая (1 или 0)|время печати yyyy-MM-ddTHH:mm:ss|архиватор (ZipType)|номер кода с 1|кодов на странице";
    /// 2) резервные данные, только в первом коде страницы (в остальных строка пуста), поля через табуляцию:
    ///    ФИО, дата рождения, паспорт, дата выдачи, начало отчетного периода, дата отчета, ФИО родственника,
    ///    дата рождения родственника, адрес, организация, должность, вид справки, на кого (даты yyyy-MM-dd);
    /// 3) часть сжатого архиватором xml страницы в Base64. Части всех кодов страницы по порядку
    ///    составляют строку, которая распаковывается в xml страницы.
    /// </summary>
    public abstract class PageQrCodes
    {
        /// <summary>
        /// Ширина модуля на изображении, пикселей
        /// </summary>
        private const int ModulePixels = 4;

        private readonly ReserveData _reserveData;
        private readonly int _codesCount;

        protected PageQrCodes(ReserveData reserveData, int codesCount)
        {
            _reserveData = reserveData;
            _codesCount = codesCount;
        }

        /// <summary>
        /// Проверяет, что данные страницы умещаются в ее QR-коды; если нет — исключение
        /// </summary>
        public void CheckIsInSize(QrCodeInfo info)
        {
            ErrorCorrectionLevelExternal level;
            int version;
            Compose(info, out level, out version);
        }

        /// <summary>
        /// Изображения (PNG) QR-кодов страницы
        /// </summary>
        public IEnumerable<byte[]> GetQrCodes(QrCodeInfo info)
        {
            ErrorCorrectionLevelExternal level;
            int version;
            var contents = Compose(info, out level, out version);
            // модули кода и поля по 4 модуля с каждой стороны
            return contents.Select(c => QrUtils.Render(c, level, version, (25 + 4 * version) * ModulePixels)).ToList();
        }

        private List<string> Compose(QrCodeInfo info, out ErrorCorrectionLevelExternal level, out int version)
        {
            ZipType zipType;
            var contents = QrUtils.Compose(info, GetReserveLine(), _codesCount, out level, out version, out zipType);
            if (contents == null)
            {
                throw new InvalidOperationException(string.Format("Данные страницы {1} раздела {0} не умещаются в QR-коды", info.PartNumber, info.PageNumberAtPart));
            }
            return contents;
        }

        private string GetReserveLine()
        {
            var r = _reserveData;
            var fields = new[]
            {
                r.Fio, Date(r.Birthday), r.PassportData, Date(r.PassportIssueDate), Date(r.AccountingPeriodStart), Date(r.AccountingDate),
                r.FamilyMemberFio, Date(r.FamilyMemberBirthday), r.Address, r.OrganizationName, r.OrganizationPost,
                r.SpecificType.ToString(), r.CostType.ToString()
            };
            return string.Join("\t", fields.Select(f => (f ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ')));
        }

        private static string Date(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
