using System;

namespace QRLib
{
    /// <summary>
    /// Данные страницы для QR-кодов: xml страницы и заголовок (положение страницы, документы, вид справки, время печати)
    /// </summary>
    public class QrCodeInfo
    {
        internal string Xml { get; private set; }
        internal byte PartNumber { get; private set; }
        internal byte PageNumberAtPart { get; private set; }
        internal byte PagesCountAtPart { get; private set; }
        internal byte TotalPagesCount { get; private set; }
        internal string DeclarantPassport { get; private set; }
        internal string RelationIdNumber { get; private set; }
        internal bool IsUpdating { get; private set; }
        internal DateTime PrintingTime { get; private set; }

        /// <param name="xml">Xml страницы</param>
        /// <param name="partNumber">Номер раздела (0 - первая страница)</param>
        /// <param name="pageNumberAtPart">Номер страницы в разделе</param>
        /// <param name="pagesCountAtPart">Количество страниц в разделе</param>
        /// <param name="totalPagesCount">Общее количество страниц</param>
        /// <param name="declarantPassport">Серия и номер паспорта декларанта</param>
        /// <param name="relationIdNumber">Номер документа родственника (пусто, если справка на себя)</param>
        /// <param name="isUpdating">Уточняющая справка</param>
        /// <param name="printingTime">Время печати</param>
        public QrCodeInfo(string xml, byte partNumber, byte pageNumberAtPart, byte pagesCountAtPart, byte totalPagesCount,
            string declarantPassport, string relationIdNumber, bool isUpdating, DateTime printingTime)
        {
            Xml = xml;
            PartNumber = partNumber;
            PageNumberAtPart = pageNumberAtPart;
            PagesCountAtPart = pagesCountAtPart;
            TotalPagesCount = totalPagesCount;
            DeclarantPassport = declarantPassport;
            RelationIdNumber = relationIdNumber;
            IsUpdating = isUpdating;
            PrintingTime = printingTime;
        }
    }
}
