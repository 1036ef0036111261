/*
 * Builds the QR and EAN-13 barcode content printed on the pages of the Report held in Declaration.
 * Declaration must be set before any call that builds QR info or EAN-13 data, because those calls
 * read the declarant's identity, ownership and update flag from it. There are two QR paths. The
 * first returns per-page lists directly: GetFirstPageQRCodes for the first page and the
 * seven-argument GenerateBottomQRCodes for later pages. The second stores a compressed list
 * through the two-argument or one-argument GenerateBottomQRCodes, and QueryNextQRCode then hands
 * those codes out in turn. Page factories call IsInSizeBottomQRCodes while filling a table to
 * decide where a page must break.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EAN13Lib;
using EAN13Lib.Data;
using QRLib;
using QRLib.Data;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Сервис, реализующий задачу печати штрих-кодов для справок БК
    /// </summary>
    public class BarcodeService
    {
        private QrUtils _qr;
        private EAN13Utils _ean13;
        /// <summary>
        /// Read by CreateQrInfo and GetEAN13BarCode without a null check, so it has to be assigned
        /// first.
        /// </summary>
        private Report _declaration;

        private static BarcodeService _instance;

        #region Свойства

        /// <summary>
        /// Декларация, под которую создает QR- и EAN-коды данный сервис
        /// </summary>
        public Report Declaration
        {
            get { return _declaration; }
            set { _declaration = value; }
        }

        #endregion

        public BarcodeService()
        {
            _qr = new QrUtils();
            _ean13 = new EAN13Utils();
        }

        /// <summary>
        /// Cursor into _qrCodes used by QueryNextQRCode; each GenerateBottomQRCodes overload that
        /// fills _qrCodes resets it to 0.
        /// </summary>
        private int _next;
        private List<byte[]> _qrCodes;

        /// <summary>
        /// An empty declarant number becomes ten zeros. The relative's number is left empty when
        /// the declaration is the declarant's own (Ownership.Declared) and is taken from Relation
        /// otherwise. Page arguments are narrowed to byte by the callers.
        /// </summary>
        private QrCodeInfo CreateQrInfo(string xml, byte partNumber, byte pageNumberAtPart, byte pagesCountAtPart,byte totalPagesCount,DateTime printingTime)
        {
            return new QrCodeInfo(xml,
                                                partNumber,
                                                pageNumberAtPart,
                                                pagesCountAtPart,
                                                totalPagesCount,
                                                string.IsNullOrEmpty(_declaration.Talker.Identity.FullNumber) ? "0000000000" : _declaration.Talker.Identity.FullNumber,
                                                _declaration.Ownership == Ownership.Declared ? string.Empty : _declaration.Relation.Identity.FullNumber,
                                                _declaration.IsUpdating,
                                                printingTime);
        }

        /// <summary>
        /// Проверяет, уместится ли указанный xml-конент в допустимую область на листе
        /// </summary>
        /// <param name="xml">Xml c данными</param>
        /// <returns>true, если уместится, иначе false</returns>
        public bool IsInSizeBottomQRCodes(string xml, int partNumber, DateTime printingTime)
        {
            ErrorCorrectionLevelExternal el;
            int qrCodeSize;
            Contracts.ZipType zt;
            // The size check runs before the page position is known, so all three page fields are
            // passed as 0xff. The correction level, code size and zip type that come back through
            // out parameters are discarded; only the boolean is used.
            QrCodeInfo info = CreateQrInfo(xml, (byte)partNumber, 0xff, 0xff, 0xff, printingTime);
            return _qr.IsInsizeLowerQrCodes(info, out el, out qrCodeSize, out zt);
        }

        /// <summary>
        /// Генерирует QR-коды для страниц декларации, отличных от первой страницы
        /// </summary>
        /// <param name="xml">Строковое представление xml с данными</param>
        /// <param name="pageNumberAtPart">Порядковый номер страницы в данном разделе</param>
        /// <param name="pagesCountAtPart">Количество страниц в данном разделе</param>
        /// <returns>Список QR-кодов</returns>
        public List<byte[]> GenerateBottomQRCodes(string xml,int partNumber,int pageNumberAtPart,int pagesCountAtPart,int totalPagesCount,DateTime printingTime,ReserveData reserveData)
        {
            QrCodeInfo info = CreateQrInfo(xml, (byte)partNumber, (byte)pageNumberAtPart, (byte)pagesCountAtPart, (byte)totalPagesCount,printingTime);
            
            // The reporting ReserveData is cast to the QR library's ReserveData type before the
            // generator is built.
            var qrGenerator = new OtherPageQrCodes((QRLib.Data.ReserveData)reserveData);
            return qrGenerator.GetQrCodes(info).ToList();
        }

        /// <summary>
        /// Создает и заполняет контейнер для QR-кодов
        /// </summary>
        /// <param name="xml">Данные для создания QR-кодов</param>
        /// <param name="qrCount"></param>
        public void GenerateBottomQRCodes(string xml, int qrCount)
        {
            // Resetting the cursor makes the first QueryNextQRCode after a regeneration return the
            // first new code.
            _next = 0;
            ErrorCorrectionLevelExternal el;
            int wlCount, reservsCount;
            _qrCodes =
                _qr.GetZipCompressedQrCodes(xml, Guid.NewGuid(), qrCount, out el, out wlCount, out reservsCount, 170, Contracts.ZipType.GZip).
                    ToList();
            // An empty result is turned into an exception here, so QueryNextQRCode never starts on
            // an empty list.
            if (_qrCodes == null || _qrCodes.Count == 0)
            {
                throw new Exception("Список QR-кодов пуст!");
            }
        }
        public void GenerateBottomQRCodes(int qrCount)
        {
            // Same as the xml overload, but it encodes Declaration.Xml.InnerXml and fails early
            // with NullReferenceException when the declaration has no xml.
            if (Declaration.Xml == null)
            {
                throw new NullReferenceException();
            }
            _next = 0;
            ErrorCorrectionLevelExternal el;
            int wlCount, reservsCount;
            _qrCodes =
                _qr.GetZipCompressedQrCodes(Declaration.Xml.InnerXml, Guid.NewGuid(), qrCount, out el, out wlCount, out reservsCount, 170, Contracts.ZipType.GZip).
                    ToList();
            if (_qrCodes == null || _qrCodes.Count == 0)
            {
                throw new Exception("Список QR-кодов пуст!");
            }
        }

        /// <summary>
        /// Возвращает следующий QR-код из контейнера с QR-кодами
        /// </summary>
        /// <returns>QR-код</returns>
        public byte[] QueryNextQRCode()
        {
            try
            {
                // The cursor wraps around: with three codes, successive calls return indexes 0, 1,
                // 2, 0, 1 and so on. A GenerateBottomQRCodes overload must have filled _qrCodes
                // first.
                if (_next >= _qrCodes.Count)
                {
                    _next = 0;
                }
                _next++;
                return _qrCodes[_next - 1];
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + ". QRCodes.Count = " + _qrCodes.Count + ". _next = " + _next);
            }
        }

        /// <summary>
        /// Генерирует QR-коды для первой страницы
        /// </summary>
        /// <param name="xml">Данные для создания QR-кодов. Xml-разметка без наименований разделов</param>
        /// <param name="totalPagesCount">Общее количество страниц документа</param>
        /// <returns>Список QR-кодов</returns>
        public List<byte[]> GetFirstPageQRCodes(string xml, byte totalPagesCount,DateTime printingTime,ReserveData reserveData)
        {
            // LoadXml throws on malformed xml, so bad input fails before any code is produced.
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            // The first page is described as part 0, page 1 of 1, with the document's total page
            // count.
            QrCodeInfo info = CreateQrInfo(xml, 0, 1, 1, totalPagesCount, printingTime);
            var firstPageQRGenerator = new FirstPageQrCodes((QRLib.Data.ReserveData)reserveData);
            // The fit check runs before the codes are generated.
            firstPageQRGenerator.CheckIsInSize(info);
            return firstPageQRGenerator.GetQrCodes(info).ToList();
        }

        public List<BarCodeData> GetEAN13BarCode(int partNumber, int pageNumberAtPart, bool isLastPageAtPart, DateTime printingTime)
        {
            // Husband or Wife maps to WifeOrHusband, Child maps to Child, and every other
            // ownership keeps MySelft.
            DocDestination destination = DocDestination.MySelft;
            if (_declaration.Ownership == Ownership.Husband || _declaration.Ownership == Ownership.Wife)
            {
                destination = DocDestination.WifeOrHusband;
            }
            if (_declaration.Ownership == Ownership.Child)
            {
                destination = DocDestination.Child;
            }
            // Candidate and Other reasons get their own scope; every other reason stays InCompany.
            DocScope scope = DocScope.InCompany;
            if (_declaration.Reason == SubmitDeclarationReasons.Candidate)
            {
                scope = DocScope.Candidate;
            }
            if (_declaration.Reason == SubmitDeclarationReasons.Other)
            {
                scope = DocScope.Other;
            }
            DocType type = _declaration.IsUpdating ? DocType.Specify : DocType.Usually;
            
            // An unset birthday (DateTime.MinValue) is replaced by today's date with the time cut
            // off. An empty identity number becomes ten zeros, as in CreateQrInfo.
            Spravka4Ean13 barCodeData = new Spravka4Ean13(_declaration.Talker.Name.LastName, _declaration.Talker.Name.FirstName,_declaration.Talker.Name.Patronymic,
                _declaration.Talker.BirthDay == DateTime.MinValue ? new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day) : _declaration.Talker.BirthDay, 
                99, new SpravkaTypeComplex(destination,type,scope),false,_declaration.TimeStamp,(string.IsNullOrEmpty(_declaration.Talker.Identity.FullNumber) ? "0000000000" : _declaration.Talker.Identity.FullNumber),
                (byte)partNumber, (byte)pageNumberAtPart, printingTime,isLastPageAtPart);


            return _ean13.Get4Codes(barCodeData, 180, 25, false).ToList();
        }
    }
}
