/*
 * Lays out subsection 6.1, real estate in use, as a table page with an XML fragment built
 * alongside it. CreatePage builds the first page with InitNewPage and passes the
 * RealAssetObligation list to the base AddContentToTable. CreateDataRow and GetXmlNode are the
 * overrides that turn one item into a table row and into its XML node. Unless a page break was
 * flagged, the section tag is then closed and the page goes on through OnPageCreated. InitNewPage
 * draws the section 6 heading only on a first page; continuation pages get the subtitle with
 * "(продолжение)" and a table placed higher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using ZendaRen.SpravkaBK.Contracts;

namespace ZendaRen.SpravkaBK.Reporting
{
    [Serializable]
    public class RealAssetObligationPartFactory : PageFactoryGeneric<RealAssetObligationDto>
    {
        /// <summary>
        /// Возвращает номер раздела.
        /// </summary>
        public override int PartNumber
        {
            get
            {
                // Differs from ActualPartNumber: the number returned here is 8, while the printed
                // subsection number is "6.1".
                return 8;
            }
        }

        /// <summary>
        /// Возвращает название раздела.
        /// </summary>
        public override string Description
        {
            get
            {
                return "НедвижимоеИмуществоВПользовании";
            }
        }

        /// <summary>
        /// Возвращает фактический номер раздела.
        /// </summary>
        public override string ActualPartNumber
        {
            get
            {
                return "6.1";
            }
        }

        /// <summary>
        /// Возвращает флаг, определяющий необходимость вывода пустой строки.
        /// </summary>
        protected override bool NeedPrintEmptyRow
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="pageSize">Размер страницы</param>
        /// <param name="padding">Отступ таблицы от краёв страницы</param>
        /// <param name="startPage">Начальный номер страницы</param>
        /// <param name="bs">Экземпляр класса штрих-кодирования сведений о доходах</param>
        public RealAssetObligationPartFactory(Size pageSize, Thickness padding, int startPage,BarcodeService bs)
            : base(pageSize, padding, startPage, bs)
        {
        }

        /// <summary>
        /// A first page (isNextPage false) puts the section 6 heading at y = 78 with the 6.1
        /// subtitle directly under it and starts the table at y = 124. A continuation page puts
        /// only the subtitle at y = 78 and the table at y = 106.
        /// </summary>
        protected override PageVisual InitNewPage(bool isNextPage, int pageNumber)
        {
            //Размещение на странице PageVisual списка элементов (Текста, Таблицы и др.) в соответствии с текущей вёрсткой
            PageVisual result = base.InitNewPage(isNextPage, pageNumber);
            TextElement titleFirst = null;
            if (!isNextPage)
            {
                //Заголовок раздела 6
                titleFirst = new TextElement(
                    string.Empty,
                    "Раздел 6. Сведения об обязательствах имущественного характера",
                    string.Empty)
                    {
                        FontSize = 12,
                        FontWeight = FontWeights.Bold
                    };
                titleFirst.Location = new Point(PageSize.Width/2 - titleFirst.TextWidth/2, 78);
                titleFirst.Width = titleFirst.TextWidth;
                result.Elements.Add(titleFirst);
            }
            //Подзаголовок раздела 6.1
            TextElement titleSecond = new TextElement(
                    string.Empty,
                    string.Format("6.1. Объекты недвижимого имущества, находящиеся в пользовании{0}", isNextPage ? " (продолжение)" : string.Empty),
                    string.Empty)
                    {
                        FontSize = 12,
                        FontWeight = FontWeights.Bold
                    };
            // titleFirst is created only on a first page, so its TextHeight is read only when
            // isNextPage is false.
            titleSecond.Location = new Point(PageSize.Width / 2 - titleSecond.TextWidth / 2, !isNextPage ? titleFirst.TextHeight + 78 : 78);
            titleSecond.Width = titleSecond.TextWidth;
            result.Elements.Add(titleSecond);

            //Содержимое раздела: Таблица с объектами недвижимого имущества
            TableElement realAssetTable = new TableElement(PageSize.Width - Padding.Left - Padding.Right);
            realAssetTable.Location = new Point(87, !isNextPage ? 124: 106);
            // Column widths 35 + 110 + 120 + 134 + 181 + 80 = 660, the same total as the section 1
            // and 3.1 tables.
            realAssetTable.AddColumn(new TableColumn("№\nп/п", 35));
            realAssetTable.AddColumn(new TableColumn("Вид\nимущества", 110));
            realAssetTable.AddColumn(new TableColumn("Вид и сроки\nпользования", 120));
            realAssetTable.AddColumn(new TableColumn("Основание\nпользования", 134));
            realAssetTable.AddColumn(new TableColumn("Местонахождение (адрес)", 181));
            realAssetTable.AddColumn(new TableColumn("Площадь\n(кв.м)", 80));
            //колонки с номерами
            realAssetTable.AddCell(1, 0, "1", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 1, "2", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 2, "3", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 3, "4", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 4, "5", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 5, "6", TextAlignment.Center, FontWeights.Normal, false);
            // Unlike sections 1 and 3.1, no reserve is subtracted: the row limit is the whole
            // space from the table's bottom down to y = 720.
            realAssetTable.MaxRowHeigth = 720 - (realAssetTable.Location.Y + realAssetTable.Height);
            result.Elements.Add(realAssetTable);

            //Аннотация к разделу 6.1
            NoteElement note = new NoteElement(titleSecond, result);
			// Footnote 1 attaches to the subtitle and footnotes 2–4 to the header texts of columns
			// 1–3. Each lookup needs row 0 to have a cell in that column, since .Text on a missing
			// cell throws.
			note.Index = 1;
			note.Note = "Указываются по состоянию на отчётную дату";
            result.Notes.Add(note);
            note = new NoteElement(
                realAssetTable.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 1).Text, result);
			note.Index = 2;
            note.Note = "Указывается вид недвижимого имущества (земельный участок, жилой дом, дача и другие)";
            result.Notes.Add(note);
            note = new NoteElement(
                realAssetTable.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 2).Text, result);
			note.Index = 3;
            note.Note = "Указываются вид пользования (аренда, безвозмездное пользование и другие) и сроки пользования";
            result.Notes.Add(note);
            note = new NoteElement(
                realAssetTable.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 3).Text, result);
			note.Index = 4;
            note.Note = "Указываются основание пользования (договор, фактическое предоставление и другие), а также реквизиты (дата, номер) соответствующего договора или акта";
            result.Notes.Add(note);
            return result;
        }

        /// <summary>
        /// Возвращает узел xml с информацией об активах
        /// </summary>
        /// <param name="value">Экземпляр класса RealAssetObligation, содержащий информацию об объекте</param>
        /// <returns>Узел xml с информацией об объекте</returns>
        protected override XmlNode GetXmlNode(object value)
        {
            // Returns the Пользование element at the item's 1-based position in
            // PageData.RealAssetObligation. If the item is not in the list, the position is 0 and
            // the result is null.
            RealAssetObligation asset = (RealAssetObligation)value;

            int index = PageData.RealAssetObligation.IndexOf(asset) + 1;
            return this.Xml.SelectSingleNode(String.Format("//Пользование[position()={0}]", index));
        }

        /// <summary>
        /// Добавляет в таблицу строку с данными актива
        /// </summary>
        /// <param name="asset">Экземпляр класса актива</param>
        /// <param name="row">Номер строки</param>
        /// <param name="index">Индекс для нумерации объектов</param>
        /// <param name="table">таблица, в которую добавляются данные</param>
        protected override void CreateDataRow(object asset, int row, int index, TableElement table)
        {
            RealAssetObligation obligation = (RealAssetObligation)asset;
            // Every cell is bold, and column 0 prints index with no offset, so the caller's index
            // is the printed number.
            table.AddCell(row, 0, index.ToString(), TextAlignment.Center, FontWeights.Bold, false);
            table.AddCell(row, 1, obligation.RealAsset.Description, TextAlignment.Left, FontWeights.Bold, false);
            table.AddCell(row, 2, obligation.TypeAndPeriod, TextAlignment.Left, FontWeights.Bold, false);
            table.AddCell(row, 3, obligation.Grounds, TextAlignment.Left, FontWeights.Bold, false);
            table.AddCell(row, 4, obligation.RealAsset.Address, TextAlignment.Left, FontWeights.Bold, false);
            double area = 0;
            // TryParse uses the current culture. Text that fails to parse, or parses to 0, is
            // shown unchanged and left-aligned; anything else is shown with one decimal and
            // right-aligned. Example with "." as separator: "52.34" shows as 52.3, while "0" and
            // "n/a" stay as typed.
            double.TryParse(obligation.RealAsset.Area, out area);
            table.AddCell(row, 5, area == 0 ? obligation.RealAsset.Area : string.Format("{0:F1}", area), area == 0 ? TextAlignment.Left : TextAlignment.Right, FontWeights.Bold, false);
        }
        
        protected override void CreatePage()
        {
            // Nothing is produced when PageData or its RealAssetObligation list is null. An empty
            // list still reaches InitNewPage and AddContentToTable.
            if (PageData != null && PageData.RealAssetObligation != null)
            {
                PageVisual pageContent = InitNewPage(false, StartPage);
                // pageContent is passed by ref so AddContentToTable can hand back a different page
                // object; the closing steps below act on whatever page it leaves.
                AddContentToTable(PageData.RealAssetObligation, ref pageContent);

                // When _pageBreak is set, the closing tag and OnPageCreated are skipped here. Only
                // the section tag is closed; this class opens and closes no <Страница> wrapper.
                if (!_pageBreak)
                {
                    //добавление закрывающего тега раздела в xml
                    _xml += string.Format("</{0}>", Description);
                    OnPageCreated(pageContent, _xml);
                }
            }
        }
    }
}
