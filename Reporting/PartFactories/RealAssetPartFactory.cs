/*
 * Lays out subsection 3.1, owned real estate, as a table grouped by asset type, with an XML
 * fragment built alongside it. CreatePage sets _type to ground plots, houses, flats, garages and
 * other property in turn and passes each filtered list to the base AddContentToTable on the same
 * page. CreateSubHeaderRow reads _type to draw the numbered group heading, and CreateDataRow draws
 * each asset beneath it as "n) description". After the ground-plot group a footnote is hung on the
 * table. Once every group is done, the section tag is closed and the page goes to OnPageCreated,
 * unless a page break was flagged.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using ZendaRen.SpravkaBK.Contracts;

namespace ZendaRen.SpravkaBK.Reporting
{
    [Serializable]
    public class RealAssetPartFactory : PageFactoryGeneric<RealAssetDto>
    {
        /// <summary>
        /// Asset type of the group being added. It must be set before each AddContentToTable call,
        /// because CreateSubHeaderRow reads it to number and label the group row.
        /// </summary>
        private RealAssetTypes _type;

        /// <summary>
        /// Возвращает номер раздела.
        /// </summary>
        public override int PartNumber
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Возвращает фактический номер раздела, используется для вывода стречки.
        /// </summary>
        public override string ActualPartNumber
        {
            get
            {
                return "3.1";
            }
        }

        /// <summary>
        /// Возвращает название раздела.
        /// </summary>
        public override string Description
        {
            get
            {
                return "НедвижимоеИмущество";
            }
        }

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
        /// <param name="bs">Экземпляр класса штрих-кодирования сведений о недвижимости</param>
        public RealAssetPartFactory(Size pageSize, Thickness padding, int startPage, BarcodeService bs)
            : base(pageSize, padding, startPage, bs)
        {
        }

        /// <summary>
        /// As in subsection 6.1, a first page stacks the section 3 heading and the 3.1 subtitle and
        /// starts the table at y = 124. A continuation page shows only the subtitle with
        /// "(продолжение)" and starts the table at y = 106.
        /// </summary>
        protected override PageVisual InitNewPage(bool isNextPage, int pageNumber)
        {
            //Размещение на странице PageVisual списка элементов (Текста, Таблицы и др.) в соответствии с текущей вёрсткой
            PageVisual result = base.InitNewPage(isNextPage, pageNumber);
            TextElement titleFirst = null;
            if (!isNextPage)
            {
                //Заголовок раздела 3
                titleFirst = new TextElement(
                    string.Empty,
                    "Раздел 3. Сведения об имуществе",
                    string.Empty)
                    {
                        FontSize = 12,
                        FontWeight = FontWeights.Bold
                    };
                titleFirst.Location = new Point(PageSize.Width/2 - titleFirst.TextWidth/2, 78);
                titleFirst.Width = titleFirst.TextWidth;
                result.Elements.Add(titleFirst);
            }
            //Подзаголовок раздела 3.1
            TextElement titleSecond = new TextElement(
                    string.Empty,
                    string.Format("3.1. Недвижимое имущество{0}", isNextPage ? " (продолжение)" : string.Empty),
                    string.Empty)
                    {
                        FontSize = 12,
                        FontWeight = FontWeights.Bold
                    };
            // On a first page the subtitle sits below the main heading, offset by the heading's
            // height. titleFirst is null on continuation pages and is not read there.
            titleSecond.Location = new Point(PageSize.Width / 2 - titleSecond.TextWidth / 2, !isNextPage ? titleFirst.TextHeight + 78 : 78);
            titleSecond.Width = titleSecond.TextWidth;
            result.Elements.Add(titleSecond);

            //Содержимое раздела: Таблица с объектами недвижимого имущества
            TableElement realAssetTable = new TableElement(PageSize.Width - Padding.Left - Padding.Right);
            realAssetTable.Location = new Point(87, !isNextPage ? 124: 106);
            // Column widths 35 + 133 + 130 + 135 + 75 + 152 = 660.
            realAssetTable.AddColumn(new TableColumn("№\nп/п", 35));
            realAssetTable.AddColumn(new TableColumn("Вид и\nнаименование\nимущества", 133));
            realAssetTable.AddColumn(new TableColumn("Вид\nсобственности", 130));
            realAssetTable.AddColumn(new TableColumn("Местонахождение\n(Адрес)", 135));
            realAssetTable.AddColumn(new TableColumn("Площадь\n(кв.м)", 75));
            realAssetTable.AddColumn(new TableColumn("Основание\nприобретения и\nисточник средств", 152));
            //колонки с номерами
            realAssetTable.AddCell(1, 0, "1", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 1, "2", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 2, "3", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 3, "4", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 4, "5", TextAlignment.Center, FontWeights.Normal, false);
            realAssetTable.AddCell(1, 5, "6", TextAlignment.Center, FontWeights.Normal, false);
            // The row height limit keeps a 50-unit reserve between the table's current bottom and
            // y = 720.
            realAssetTable.MaxRowHeigth = 720 - (realAssetTable.Location.Y + realAssetTable.Height + 50);
            // Set on first and continuation pages alike.
            realAssetTable.FirstDataRowNumber = 4;
            result.Elements.Add(realAssetTable);

            //Аннотация к разделу 3.1
            NoteElement note = new NoteElement(
                realAssetTable.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 2).Text, result);
			note.Index = 1;
            note.Note = "Указывается вид собственности (индивидуальная, долевая, общая); для совместной собственности указываются иные лица (Ф.И.О. или наименование), в собственности которых находится имущество; для долевой собственности указывается доля лица, сведения об имуществе которого представляются";
            result.Notes.Add(note);
            note = new NoteElement(
                realAssetTable.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 5).Text, result);
			note.Index = 2;
            note.Note = "Указываются наименование и реквизиты документа, являющегося законным основанием для возникновения права собственности, а также " +
                    "в случаях, предусмотренных частью 1 статьи 4 Федерального закона от 7 мая 2013 г. N 79-ФЗ \"О запрете отдельным категориям лиц " +
                    "открывать и иметь счета (вклады), хранить наличные денежные средства и ценности в иностранных банках, расположенных за пределами " +
                    "территории Российской Федерации, владеть и (или) пользоваться иностранными финансовыми инструментами\", источник получения средств, " +
                    "за счёт которых приобретено имущество";
            result.Notes.Add(note);
            return result;
        }

        /// <summary>
        /// Добавляет строку с типом актива
        /// </summary>
        /// <param name="table">Таблица, где будет добавлена строка</param>
        protected override void CreateSubHeaderRow(object content, TableElement table)
        {
            // New rows go below the highest row index among existing cells. Max throws on a table
            // with no cells, so the header cells must already be present.
            var lastRow = table.Cells.Max(x => x.Row);
            
            // The group number is the enum value plus one, and the label comes from
            // GetPrintableDescription with a trailing colon. The other four cells are blank, so
            // every column has a cell on this row.
            table.AddCell(lastRow + 1, 0, ((int)_type + 1).ToString(), TextAlignment.Center, FontWeights.Bold, false);
            table.AddCell(lastRow + 1, 1, string.Format("{0}:", GetPrintableDescription(_type)), TextAlignment.Left, FontWeights.Normal, false);
            table.AddCell(lastRow + 1, 2, string.Empty, TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(lastRow + 1, 3, string.Empty, TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(lastRow + 1, 4, string.Empty, TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(lastRow + 1, 5, string.Empty, TextAlignment.Center, FontWeights.Normal, false);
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
            RealAsset realAsset = (RealAsset)asset;
            // Column 0 stays blank because the group number is on the sub-header row. The index is
            // printed as "index) " before the description in column 1.
            table.AddCell(row, 0, string.Empty, TextAlignment.Left, FontWeights.Bold, true);
            table.AddCell(row, 1, string.Format("{0}) {1}", index, realAsset.Description), TextAlignment.Left, FontWeights.Bold, false);
            table.AddCell(row, 2, realAsset.FormOfOwnership, TextAlignment.Left, FontWeights.Bold, false);
            table.AddCell(row, 3, realAsset.Address, TextAlignment.Left, FontWeights.Bold, false);
            double area = 0;
            double fontSize = 10;
            // Area text that does not parse is shown unchanged at font size 6. Parsed values,
            // including 0, are shown with one decimal at size 10, so fontSize == 10 then serves as
            // the "parsed" flag. Example with a "." culture: "120" becomes 120.0, while text with
            // words stays as typed in small print.
            if (!double.TryParse(realAsset.Area, out area))
            {
                fontSize = 6;
            }
            table.AddCell(row, 4, fontSize == 10 ? string.Format("{0:F1}", area) : realAsset.Area, TextAlignment.Left, FontWeights.Bold, fontSize, false);
            table.AddCell(row, 5, realAsset.Ground, TextAlignment.Left, FontWeights.Bold, false);
        }

        protected override void CreateEmptyRow(TableElement table)
        {
            // Adds one row below the current last row, with the EmptyRow text in column 1 and
            // blanks elsewhere. Only column 0 gets the true flag, as in CreateDataRow.
            var lastRow = table.Cells.Max(x => x.Row) + 1;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                table.AddCell(lastRow, i, i == 1 ? EmptyRow : string.Empty, TextAlignment.Left, FontWeights.Normal, i == 0 );
            }
        }

        /// <summary>
        /// Возвращает узел xml с информацией об активах
        /// </summary>
        /// <param name="value">Экземпляр класса RealAsset, содержащий информацию об объекте</param>
        /// <returns>Узел xml с информацией об объекте</returns>
        protected override XmlNode GetXmlNode(object value)
        {
            // Returns the Собственность element at the asset's 1-based position in the full
            // PageData.RealAsset list, not in the per-type list passed to AddContentToTable. An
            // asset not in the list yields position 0 and a null result.
            RealAsset asset = (RealAsset)value;

            int index = PageData.RealAsset.IndexOf(asset) + 1;
            return this.Xml.SelectSingleNode(String.Format("//Собственность[position()={0}]", index));
        }
        
        protected override void CreatePage()
        {
            // Nothing is produced when PageData or its RealAsset list is null.
            if (PageData != null && PageData.RealAsset != null)
            {
                PageVisual pageContent = InitNewPage(false, StartPage);

                //Для каждого типа активов добавляем соответствующую строчку заголовка и перечисляем все активы этого типа
                _type = RealAssetTypes.GroundArea;
                // The lambda reads the _type field when Where runs, and ToList() runs it at once,
                // so each list is fixed to the type set just before it.
                AddContentToTable(PageData.RealAsset.Where(x => x.Type == _type).ToList(), ref pageContent);
                var lastTable = pageContent.Elements.OfType<TableElement>().ToList()[0]; // таблицу сразу сохранять не нужно, т.к после CreatePagePage она может обновится из-за того, что данные не поместились
                // AddNoteForGroundArea looks at the first table on pageContent after the
                // ground-plot pass. Because pageContent is passed by ref, that is the page
                // AddContentToTable left in place.
                AddNoteForGroundArea(lastTable, pageContent);
                _type = RealAssetTypes.House;
                AddContentToTable(PageData.RealAsset.Where(x => x.Type == _type).ToList(), ref pageContent);

                _type = RealAssetTypes.Flat;
                AddContentToTable(PageData.RealAsset.Where(x => x.Type == _type).ToList(), ref pageContent);

                _type = RealAssetTypes.Garage;
                AddContentToTable(PageData.RealAsset.Where(x => x.Type == _type).ToList(), ref pageContent);
                _type = RealAssetTypes.Other;
                AddContentToTable(PageData.RealAsset.Where(x => x.Type == _type).ToList(), ref pageContent);

                // If _pageBreak is still set after the last group, neither the closing tag nor
                // OnPageCreated runs here.
                if (!_pageBreak)
                {
                    //добавление закрывающего тега раздела в xml
                    _xml += string.Format("</{0}>", Description);
                    OnPageCreated(pageContent, _xml);
                }
            }
        }

        protected override string GetPrintableDescription<U>(U value)
        {
            base.GetPrintableDescription(value);
            // Converts the generic value to int through IConvertible and compares it with each
            // RealAssetTypes value. Any value matching none of the first four, Other included,
            // gets the "other real estate" label. The ground-plot label holds a line break, so it
            // prints on two lines.
            int intVal = ((IConvertible)value).ToInt32(CultureInfo.CurrentCulture.NumberFormat);
            if (intVal == (int)RealAssetTypes.GroundArea)
            {
                return "Земельные\nучастки";
            }

            if (intVal == (int)RealAssetTypes.House)
            {
                return "Жилые дома, дачи";
            }

            if (intVal == (int)RealAssetTypes.Flat)
            {
                return "Квартиры";
            }

            if (intVal == (int)RealAssetTypes.Garage)
            {
                return "Гаражи";
            }

            return "Иное недвижимое имущество";
        }

        private void AddNoteForGroundArea(TableElement table, PageVisual page)
        {
            // Footnote 3 attaches to the text of the cell at row 2, column 1, the first row below
            // the header and column-number rows. If no cell is there, .Text throws.
            var note = new NoteElement(table.Cells.FirstOrDefault(x => x.Row == 2 && x.Column == 1).Text, page);
                note.Index = 3;
                note.Note = "Указывается вид земельного участка (пая, доли): под индивидуальное жилищное строительство, дачный, садовый, приусадебный, огородный и другие";
                page.Notes.Add(note);
        }
    }
}
