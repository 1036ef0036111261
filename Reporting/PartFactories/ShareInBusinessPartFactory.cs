/*
 * Lays out the report section on shares and other participation in commercial organisations as a
 * six-column table. Unlike the vehicle section, it passes the whole list to AddContentToTable in
 * one call, so no group headings are added. The first page also carries the heading of Section 5
 * above the 5.1 subtitle, which pushes the table lower than on continuation pages. Each entry is
 * matched to its XML node by its 1-based position in the list, and four footnotes explain the
 * name, capital, share and grounds columns.
 */
namespace ZendaRen.SpravkaBK.Reporting
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using System.Xml;

    [Serializable()]
    public class ShareInBusinessPartFactory : PageFactoryGeneric<ShareInBusinessDto>
    {
        /// <summary>
        /// Numeric part identifier; ActualPartNumber below holds the printed section label.
        /// </summary>
        public override int PartNumber
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// Also used as the name of the XML element that CreatePage closes after the table is
        /// filled.
        /// </summary>
        public override string Description
        {
            get
            {
                return "ЦенныеБумаги";
            }
        }

        public override string ActualPartNumber
        {
            get
            {
                return "5.1";
            }
        }

        protected override bool NeedPrintEmptyRow
        {
            get
            {
                return true;
            }
        }

        public ShareInBusinessPartFactory(Size pageSize, Thickness padding, int startPage, BarcodeService bs)
            : base(pageSize, padding, startPage, bs)
        {
        }

        /// <summary>
        /// When isNextPage is false the page gets both the section heading and the subtitle. When
        /// it is true it gets only the subtitle, marked " (продолжение)".
        /// </summary>
        protected override PageVisual InitNewPage(bool isNextPage, int pageNumber)
        {
            PageVisual result = base.InitNewPage(isNextPage, pageNumber);

            // Stays null on continuation pages; the subtitle's position reads it only when
            // isNextPage is false.
            TextElement block = null;

            if (!isNextPage)
            {
                block = new TextElement(string.Empty, "Раздел 5. Сведения о ценных бумагах", string.Empty);
                block.FontSize = 12.0;
                block.FontWeight = FontWeights.Bold;
                block.Location = new Point(this.PageSize.Width / 2 - block.TextWidth / 2, 78.0);
                block.Width = block.TextWidth;
                result.Elements.Add(block);
            }

            TextElement textElement = new TextElement(string.Empty, string.Concat("5.1. Акции и иное участие в коммерческих организациях и фондах", isNextPage ? " (продолжение)" : string.Empty), string.Empty);
            textElement.FontSize = 12.0;
            textElement.FontWeight = FontWeights.Bold;
            // On the first page the subtitle sits just below the section heading: 78 plus that
            // heading's text height.
            textElement.Location = new Point(this.PageSize.Width / 2 - textElement.TextWidth / 2, isNextPage ? 78.0 : block.TextHeight + 78.0);
            textElement.Width = textElement.TextWidth;
            result.Elements.Add(textElement);

            TableElement table = new TableElement(this.PageSize.Width - this.Padding.Left - this.Padding.Right);
            // The table starts at 124 on the first page to clear both headings, and at 106 when
            // only the subtitle is present.
            table.Location = new Point(87.0, isNextPage ? 106.0 : 124.0);
            table.AddColumn(new TableColumn("№\nп/п", 35));
            table.AddColumn(new TableColumn("Наименование и\nорганизационно-\nправовая форма\nорганизации", 128));
            table.AddColumn(new TableColumn("Местонахождение\nорганизации (адрес)", 150));
            table.AddColumn(new TableColumn("Уставный\nкапитал (руб.)", 140));
            table.AddColumn(new TableColumn("Доля\nучастия", 72));
            table.AddColumn(new TableColumn("Основание участия", 135));
            table.AddCell(1, 0, "1", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(1, 1, "2", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(1, 2, "3", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(1, 3, "4", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(1, 4, "5", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            table.AddCell(1, 5, "6", System.Windows.TextAlignment.Center, FontWeights.Normal, false);
            // Row height is capped at the space between the table bottom and y = 720, with no
            // extra margin subtracted here.
            table.MaxRowHeigth = 720 - (table.Location.Y + table.Height);
            result.Elements.Add(table);

            // Each footnote is attached to a column by reading that column's header text from row
            // 0. The indexes 1 to 4 follow the column order 1, 3, 4, 5.
            NoteElement note = new NoteElement(table.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 1).Text, result);
            note.Index = 1;
            note.Note = "Указываются полное или сокращённое официальное наименование организации и её организационно-правовая форма (акционерное общество, общество с ограниченной ответственностью, товарищество, производственный кооператив, фонд и другие)";
            result.Notes.Add(note);
            note = new NoteElement(table.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 3).Text, result);
            note.Index = 2;
            note.Note = "Уставный капитал указывается согласно учредительным документам организации по состоянию на отчётную дату. Для уставных капиталов, выраженных в иностранной валюте, уставный капитал указывается в рублях по курсу Банка России на отчётную дату";
            result.Notes.Add(note);
            note = new NoteElement(table.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 4).Text, result);
            note.Index = 3;
            note.Note = "Доля участия выражается в процентах от уставного капитала. Для акционерных обществ указываются также номинальная стоимость и количество акций";
            result.Notes.Add(note);
            note = new NoteElement(table.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 5).Text, result);
            note.Index = 4;
            note.Note = "Указываются основание приобретения доли участия (учредительный договор, приватизация, покупка, мена, дарение, наследование и другие), а также реквизиты (дата, номер) соответствующего договора или акта";
            result.Notes.Add(note);

            return result;
        }

        /// <summary>
        /// XPath positions start at 1, hence the +1. An entry missing from the list gives position
        /// 0, which selects nothing.
        /// </summary>
        protected override XmlNode GetXmlNode(object value)
        {
            ShareInBusiness share = (ShareInBusiness)value;
            int pos = this.PageData.ShareInBusiness.IndexOf(share) + 1;
            return this.Xml.SelectSingleNode(string.Format("//УчастиеВКоммерческихОрганизацияхИФондах[position()={0}]", pos));
        }

        protected override void CreateDataRow(object asset, int row, int index, TableElement table)
        {
            ShareInBusiness businessShare = (ShareInBusiness)asset;
            // Column 0 shows the running index supplied by the caller, rather than leaving it
            // blank as the vehicle section does.
            table.AddCell(row, 0, index.ToString(), System.Windows.TextAlignment.Center, FontWeights.Bold, false);
            table.AddCell(row, 1, businessShare.OrganizationName, System.Windows.TextAlignment.Left, FontWeights.Bold, false);
            table.AddCell(row, 2, businessShare.OrganizationAddress, System.Windows.TextAlignment.Left, FontWeights.Bold, false);
            // A missing capital prints as an empty cell. Otherwise the custom format groups digits
            // in threes with spaces and keeps two decimals, so 1234567.5 shows the groups 1 234
            // 567 and decimals 50. The decimal separator comes from the current culture.
            table.AddCell(row, 3, businessShare.OrganizationCapital.HasValue ? businessShare.OrganizationCapital.Value.ToString("### ### ### ##0.00") : string.Empty, System.Windows.TextAlignment.Right, FontWeights.Bold, false);
            table.AddCell(row, 4, businessShare.MarketShare, System.Windows.TextAlignment.Left, FontWeights.Bold, false);
            table.AddCell(row, 5, businessShare.Grounds, System.Windows.TextAlignment.Left, FontWeights.Bold, false);
        }

        protected override void CreatePage()
        {
            // Nothing is built when there is no data or no share list.
            if (this.PageData != null && this.PageData.ShareInBusiness != null)
            {
                PageVisual page = this.InitNewPage(false, this.StartPage);
                // The whole list goes in as one block; page is by reference so a later page can
                // replace it.
                this.AddContentToTable(this.PageData.ShareInBusiness, ref page);
                // Only when _pageBreak is false is the closing tag appended and the current page
                // reported through OnPageCreated.
                if (!_pageBreak)
                {
                    _xml += string.Format("</{0}>", this.Description);
                    OnPageCreated(page, _xml);
                }
            }
        }
    }
}
