/*
 * Draws one printed page of a declaration as a WPF element. OnRender scales the page, paints a
 * white sheet and draws the page elements. It then rebuilds the QR codes from the part's XML
 * through Owner.Barcode and adds a continuation note and footnotes. It finishes with the EAN13
 * codes, the signature block and the page number. Part, Owner, Elements and Notes are assigned
 * from outside and must be set before rendering. Clone makes a new page whose lists are new but
 * still hold the same element objects and the same Part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using ZendaRen.SpravkaBK.Contracts;

namespace ZendaRen.SpravkaBK.Reporting
{
    public class PageVisual : FrameworkElement, ICloneable
    {
        Size _pageSize;
        Thickness _padding;
        Typeface _typeFace;
        /// <summary>
        /// Only used to format the "print date" line in the signature block, with seconds
        /// precision.
        /// </summary>
        DateTime _printingTime;
        /// <summary>
        /// Created lazily on first access of ReportPen as a 0.5-wide black pen; it draws the
        /// separator line above the footnotes.
        /// </summary>
        Pen _reportPen = null;

        public Pen ReportPen
        { 
            get
            {
                if (_reportPen == null)
                    _reportPen = new Pen(Brushes.Black, 0.5);
                return _reportPen;
            } 
        }

        /// <summary>
        /// Порядковый номер страницы (печати)
        /// </summary>
        public int PageNumber { get; set; }
        /// <summary>
        /// Порядковый номер части справки
        /// </summary>
        public int PartNumber { get; set; }
        /// <summary>
        /// Порядковый номер страницы относительно части (родительского XML)
        /// </summary>
        public int PageNumberAtPart { get; set; }
        /// <summary>
        /// Ссылка на часть (совокупность страниц в одном XML)
        /// </summary>
        public PageFactoryBase Part { get; internal set; }
        /// <summary>
        /// Последняя страница
        /// </summary>
        public bool IsLastPage { get; internal set; }
        /// <summary>
        /// Отступы страницы
        /// </summary>
        public Thickness Padding 
        { 
            get
            {
                return _padding;
            }
        }
        /// <summary>
        /// Размер страницы 
        /// </summary>
        public Size PageSize {
            get
            {
                return _pageSize;
            }
        } 
        /// <summary>
        /// Шрифт страницы
        /// </summary>
        public Typeface Typeface
        {
            get
            {
                return _typeFace;
            }
        }
        /// <summary>
        /// Размер шрифта
        /// </summary>
        public double FontSize { get; private set; }
        /// <summary>
        /// Место под подпись
        /// </summary>
        protected virtual Rect SignRect
        {
            get
            {
                // On the last page the signature area takes the bounds of the second TableElement
                // in Elements, so such a page needs at least two tables. Other pages use a fixed
                // 160x100 box at (600, 943).
                if (IsLastPage)
                {
                    var table = Elements.OfType<TableElement>().ToList()[1];
                    return new Rect(table.Location.X, table.Location.Y, table.Width, table.Height);
                }
                return new Rect(600, 943, 160, 100);
            }
        }
        /// <summary>
        /// Прямоугольник для печати штрих-кода
        /// </summary>
        protected Rect EAN13BarCodeRect
        {
            get 
            {
                // Page 1 gets a tall vertical strip near the right edge. Every other page gets a
                // horizontal strip at the top, whose width 473 + 120 evaluates to 593.
                if (PageNumber == 1)
                    return new Rect(725, 233, 30, 603);
                return new Rect(120, 38, 473 + 120, 30);
            }
        }
        /// <summary>
        /// Нижняя граница данных (самый низ таблиц, примечаний и т.д.)
        /// </summary>
        public double BottomBoundOfData { get; set; }
        /// <summary>
        /// Коллекция графических элементов страницы
        /// </summary>
        public List<PageElement> Elements { get; set; }
        /// <summary>
        /// Коллекция примечаний
        /// </summary>
        public List<NoteElement> Notes { get; set; }
        /// <summary>
        /// Штрих-коды EAN13
        /// </summary>
        public List<EAN13BarcodeElement> EAN13BarCodes { get; internal set; }
        /// <summary>
        /// Ссылка на листа справки, которой принадлежит данная страница
        /// </summary>
        public DeclarationInitializer Owner { get; internal set; }
        /// <summary>
        /// Штрих-коды QRCode
        /// </summary>
        public List<QRBarcodeElement> QRBarCodes { get; internal set; }
        /// <summary>
        /// Коэффициент масштабирования
        /// </summary>
        public double Scale { get; set; }
        /// <summary>
        /// Кисть подписи
        /// </summary>
        internal Brush SignBrush { get; set; }
        /// <summary>
        /// Кисть номера страницы
        /// </summary>
        internal Brush PageNumberBrush { get; set; }
        /// <summary>
        /// Кисть кода EAN13
        /// </summary>
        internal Brush EAN13DigitsBrush { get; set; }
        /// <summary>
        /// Кисть рамки вокруг подписи
        /// </summary>
        internal Brush BoxBrush { get; set; }

        /// <summary>
        /// Печать подписи и даты печати
        /// </summary>
        /// <param name="dc">Контекст рисования</param>
        private void RenderSign(DrawingContext dc)
        {
            // A dotted pen: black on the last page, BoxBrush elsewhere.
            var p = new Pen(IsLastPage ? Brushes.Black : BoxBrush, 1.0);
            p.DashStyle = DashStyles.Dot;
            TextElement sign = null;
            // Only non-last pages get the double frame. The inner rectangle is inset by 2 on every
            // side, so it is 4 smaller in both width and height.
            if (!IsLastPage)
            {
                dc.DrawRectangle(null, p, SignRect);
                var rect = new Rect(SignRect.Left + 2, SignRect.Top + 2,
                        SignRect.Width - 4, SignRect.Height - 4);
                dc.DrawRectangle(null, p, rect);
            }
            // The heading depends on the declaration. An updating one gets its own title.
            // Otherwise a non-Owner declaration gets a generic title, and an Owner declaration
            // gets an empty string. A spouse or child suffix is then appended, and the child
            // variant adds the first name and birth year on a second line.
            var text = Owner.Declaration.IsUpdating ? "Уточняющая справка" :
                Owner.Declaration.Ownership != Ownership.Owner ? "Справка" : string.Empty;
            if (Owner.Declaration.Ownership == Ownership.Wife)
                text = string.Format("{0} на супругу", text);
            if (Owner.Declaration.Ownership == Ownership.Husband)
                text = string.Format("{0} на супруга", text);
            if (Owner.Declaration.Ownership == Ownership.Child)
                text = text + string.Format(" на ребенка\n({0} {1} г.р.)",
                    Owner.Declaration.Relation.Name.FirstName,
                    Owner.Declaration.Relation.BirthDay.Year);
            sign = new TextElement(string.Empty, text, string.Empty);
            sign.Brush = Brushes.Gray;
            sign.FontSize = 6;
            if (!IsLastPage)
                sign.TextAlignment = TextAlignment.Center;
            // On the last page the text is right-aligned by hand: its left edge is Right -
            // TextWidth - 10. Elsewhere it is anchored at the box centre with centred alignment.
            sign.Location = new Point(IsLastPage ? SignRect.Right - sign.TextWidth - 10 :
                    SignRect.Left + SignRect.Width / 2, SignRect.Top + 5);
            sign.Draw(dc);
            var talkerSign = new TextElement(string.Empty,
                string.Format("{0} {1} {2}", Owner.Declaration.Talker.Name.LastName,
                Owner.Declaration.Talker.Name.FirstName, Owner.Declaration.Talker.Name.Patronymic), 
                string.Empty);
            talkerSign.Brush = Brushes.Gray;
            talkerSign.FontSize = 6;
            // The talker's full name sits 4 units above the box bottom. It is right-aligned on the
            // last page and centred elsewhere by subtracting half its width.
            talkerSign.Location = new Point(IsLastPage ? SignRect.Right - talkerSign.TextWidth - 10 :
                    SignRect.Left + SignRect.Width / 2 - talkerSign.TextWidth / 2,
                    SignRect.Bottom - talkerSign.Height - 4);
            // If the full name is wider than the box on a non-last page, it becomes the last name
            // plus initials, e.g. "LastName F.P.", and is re-centred. An empty first name or
            // patronymic contributes no initial.
            if (talkerSign.TextWidth > SignRect.Width && !IsLastPage)
            {
                talkerSign.Text = string.Format("{0} {1}{2}",
                    Owner.Declaration.Talker.Name.LastName,
                    Owner.Declaration.Talker.Name.FirstName.Length > 0 ? Owner.Declaration.Talker.Name.FirstName[0] + "." : string.Empty,
                    Owner.Declaration.Talker.Name.Patronymic.Length > 0 ? Owner.Declaration.Talker.Name.Patronymic[0] + "." : string.Empty);
                talkerSign.Location = new Point(SignRect.Left + SignRect.Width / 2 - talkerSign.TextWidth / 2,
                    SignRect.Bottom - talkerSign.Height - 4);
            }
            talkerSign.Draw(dc);
            text = "Место для подписи";
            sign = new TextElement(string.Empty, text, string.Empty);
            sign.Location = new Point(SignRect.Left + SignRect.Width / 2, 
                SignRect.Top + SignRect.Height / 2 - 4);
            sign.TextAlignment = TextAlignment.Center;
            sign.FontWeight = FontWeights.Normal;
            // On the last page the placeholder is drawn in white, so it does not show on the white
            // sheet.
            sign.Brush = !IsLastPage ? SignBrush : Brushes.White;
            sign.FormattedTextSettings = new FormattedTextSettings[]
		            {
                        new FormattedTextSettings(0, text.Length, FontWeights.Normal, 8)
			            {
			                FontStyle = FontStyles.Italic
			            }
		            };
            sign.Draw(dc);
            //Печать даты печати
            var printDate = new TextElement(string.Empty, string.Format("Дата печати: {0}\nверсия СПО \"Справки БК\" 2.1.0.0",
                _printingTime.ToString("dd.MM.yyyy HH:mm:ss")), string.Empty);
            // The print-date line shares x = 600 and width 160 with the default signature box. It
            // is placed 10 units higher on the last page.
            printDate.Location = new Point(600, IsLastPage ? 1036 : 1046);
            printDate.Width = 160;
            printDate.TextAlignment = TextAlignment.Center;
            printDate.FontWeight = FontWeights.Normal;
            printDate.Brush = Brushes.Gray;
            printDate.FontSize = 6;
            printDate.Draw(dc);
            TextElement appendixSheets = null;
            // The appendix line appears only on the last page and only for a positive sheet count.
            if (IsLastPage && Owner.Declaration.SheetOfAppendixCount != null
                && Owner.Declaration.SheetOfAppendixCount > 0)
            {
                // The suffix picks the singular form when the count ends in 1 but not in 11. For
                // example, 1 and 21 give "е", while 11 and 3 give "ах".
                var appendixText = string.Format("Приложение на {0} лист{1}",
                    Owner.Declaration.SheetOfAppendixCount != null ?
                    Owner.Declaration.SheetOfAppendixCount.Value.ToString() : "___",
                    Owner.Declaration.SheetOfAppendixCount == null || 
                    (Owner.Declaration.SheetOfAppendixCount.Value % 100 != 11 &&
                    Owner.Declaration.SheetOfAppendixCount.Value % 10 == 1) ? 
                    "е" : "ах");
                appendixSheets = new TextElement(string.Empty, appendixText, string.Empty);
                appendixSheets.Location = new Point(600, printDate.Location.Y + printDate.Height);
                appendixSheets.Width = 160;
                appendixSheets.FontWeight = FontWeights.Normal;
                appendixSheets.Brush = Brushes.Gray;
                appendixSheets.FontSize = 6;
                appendixSheets.TextAlignment = TextAlignment.Center;
                appendixSheets.Draw(dc);
            }
            //Печать EAN13
            int i = 0;
            int j = 0;
            foreach (var c in EAN13BarCodes)
            {
                // Reads by index i, which walks the list in the same order as c.
                var ean = new TextElement(string.Empty, EAN13BarCodes[i].Digits, string.Empty);
                ean.Width = 160;
                ean.Brush = this.EAN13DigitsBrush;
                ean.FontSize = 5; 
                ean.Location = new Point(printDate.Location.X + 22 + 70 * j,
                    (IsLastPage && appendixSheets != null ? appendixSheets.Location.Y + appendixSheets.Height :
                    printDate.Location.Y + printDate.Height) + (i > 1 ? ean.Height + 7 : 5));
                ean.Draw(dc);
                ++i;
                ++j;
                if (j > 1)
                    j = 0;
            }
        }

        /// <summary>
        /// Печать EAN13
        /// </summary>
        /// <param name="dc">Контекст рисования</param>
        private void RenderEAN13Barcode(DrawingContext dc)
        {
            try
            {
                // Asks the barcode generator for this part and page. The last-page flag is true
                // when PageNumberAtPart equals Part.PagesCount. Both the returned array and
                // EAN13BarCodes must have at least four entries.
                var eanBarCodes = Owner.Barcode.GetEAN13BarCode(Part.PartNumber,
                    PageNumberAtPart, PageNumberAtPart == Part.PagesCount, Owner.PrintingTime);
                EAN13BarCodes[0].BarCodeData = eanBarCodes[0].BarCode;
                EAN13BarCodes[1].BarCodeData = eanBarCodes[1].BarCode;
                EAN13BarCodes[2].BarCodeData = eanBarCodes[2].BarCode;
                EAN13BarCodes[3].BarCodeData = eanBarCodes[3].BarCode;
                EAN13BarCodes[0].Digits = eanBarCodes[0].Digits;
                EAN13BarCodes[1].Digits = eanBarCodes[1].Digits;
                EAN13BarCodes[2].Digits = eanBarCodes[2].Digits;
                EAN13BarCodes[3].Digits = eanBarCodes[3].Digits;
                EAN13BarCodes[0].Draw(dc);
                EAN13BarCodes[1].Draw(dc);
                EAN13BarCodes[2].Draw(dc);
                EAN13BarCodes[3].Draw(dc);
            }
            catch (Exception exc)
            {
                // Произошла ошибка при генерации штрих-кода.
                throw new Exception(exc.Message, exc);
            }
        }
        /// <summary>
        /// Отрисовка страницы
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The sheet rectangle is in unscaled page units; the scale transform pushed below
            // stretches it.
            var rect = new Rect(0, 0, _pageSize.Width, _pageSize.Height);
            // Guidelines at x = 0.5 and just below the bottom edge make WPF snap thin lines to
            // device pixels instead of blurring them.
            var gs = new GuidelineSet();
            gs.GuidelinesX.Add(0.5);
            gs.GuidelinesY.Add((int)rect.Bottom + 0.5);
            drawingContext.PushGuidelineSet(gs);

            // Everything drawn after this point, including the barcodes and signature block, is
            // multiplied by Scale.
            drawingContext.PushTransform(new ScaleTransform(Scale, Scale));
            drawingContext.DrawRectangle(Brushes.White, null, rect);
            
            //Печать всех объектов
            foreach (var e in Elements)
                e.Draw(drawingContext);

            //Создание и приготовление штрих-кодов      
            //Первый лист слева внизу
            QRBarCodes.Clear();
            // Part 0 gets three codes built from its first XML page: one at the top right and two
            // at the lower left. The total page count is cast to byte, which keeps only its low 8
            // bits; for example, 300 becomes 44.
            if (PartNumber == 0)
            {
                var firstPageQRCodes = Owner.Barcode.GetFirstPageQRCodes(Part.XmlPages[0].InnerXml,
                    (byte)Owner.PagesCount, Owner.PrintingTime, Part.ReserveData);
                var code = new QRBarcodeElement();
                code.BarCodeData = firstPageQRCodes[0];
                code.Location = new Point(578, 38);
                QRBarCodes.Add(code);
                var first = new QRBarcodeElement();
                first.Location = new Point(Padding.Left, 863);
                first.BarCodeData = firstPageQRCodes[1];
                QRBarCodes.Add(first);
                var second = new QRBarcodeElement();
                second.Location = new Point(Padding.Left + 200, 863);
                second.BarCodeData = firstPageQRCodes[2];
                QRBarCodes.Add(second);

            }
            //Не первый лист слева внизу
            else
            {
                // PageNumberAtPart is 1-based here, so page 1 reads XmlPages[0]. These parts get
                // two codes, placed higher at y = 745.
                var data = Owner.Barcode.GenerateBottomQRCodes(Part.XmlPages[PageNumberAtPart - 1].InnerXml,
                    PartNumber, PageNumberAtPart, Part.PagesCount, Owner.PagesCount, Owner.PrintingTime,
                    Part.ReserveData);
                var first = new QRBarcodeElement();
                var second = new QRBarcodeElement();
                first.BarCodeData = data[0];
                second.BarCodeData = data[1];
                first.Location = new Point(Padding.Left, 745);
                second.Location = new Point(Padding.Left + 200, 745);
                QRBarCodes.Add(first);
                QRBarCodes.Add(second);
            }
            if (QRBarCodes != null)
                foreach (var e in QRBarCodes)
                    e.Draw(drawingContext);

            // The continuation note is shown only while the part has further XML pages. With 3
            // pages it appears on pages 1 and 2 but not on page 3. It is right-aligned 38 units
            // from the page's right edge.
            if (Part.PagesCount > 1 && PageNumberAtPart < Part.XmlPages.Count)
            {
                var nextPageMessage = new TextElement(string.Empty, "Продолжение на\nследующей странице",
                    string.Empty);
                nextPageMessage.Location = new Point(PageSize.Width - 38 - nextPageMessage.TextWidth, 745);
                var italic = new FormattedTextSettings(0, nextPageMessage.Text.Length, FontWeights.Normal, 10);
                italic.FontStyle = FontStyles.Italic;
                nextPageMessage.FormattedTextSettings = new FormattedTextSettings[] { italic };
                nextPageMessage.Draw(drawingContext);
            }
            if (Notes != null && Notes.Count > 0)
            {
                // The notes are drawn from a reversed copy, so the Notes list itself keeps its
                // order.
                var notesList = Notes.ToList();
                notesList.Reverse();
                foreach (var n in notesList)
                    n.Draw(drawingContext);
                // The 200-wide separator sits 38 + total note height + 5 above the page bottom.
                // For a height of 1000 and notes of 20 and 30, that is y = 1000 - 38 - 50 - 5 =
                // 907.
                drawingContext.DrawLine(ReportPen,
                    new Point(_padding.Left, _pageSize.Height - 38 - notesList.Sum(x => x.NoteHeight) - 5),
                    new Point(_padding.Left + 200, _pageSize.Height - 38 - notesList.Sum(x => x.NoteHeight) - 5));
            }
            // The EAN13 step must come before RenderSign, because it fills the Digits that
            // RenderSign prints beneath the date.
            RenderEAN13Barcode(drawingContext);
            RenderSign(drawingContext);
            RenderPageNumber(drawingContext);
        }

        /// <summary>
        /// Печать номера страницы (снизу по центру)
        /// </summary>
        /// <param name="drawingContext"></param>
        private void RenderPageNumber(DrawingContext drawingContext)
        {
            // The page number is printed at the horizontal middle, 35 units above the bottom, in
            // PageNumberBrush.
            new TextElement(string.Empty, PageNumber.ToString(), string.Empty)
            {
                Location = new Point(PageSize.Width / 2, PageSize.Height - 35),
                FontWeight = FontWeights.Normal,
                Brush = PageNumberBrush
            }.Draw(drawingContext);
        }

        /// <summary>
        /// Only the barcode lists and Scale are initialised here. Elements, Notes, Owner and Part
        /// remain unset until assigned, and OnRender uses them without checks.
        /// </summary>
        internal PageVisual(Size pageSize, Thickness padding, Typeface typeFace, double fontSize,
            DateTime printingTime)
        {
            _pageSize = pageSize;
            _padding = padding;
            _typeFace = typeFace;
            _printingTime = printingTime;
            FontSize = fontSize;
            EAN13BarCodes = new List<EAN13BarcodeElement>();
            QRBarCodes = new List<QRBarcodeElement>();
            Scale = 1;
        }

        /// <summary>
        /// The lists are new, but they share the same element objects, so moving an element on one
        /// page moves it on the copy too. Owner is duplicated through its own Clone, while Part and
        /// the brushes are shared.
        /// </summary>
        public object Clone()
        {
            //Создает копию листа справки (страницы)
            var cloneObject = new PageVisual(this.PageSize, this.Padding, this.Typeface, this.FontSize, _printingTime);
            cloneObject.Notes = this.Notes.ToList();
            cloneObject.Elements = this.Elements.ToList();
            cloneObject.Scale = this.Scale;
            cloneObject.PageNumber = this.PageNumber;
            cloneObject.PartNumber = this.PartNumber;
            cloneObject.IsLastPage = this.IsLastPage;
            cloneObject.EAN13BarCodes = new List<EAN13BarcodeElement>();
            cloneObject.EAN13BarCodes.AddRange(this.EAN13BarCodes);
            cloneObject.QRBarCodes = new List<QRBarcodeElement>();
            cloneObject.QRBarCodes.AddRange(QRBarCodes);
            cloneObject.Owner = (DeclarationInitializer)Owner.Clone();
            cloneObject.Part = Part;
            cloneObject.PageNumberAtPart = PageNumberAtPart;
            cloneObject.BoxBrush = BoxBrush;
            cloneObject.SignBrush = SignBrush;
            cloneObject.PageNumberBrush = PageNumberBrush;
            cloneObject.EAN13DigitsBrush = EAN13DigitsBrush;
            return cloneObject;
        }
    }
}
