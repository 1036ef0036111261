/*
 * Lays out section 1 (income) as one or more pages, each holding a table of income sources and an
 * XML fragment checked against the page's bottom QR codes. CreatePage() resets the counters and
 * calls CreatePage(int) until _startIndex reaches the end of the source list. Each call gets the
 * page frame from InitNewPage, fills rows from _startIndex onward, and after every row checks both
 * QR capacity and page height. When either limit is hit, the last row is removed and
 * PreparePageData closes the XML and drops the last source node. _startIndex then stays on that
 * source, so the next page starts with it. _xml, _startIndex, _currentOtherNumber and _pageBreak
 * carry state from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using System.Xml.XPath;
using ZendaRen.SpravkaBK.Contracts;

namespace ZendaRen.SpravkaBK.Reporting
{
    [Serializable]
    public class ProfitPartFactory : PageFactoryGeneric<ProfitDto>
    {
        /// <summary>
        /// Index in PageData.Profit.Source of the first source for the next page. It is set to
        /// Source.Count once the last source has been placed, which ends the while loop in
        /// CreatePage().
        /// </summary>
        private int _startIndex;
        /// <summary>
        /// Number printed on the "other income" sub-header row. It is computed once in CreatePage()
        /// as the count of principal sources plus one.
        /// </summary>
        private int _currentNumber;
        /// <summary>
        /// Running 1-based number printed as "N) " before each non-principal source. It is stepped
        /// back whenever a row is withdrawn, so the next page reuses the number.
        /// </summary>
        private int _currentOtherNumber;
        private PageVisual _page;


        /// <summary>
        /// Возвращает номер раздела.
        /// </summary>
        public override int PartNumber
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Возвращает фактический номер раздела, используется для вывода стречки.
        /// </summary>
        public override string ActualPartNumber
        {
            get
            {
                return "1";
            }
        }
        /// <summary>
        /// Возвращает название раздела.
        /// </summary>
        public override string Description
        {
            get
            {
                return "Доходы";
            }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="pageSize">Размер страницы</param>
        /// <param name="padding">Отступ таблицы от краёв страницы</param>
        /// <param name="startPage">Начальный номер страницы</param>
        /// <param name="bs">Экземпляр класса штрих-кодирования сведений о доходах</param>
        public ProfitPartFactory(Size pageSize, Thickness padding, int startPage, BarcodeService bs)
            : base(pageSize, padding, 2, bs)
        {
            // The base gets a fixed start page of 2. InitNewPage and PreparePageData treat that
            // page number as the section's first page. XmlPages starts empty.
            XmlPages = new List<XmlDocument>();
        }

        /// <summary>
        /// On page 2 the XML opens with a &lt;Страница&gt; element carrying the escaped printer
        /// name before the section tag; other pages open only the section tag. The tag stays open
        /// so source nodes can be appended, and it is closed later by PreparePageData or by the end
        /// of CreatePage(int).
        /// </summary>
        protected override PageVisual InitNewPage(bool isNextPage, int pageNumber)
        {
            //Размещение на странице PageVisual списка элементов (Текста, Таблицы и др.) в соответствии с текущей вёрсткой
            PageVisual result = base.InitNewPage(isNextPage, pageNumber);

            if (pageNumber == 2)
            {
                _xml = string.Format("<Страница>" +
                                     "<СлужебнаяИнформация>" +
                                     "<НазваниеПринтера>{0}</НазваниеПринтера>" +
                                     "</СлужебнаяИнформация>" +
                                     "<{1}",
                                     System.Security.SecurityElement.Escape(PageData.PrinterName), Description);
                // Ends the opening section tag, adding ПечататьДополнительныеРеквизиты="1" when
                // PageData.PrintAddress is set. The else branch applies the same attribute rule.
                _xml += String.Format("{0}>", PageData.PrintAddress ? " ПечататьДополнительныеРеквизиты=\"1\"" : String.Empty);
            }
            else
            {
                _xml = String.Format("<{0}{1}>", Description, PageData.PrintAddress ? " ПечататьДополнительныеРеквизиты=\"1\"" : String.Empty);
            }
            //Заголовок раздела 1
            TextElement title = new TextElement(
                string.Empty,
                string.Format("Раздел 1. Сведения о доходах{0}", result.PageNumber > 2 ? " (продолжение)" : string.Empty),
                string.Empty)
                {
                    FontSize = 12
                };
            // Centres the title horizontally from its measured width. The text gains "
            // (продолжение)" on every page numbered above 2.
            title.Location = new Point(PageSize.Width/2 - title.TextWidth/2, 78);
            title.TextAlignment = TextAlignment.Left;
            title.FontWeight = FontWeights.Bold;
            title.Width = title.TextWidth;
            FormattedTextSettings formattedTextSettings = new FormattedTextSettings(0, title.Text.Length, FontWeights.Bold, 12);
            title.FormattedTextSettings = new FormattedTextSettings[] { formattedTextSettings };

            //Содержимое раздела: Таблица с видами доходов
            result.Elements.Add(title);
            // Column widths 35 + 455 + 170 = 660. Row 0 is the header and row 1 holds the column
            // numbers, so data rows begin at row 2.
            TableElement infoIncomeTable = new TableElement(PageSize.Width - Padding.Left - Padding.Right);
            infoIncomeTable.Location = new Point(87, 106);
            infoIncomeTable.AddColumn(new TableColumn("№\nп/п", 35));
            infoIncomeTable.AddColumn(new TableColumn("Вид дохода", 455));
            infoIncomeTable.AddColumn(new TableColumn("Величина дохода (руб.)", 170));
            //колонки с номерами
            infoIncomeTable.AddCell(1, 0, "1", TextAlignment.Center, FontWeights.Normal, false);
            infoIncomeTable.AddCell(1, 1, "2", TextAlignment.Center, FontWeights.Normal, false);
            infoIncomeTable.AddCell(1, 2, "3", TextAlignment.Center, FontWeights.Normal, false);
            // Caps a single row's height at the space left above y = 720 once the table's current
            // bottom and a 31-unit reserve are taken off.
            infoIncomeTable.MaxRowHeigth = 720 - (infoIncomeTable.Location.Y + infoIncomeTable.Height + 31);
            if (pageNumber > 1)
            {
                infoIncomeTable.FirstDataRowNumber = 4;
            }
            result.Elements.Add(infoIncomeTable);

            return result;
        }

        /// <summary>
        /// Возвращает узел xml со сведениями об источнике дохода
        /// </summary>
        /// <param name="value">Экземпляр класса ProfitSource</param>
        /// <returns>Узел xml со сведениями о доходах гражданина</returns>
        protected override XmlNode GetXmlNode(object value)
        {
            // Maps the source to its 1-based position in the source list and selects the Доход
            // element at that position in Xml. A source absent from the list gives position 0,
            // which matches nothing, so null comes back and CreatePage(int) appends no XML.
            // position() counts within each parent, so list order and element order line up only
            // when all Доход elements share one parent.
            ProfitSource source = (ProfitSource) value;

            int index = PageData.Profit.Source.IndexOf(source) + 1;
            return this.Xml.SelectSingleNode(String.Format("//Доход[position()={0}]", index));
        }

        /// <summary>
        /// Добавляет в таблицу строку с источником дохода
        /// </summary>
        /// <param name="asset">Экземпляр класса доходов гражданина</param>
        /// <param name="row">Номер строки</param>
        /// <param name="table">таблица, в которую добавляются данные</param>
        protected override void CreateDataRow(object asset, int row, int index, TableElement table)
        {
            ProfitSource source = (ProfitSource)asset;
            // Rows with a positive amount are bold; zero or negative amounts stay normal weight.
            FontWeight weight = (source.Value > 0) ? FontWeights.Bold : FontWeights.Normal;
            // Principal sources are numbered index + 1, turning the 0-based list index into a
            // 1-based number. Non-principal sources leave this cell empty and are numbered in the
            // name column instead.
            table.AddCell(row, 0, source.IsPrincipalSource ? (index + 1).ToString() : string.Empty, TextAlignment.Center, weight, !source.IsPrincipalSource);
            // The full Name is printed when addresses are requested, for principal sources, or
            // when ShortName is empty; otherwise ShortName is printed. Non-principal sources get
            // the current "N) " prefix.
            table.AddCell(row, 1, string.Format("{0}{1}",
                                                !source.IsPrincipalSource ? _currentOtherNumber.ToString() + ") " : string.Empty,
                                                PageData.PrintAddress || source.IsPrincipalSource || source.ShortName == string.Empty
                                                ? source.Name
                                                : source.ShortName), TextAlignment.Left, weight, false);
            // The spaces in the format are literal gaps between digit groups, and the "0.00" tail
            // always gives two decimals.
            table.AddCell(row, 2, source.Value.ToString("### ### ### ##0.00"), TextAlignment.Right, weight, false);
        }

        /// <summary>
        /// Добавляет строку с сообщением о наличии или отсутствии иных доходов.
        /// </summary>
        /// <param name="table">Таблица, где будет добавлена строка</param>
        protected override void CreateSubHeaderRow(Object type, TableElement table)
        {
            // The "other income" line goes one row past RowCount and is numbered _currentNumber.
            int row = table.RowCount + 1;
            table.AddCell(row, 0, _currentNumber.ToString(), TextAlignment.Center, PageData.Profit.IsOtherSources ? FontWeights.Bold : FontWeights.Normal, false);
            table.AddCell(row, 1, "Иные доходы (указать вид дохода):", TextAlignment.Left, FontWeights.Normal, false);
            // With no other sources, the amount column shows a literal 0,00 and the number is
            // normal weight. Otherwise the amounts appear on the per-source rows below, so this
            // cell stays empty and the number is bold.
            table.AddCell(row, 2, PageData.Profit.IsOtherSources ? String.Empty : "0,00", TextAlignment.Right, FontWeights.Normal, false);
        }

        /// <summary>
        /// Builds one page starting at _startIndex and always ends by handing the page and _xml to
        /// OnPageCreated, whether the page ran out of sources or hit a limit.
        /// </summary>
        protected void CreatePage(int pageNumber)
        {
            PageVisual result = InitNewPage(_pageBreak, pageNumber);
            // _pageBreak is read once to tell InitNewPage whether this is a continuation, then
            // cleared so that only a new overflow sets it again.
            _pageBreak = false;

            TableElement incomeTable =
                result.Elements.OfType<TableElement>().ToList()[0];
            // startRow 2 skips the header row and the column-number row. It becomes 3 once the
            // sub-header is added, so later rows sit one row lower.
            int startRow = 2;
            // subheader is local, so a page whose first source is non-principal draws its own
            // "other income" sub-header.
            bool subheader = true;
            // Для каждой страницы первая позиция получается в данном цикле, который выбирает источники доходов начиная с _startIndex и до упора. При этом если будет сформирована таблица, которой не хватит на всем источников, в конце цикла вырезается строка таблицы (incomeTable.RemoveRow) и цикл выполняется перезапускается(break ) со строчки
            for (int i = _startIndex; i < PageData.Profit.Source.Count; i++)
            {
                ProfitSource source = PageData.Profit.Source[i];
                if (!source.IsPrincipalSource)
                {
                    if (subheader)
                    {
                        subheader = false;
                        // The sub-header goes in before the first non-principal source on the
                        // page, and i-- with continue makes the loop revisit that same source.
                        // Example: on a page starting at 0, three principal sources fill rows 2–4;
                        // the first other source (i = 3) then lands on row 3 - 0 + 3 = 6, leaving
                        // one row between them for the sub-header.
                        CreateSubHeaderRow(null, incomeTable);
                        i--; // Поправляем итератор, чтобы значения о дополнительных источниках не потерялись
                        startRow = 3;
                        continue;
                    }
                }

                XmlNode node = GetXmlNode(source);
                if (node != null)
                {
                    // The node is appended before the size check so the check includes this
                    // source. On failure, PreparePageData deletes it again as the section's last
                    // child.
                    _xml += node.OuterXml;
                }

                CreateDataRow(source, i - _startIndex + startRow, i, incomeTable);
                if (!source.IsPrincipalSource)
                {
                    // Incremented only after the row is drawn, because CreateDataRow prints the
                    // current value.
                    _currentOtherNumber++;
                }

                // Tests whether the XML so far still fits in the bottom QR codes for this part and
                // printing time. For the test, the XML is closed with the section tag and, on page
                // 2, the page tag.
                bool isOk = Barcode.IsInSizeBottomQRCodes(String.Format("{0}{1}{2}", _xml, "</Доходы>",
                                                                        _currentPageNumber == 2 ? "</Страница>" : string.Empty),
                                                          (byte) result.PartNumber, PageData.PrintingTime);
                if (!isOk)
                {
                    // Withdraws the source that overflowed. Its row is removed, PreparePageData
                    // closes the XML and deletes its node, _startIndex keeps i so the next page
                    // begins with it, and its "N)" number is given back.
                    incomeTable.RemoveRow(incomeTable.RowCount);
                    PreparePageData();
                    _startIndex = i;
                    if (!source.IsPrincipalSource)
                    {
                        _currentOtherNumber--;
                    }
                    _pageBreak = true;
                    break;
                }

                // The same withdrawal happens when the table's bottom reaches the page's data
                // boundary.
                if (incomeTable.Location.Y + incomeTable.Height >= result.BottomBoundOfData)
                {
                    incomeTable.RemoveRow(incomeTable.RowCount);
                    PreparePageData();
                    _startIndex = i;
                    if (!source.IsPrincipalSource)
                    {
                        _currentOtherNumber--;
                    }
                    _pageBreak = true;
                    break;
                }

                //Пометка о том, что достигнут конец списка источников доходов
                if (i == PageData.Profit.Source.Count - 1)
                {
                    // Marks that every source is placed. This value stops the while loop in
                    // CreatePage() and lets the block after the loop add the total row.
                    _startIndex = PageData.Profit.Source.Count;
                }
            }
            if (_startIndex == PageData.Profit.Source.Count)
            {
                if (!PageData.Profit.IsOtherSources)
                {
                    CreateSubHeaderRow(null, incomeTable);
                }
                // The total is numbered two past the principal-source count, one after the
                // sub-header. Example: 5 sources, 2 of them non-principal, give a sub-header
                // numbered 4 and a total numbered 5 - 2 + 2 = 5.
                incomeTable.AddCell(_startIndex + startRow + 1, 0, String.Format("{0}",
                                                                              PageData.Profit.Source.Count - PageData.Profit.Source.Where(x => !x.IsPrincipalSource).Count() + 2), TextAlignment.Center, FontWeights.Bold, false);
                incomeTable.AddCell(_startIndex + startRow + 1, 1, "Итого доход за отчётный период", TextAlignment.Left, FontWeights.Bold, false);
                incomeTable.AddCell(_startIndex + startRow + 1, 2, PageData.Profit.Total.ToString("### ### ### ##0.00"), TextAlignment.Right, FontWeights.Bold, false);

                if ((incomeTable.Location.Y + incomeTable.Height >= result.BottomBoundOfData)) // если не поместилась строчка с итогом
                {
                    // When the total does not fit, the total row and the row before it are
                    // removed. _startIndex goes back to the last source, so the next page repeats
                    // that source and then adds the total.
                    incomeTable.RemoveRow(incomeTable.RowCount);
                    incomeTable.RemoveRow(incomeTable.RowCount);
                    _startIndex = PageData.Profit.Source.Count - 1; // перезапуск итерации со страницы, на которой отсутствует самый последний источник доходов, но присутствует предпоследний и итоговая строчка
                    _currentOtherNumber--;
                    PreparePageData();
                    _pageBreak = true;
                }
                else
                {
                    // The section tag, and on page 2 the page wrapper, is closed either here or in
                    // PreparePageData. Either way, the fragment passed to OnPageCreated is closed.
                    _xml += String.Format("</{0}>{1}", Description,
                                          _currentPageNumber == 2 ? "</Страница>" : string.Empty);
                }
            }

            //Сноска к разделу
            NoteElement note = new NoteElement((TextElement)result.Elements[0], result);
			// Footnote 1 hangs on the page's first element and footnote 2 on the header text of
			// the amount column. The cast requires a TextElement first, and a missing header cell
			// would make .Text throw.
			note.Index = 1;
            note.Note = "Указываются доходы (включая пенсии, пособия, иные выплаты) за отчётный период";
            result.Notes.Add(note);
            note = new NoteElement(
                incomeTable.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 2).Text, result);
			note.Index = 2;
            note.Note = "Доход, полученный в иностранной валюте, указывается в рублях по курсу Банка России на дату получения дохода";
            result.Notes.Add(note);

            // Sorting by Index keeps the footnotes in 1, 2 order whatever Notes already held.
            result.Notes.Sort((x, y) => x.Index.CompareTo(y.Index));

            OnPageCreated(result, _xml);
        }

        protected override void CreatePage()
        {
            if (PageData.Profit != null)
            {
                // Counters are reset for each run. _currentNumber is the principal count plus one;
                // e.g. 5 sources with 2 non-principal give 4. An empty source list never enters
                // the while loop, so no page is produced.
                _startIndex = 0;
                _currentNumber = PageData.Profit.Source.Count - PageData.Profit.Source.Where(x => !x.IsPrincipalSource).Count() + 1;
                _currentOtherNumber = 1;
                while (_startIndex < PageData.Profit.Source.Count)
                {
                    CreatePage(_currentPageNumber);
                    // _currentPageNumber advances after each page, including pages that ended
                    // early on a limit.
                    _currentPageNumber++;
                };
            }
        }

        /// <summary>
        /// Closes the current fragment, parses it into an XmlDocument, deletes the last child of
        /// the section element (the node of the source that did not fit), and keeps the
        /// re-serialised document as _xml. On page 2 the path goes through //Страница; elsewhere it
        /// starts at the root section element. LoadXml throws XmlException if the fragment is not
        /// well-formed.
        /// </summary>
        protected override void PreparePageData()
        {
            _xml = String.Format("{0}{1}", _xml, string.Format("</{0}>{1}", Description,
                                                                _currentPageNumber == 2 ? "</Страница>" : string.Empty));
            XmlDocument xmlPage = new XmlDocument();
            xmlPage.LoadXml(_xml);
            var nav = xmlPage.CreateNavigator();
            var nodes = nav.Select(String.Format("{0}/{1}/*[last()]",_currentPageNumber == 2 ? "//Страница" : string.Empty, Description));
            foreach (XPathNavigator node in nodes)
            {
                node.DeleteSelf();
            }
            _xml = xmlPage.OuterXml;
        }
    }
}
