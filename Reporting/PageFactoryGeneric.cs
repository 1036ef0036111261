using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.XPath;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Родительский класс фабрики по производству страниц определенного раздела файла формы декларации.
    /// </summary>
    /// <typeparam name="T">Dto-класс, поставляющий данные для раздела</typeparam>
    [Serializable]
    public abstract class PageFactoryGeneric<T> : PageFactoryBase
        where T: DtoBase
    {
        private T _pageData;

        /// <summary>
        /// Флаг, определяющий невозможность напечатать раздел на одном листе
        /// </summary>
        protected bool _pageBreak;

        /// <summary>
        /// Данные, которые будут использованы для напечатания раздела
        /// </summary>
        public T PageData
        {
            get
            {
                return _pageData;
            }
            set
            {
                // Assigning runs CreatePage and then raises PartCreated synchronously. The data
                // must be complete before assignment, and handlers see the finished pages.
                _pageData = value;
                CreatePage();
                OnPartCreated(PartNumber);
            }
        }

        public override ReserveData ReserveData
        {
            get
            {
                // Throws NullReferenceException until PageData is set.
                return PageData.ReserveData;
            }
        }

        protected override string EmptyRow
        {
            get
            {
                // First person for declared ownership, third person otherwise.
                return PageData.Ownership == Ownership.Declared ? "Не имею" : "Не имеет";
            }
        }

        public PageFactoryGeneric(Size pageSize, Thickness padding, int startPage, BarcodeService bs)
            : base(pageSize, padding, startPage, bs)
        { }

        /// <summary>
        /// Xml-данные, на осонове которых генерируется страница раздела
        /// </summary>
        protected string _xml;
        protected override XmlDocument GetXml()
        {
            var doc = base.GetXml();

            // A deep copy is used so the deletions below leave PageData.Xml intact. Description is
            // placed between double quotes and must not contain one. Without a matching section,
            // an empty document with no root is returned.
            XmlNode section = PageData.Xml.SelectSingleNode(string.Format("Пакет/Справка/Атрибут[@Имя=\"{0}\"]", Description))?.CloneNode(true);
            if (section != null)
            {
                var nav = section.CreateNavigator();
                // Elements marked Хранение="Нет" are deleted first. The Хранение attributes are
                // removed only afterwards, because this query selects by them.
                var nodes = nav.Select("//Атрибут[@Хранение=\"Нет\"]");
                // Matches are copied to a list before deleting, since deleting invalidates a live
                // XPath iterator.
                foreach (var node in nodes.OfType<XPathNavigator>().ToList())
                {
                    node.DeleteSelf();
                }
                nodes = nav.Select("//Атрибут/@Хранение");
                foreach (var node in nodes.OfType<XPathNavigator>().ToList())
                {
                    node.DeleteSelf();
                }
                nodes = nav.Select("//Атрибут/@Печать");
                foreach (var node in nodes.OfType<XPathNavigator>().ToList())
                {
                    node.DeleteSelf();
                }
                // Reloading the copy's markup makes the section the root of the returned document.
                doc.LoadXml(section.OuterXml);
            }
            return doc;
        }

        /// <summary>
        /// Событие создания страницы раздела. Обрабатывается в родительском классе
        /// </summary>
        /// <param name="page">Созданная страница</param>
        protected override void OnPageCreated(PageVisual page, string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlPages.Add(doc);
            // The 1-based number of the page within the part equals the number of pages added so
            // far.
            page.PageNumberAtPart = XmlPages.Count;

            page.EAN13BarCodes = new List<EAN13BarcodeElement>();
            page.EAN13BarCodes.Add(new EAN13BarcodeElement { Location = new Point(50, 38) }); // рубеж бланка для ШК
            page.EAN13BarCodes.Add(new EAN13BarcodeElement { Location = new Point(314, 38) });
            page.EAN13BarCodes.Add(new EAN13BarcodeElement { Location = new Point(452, 38) });
            page.EAN13BarCodes.Add(new EAN13BarcodeElement { Location = new Point(590, 38) });

            // ШК первой страницы:
            if (page.PageNumber == 1)
            {
                // On page 1 all four codes are turned 90 degrees and set in a column at x 740, at
                // y 200, 462, 602 and 740.
                page.EAN13BarCodes[0].Rotation = Rotation.Rotate90;
                page.EAN13BarCodes[1].Rotation = Rotation.Rotate90;
                page.EAN13BarCodes[2].Rotation = Rotation.Rotate90;
                page.EAN13BarCodes[3].Rotation = Rotation.Rotate90;

                page.EAN13BarCodes[0].Location = new Point(740, 200);

                page.EAN13BarCodes[1].Location = new Point(740, 462);

                page.EAN13BarCodes[2].Location = new Point(740, 602);

                page.EAN13BarCodes[3].Location = new Point(740, 740);
            }

            // Raised last, so PageCreated handlers see the page in XmlPages with its barcodes
            // placed.
            base.OnPageCreated(page, xml);
        }


        /// <summary>
        /// Метод служит для инициализации новой страницы Для раздела. Непосредственно формирования содержимого страницы не осуществляется
        /// </summary>
        /// <param name="isNextPage">Пустая страница, или страница, идущая после другой страницы такого же типа</param>
        /// <returns>Новый экземпляр страницы заданного типа, пустой</returns>
        protected virtual PageVisual InitNewPage(bool isNextPage,int pageNumber)
        {
            PageVisual page = new PageVisual(PageSize, Padding, new Typeface("Arial"), 10, PageData.PrintingTime);
            page.Elements = new List<PageElement>();
            page.Notes = new List<NoteElement>();
            page.PageNumber = pageNumber;
            page.Part = this;
            page.PartNumber = PartNumber;
            // Data must end above 838 on page 1 and above 720 on later pages.
            page.BottomBoundOfData = (pageNumber == 1 ? 863 : 745) - 25;
            if(pageNumber != 1)
            {
                // Continuation pages reopen the root element. On page 1 _xml is left unchanged, so
                // whoever builds page 1 must open it.
                _xml = string.Format("<{0}>",Description);
            }
            return page;
        }

        /// <summary>
        /// Метод для получения xml-данных одной строки таблицы раздела
        /// </summary>
        /// <param name="value">Переменная за основу xml-данных</param>
        /// <returns>Xml-данные</returns>
        protected virtual XmlNode GetXmlNode(object value)
        {
            // By default no row XML is added.
            return null;
        }

        /// <summary>
        /// Метод для подготовки xml-данных для страницы раздела (например, расчет итоговых сумм)
        /// Вызывается при окончании формирования внешней разметки xml (<_xml>)
        /// </summary>
        protected virtual void PreparePageData()
        {
            // Closes the root, then removes its last child. That child is the node of the row that
            // did not fit, which was appended before the overflow check. With no child, nothing is
            // removed.
            _xml = _xml + string.Format("</{0}>", Description);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(_xml);
            XPathNavigator nav = doc.CreateNavigator();
            var nodes = nav.Select(string.Format("{0}/*[last()]", Description));
            foreach (var node in nodes.OfType<XPathNavigator>().ToList())
            {
                node.DeleteSelf();
            }
            _xml = doc.OuterXml;

        }

        /// <summary>
        /// Метод для формирования пустой строки таблицы
        /// </summary>
        /// <param name="table">Таблица, в которой формируется строка</param>
        protected virtual void CreateEmptyRow(TableElement table)
        {
            // Needs at least one cell, because Max on an empty list throws
            // InvalidOperationException. The text goes to column 1, so it shows only with two or
            // more columns.
            var row = table.Cells.Max(x => x.Row) + 1;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                table.AddCell(row, i, i == 1 ? this.EmptyRow : string.Empty, TextAlignment.Left, FontWeights.Normal, false);
            }
        }

        /// <summary>
        /// Метод для создания страницы заданного типа
        /// </summary>
        /// <typeparam name="U">Тип поля Content из класса <T></typeparam>
        /// <param name="content">Содержимое страницы данного типа определенного раздела</param>
        /// <param name="page">Создаваемая страница</param>
        protected virtual void AddContentToTable<U>(U content, ref PageVisual page)
            where U : System.Collections.IList
        {
            int index = 0;
            // Fills the first table of the page. A page without a table throws.
            TableElement table = page.Elements.OfType<TableElement>().ToList()[0];

            // This also runs for empty content. It ends through a return or once index passes the
            // last item.
            while (index < content.Count || content.Count == 0)
            {
                CreateSubHeaderRow(content, table);

                if (NeedPrintEmptyRow && content.Count == 0)
                {
                    CreateEmptyRow(table);
                }

                // Even the rows above any data do not fit here. The empty row, if any, and then
                // the highest remaining row are dropped, the page's XML is closed and the page
                // breaks before data is added.
                if (table.Location.Y + table.Height >= page.BottomBoundOfData)
                {
                    if (NeedPrintEmptyRow && content.Count == 0)
                    {
                        table.RemoveRow(table.RowCount);
                    }
                    
                    table.Cells.RemoveAll(x => x.Row == table.Cells.Max(u => u.Row));
                    _xml = _xml + string.Format("</{0}>", Description);
                    _pageBreak = true;
                }
                else if(content.Count == 0)
                {
                    // Empty content that fits stays on the open page, which the caller finishes.
                    return;
                }

                if (!_pageBreak)
                {
                    for (int i = index; i < content.Count; i++)
                    {
                        var node = GetXmlNode(content[i]);
                        if (node != null)
                        {
                            // Row XML is appended before the checks. PreparePageData removes it
                            // again if the row moves to the next page.
                            _xml += node.OuterXml;
                        }
                        // The row number is the highest + 1. The third argument is the 1-based
                        // position in the whole list, so numbering continues across pages.
                        CreateDataRow(content[i], table.Cells.Max(x => x.Row) + 1, i + 1, table);
                        // Checks that this page's XML, closed with the root tag, still fits the
                        // bottom QR codes. PartNumber is cast to byte, so values above 255 wrap.
                        bool isInSize = Barcode.IsInSizeBottomQRCodes(_xml + string.Format("</{0}>", Description),
                            (byte)page.PartNumber, PageData.PrintingTime);
                        
                        if (!isInSize)
                        {
                            // Moving cannot help a row taller than MaxRowHeigth, nor the first
                            // item of a page sitting at FirstDataRowNumber, so these are reported
                            // instead of moved.
                            if (table.GetRowHeight(table.RowCount) > table.MaxRowHeigth || (i == index && table.RowCount == table.FirstDataRowNumber))
                            {
                                throw new DeclarationPrintingException(string.Format("Строка {1} таблицы выходит за пределы допустимого диапазона. Раздел {0}.\nИспользуйте общепринятые сокращения, чтобы сократить строку данных.", ActualPartNumber, table.GetRow(table.RowCount)[0].Text.Text), null, content[i]);
                            }
                            table.RemoveRow(table.RowCount);                            
                            // When the first item moves, the highest remaining row would end the
                            // page with nothing under it. It is removed too, and the next page
                            // rebuilds it.
                            if (i == 0)
                            {
                                table.RemoveRow(table.RowCount); // убираем заголовок таблицы (с ячейками)
                            }
                            PreparePageData();
                            index = i;
                            _pageBreak = true;
                            break;
                        }
                        if (table.Location.Y + table.Height >= page.BottomBoundOfData)
                        {
                            if(table.GetRowHeight(table.RowCount) > table.MaxRowHeigth)
                            {
                                throw new DeclarationPrintingException(string.Format("Строка {1} таблицы выходит за пределы допустимого диапазона. Раздел {0}.\nИспользуйте общепринятые сокращения, чтобы сократить строку данных.", ActualPartNumber, table.GetRow(table.RowCount)[0].Text.Text), null, content[i]);
                            }
                            table.RemoveRow(table.RowCount);
                            if (i == 0)
                            {
                                table.RemoveRow(table.RowCount); // убираем заголовок таблицы
                            }
                            index = i;
                            PreparePageData();
                            _pageBreak = true;
                            break;
                        }
                        // After the last item, index passes the end and the loop stops. The last
                        // page is not published here; it reaches the caller through page.
                        if (i == content.Count - 1)
                        {
                            index = i + 1;
                        }
                    }
                }
                if (_pageBreak)
                {
                    // The full page is published before a new one replaces it through the ref
                    // parameter. The table is fetched again because the new page holds a different
                    // one.
                    OnPageCreated(page, _xml);
                    _currentPageNumber++;
                    page = InitNewPage(_pageBreak,_currentPageNumber);
                    _pageBreak = false;
                    table = page.Elements.OfType<TableElement>().ToList()[0];
                    // For empty content, the next page gets its subheader and empty row without a
                    // fit check, and the method returns.
                    if (content.Count == 0)
                    {
                        CreateSubHeaderRow(content, table);
                        if (NeedPrintEmptyRow && content.Count == 0)
                        {
                            CreateEmptyRow(table);
                        }
                        return;
                    }


                }

            }
        }

        /// <summary>
        /// Создает одну строку таблицы с данными заданного типа
        /// </summary>
        /// <param name="asset">Данные одного объекта некоторого типа (тип определен в описании раздела)</param>
        /// <param name="row">Количество уже созданных строк</param>
        /// <param name="index">Номер создаваемой строки</param>
        /// <param name="table">Таблица, содержащая данные</param>
        protected virtual void CreateDataRow(object asset, int row, int index, TableElement table)
        {
            // Size 10 matches the TextElement default.
            CreateDataRow(asset, row, index, table, 10);
        }

        /// <summary>
        /// Создает одну строку таблицы с данными заданного типа
        /// </summary>
        /// <param name="asset">Данные одного объекта некоторого типа (тип определен в описании раздела)</param>
        /// <param name="row">Количество уже созданных строк</param>
        /// <param name="index">Номер создаваемой строки</param>
        /// <param name="table">Таблица, содержащая данные</param>
        /// <param name="fontSize">Размер шрифта для данных страницы</param>
        protected virtual void CreateDataRow(object asset, int row, int index, TableElement table, double fontSize)
        {

        }

        /// <summary>
        /// Создает одну строку с целью структурирования информации
        /// </summary>
        /// <param name="type">Данные по группе (для имущества - тип имущества) </param>
        /// <param name="table">Таблица, содержащая группу строк</param>
        protected virtual void CreateSubHeaderRow(object type,TableElement table)
        {
            
        }

        /// <summary>
        /// Метод, возвращающий переведенное описание элемента перечисления
        /// </summary>
        /// <typeparam name="U">Перечисление</typeparam>
        /// <param name="value">Элемент перечисления</param>
        /// <returns>Напечатываемый на форме текст для элемента перечисления</returns>
        protected virtual string GetPrintableDescription<U>(U value)
            where U: struct, IConvertible
        {
            Type type = typeof(U);
            // Only enum types are accepted. For an enum, this base returns an empty string.
            if (!type.IsEnum)
            {
                throw new InvalidOperationException();
            }
            else
            {
                return string.Empty;
            }
        }

    }
}
