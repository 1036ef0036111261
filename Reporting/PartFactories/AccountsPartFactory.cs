/*
 * Lays out the declaration section on bank and credit-organisation accounts as a paginated
 * six-column table. Assigning PageData (in the generic base) calls CreatePage. CreatePage builds
 * the first page with InitNewPage and hands the account list to the base AddContentToTable. That
 * method calls GetXmlNode and CreateDataRow for each account, checks QR capacity and page height,
 * and opens continuation pages through InitNewPage when it breaks. An empty list still prints the
 * header plus a "no accounts" row.
 */
using System;
using System.Linq;

namespace ZendaRen.SpravkaBK.Reporting
{
    [Serializable]
    public class AccountsPartFactory : PageFactoryGeneric<AccountsDto>
    {
        /// <summary>
        /// Internal part number used for barcodes and page events; ActualPartNumber "4" is the
        /// number shown in error messages, and the title text hardcodes "Раздел 4".
        /// </summary>
        public override int PartNumber => 5;

        public override string Description => "Счета";

        public override string ActualPartNumber => "4";

        /// <summary>
        /// True means an empty account list prints the header and a row whose second column holds
        /// EmptyRow: "Не имею" for the declarant's own declaration, "Не имеет" otherwise.
        /// </summary>
        protected override bool NeedPrintEmptyRow
        {
            get
            {
                return true;
            }
        }

        public AccountsPartFactory(System.Windows.Size pageSize, System.Windows.Thickness padding, int startPage, BarcodeService bs)
            : base(pageSize, padding, startPage, bs)
        { }

        protected override PageVisual InitNewPage(bool isNextPage, int pageNumber)
        {
            // The base sets size, font, page and part numbers and the bottom data bound, and for
            // pages other than page 1 it opens _xml with the section's root tag.
            PageVisual page = base.InitNewPage(isNextPage, pageNumber);

            // isNextPage is true on pages created after a break, which adds " (продолжение)" to
            // the heading.
            TextElement title = new TextElement(string.Empty,string.Format("Раздел 4. Сведения о счетах в банках и иных кредитных организациях{0}", isNextPage ? " (продолжение)" : string.Empty),string.Empty);
            title.FontSize = 12;
            title.FontWeight = System.Windows.FontWeights.Bold;
            // Centres the heading horizontally: for a page width of 800 and a text width of 400, X
            // = 400 - 200 = 200.
            title.Location = new System.Windows.Point(PageSize.Width/2 - title.TextWidth / 2, 78);
            title.Width = title.TextWidth;
            page.Elements.Add(title);

            // Column widths add up to 660 (35+186+100+110+110+119).
            TableElement table = new TableElement(PageSize.Width - Padding.Left - Padding.Right);
            table.Location = new System.Windows.Point(87, 106);
            table.AddColumn(new TableColumn("№\nп/п", 35));
            table.AddColumn(new TableColumn("Наименование и адрес\nбанка или иной кредитной\nорганизации",186));
            table.AddColumn(new TableColumn("Вид и валюта\nсчета",100));
            table.AddColumn(new TableColumn("Дата открытия\nсчета", 110));
            table.AddColumn(new TableColumn("Остаток на\nсчёте (руб.)",110));
            table.AddColumn(new TableColumn("Сумма\nпоступивших на\nсчёт денежных\nсредств (руб.)",119));
            // Row 1 carries the column numbers 1–6 under the header, so data rows start at the
            // next row index (the base adds rows at the current maximum row plus one).
            table.AddCell(1, 0, "1", System.Windows.TextAlignment.Center, System.Windows.FontWeights.Normal, false);
            table.AddCell(1, 1, "2", System.Windows.TextAlignment.Center, System.Windows.FontWeights.Normal, false);
            table.AddCell(1, 2, "3", System.Windows.TextAlignment.Center, System.Windows.FontWeights.Normal, false);
            table.AddCell(1, 3, "4", System.Windows.TextAlignment.Center, System.Windows.FontWeights.Normal, false);
            table.AddCell(1, 4, "5", System.Windows.TextAlignment.Center, System.Windows.FontWeights.Normal, false);
            table.AddCell(1, 5, "6", System.Windows.TextAlignment.Center, System.Windows.FontWeights.Normal, false);
            // AddContentToTable throws DeclarationPrintingException when a single data row is
            // taller than this limit, the space left between the header's bottom edge and 720.
            table.MaxRowHeigth = 720 - (table.Location.Y + table.Height);

            page.Elements.Add(table);

            // Footnotes 1–3 are attached to the header cells (row 0) of the type/currency, balance
            // and deposit-sum columns.
            NoteElement note = new NoteElement(table.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 2).Text, page);
            note.Index = 1;
            note.Note = "Указываются вид счета (депозитный, текущий, расчётный, ссудный и другие) и валюта счета";
            page.Notes.Add(note);

            note = new NoteElement(table.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 4).Text, page);
            note.Index = 2;
            note.Note = "Остаток на счёте указывается по состоянию на отчётную дату. Для счетов в иностранной валюте остаток указывается в рублях по курсу Банка России на отчётную дату";
            page.Notes.Add(note);

            note = new NoteElement(table.Cells.FirstOrDefault(x => x.Row == 0 && x.Column == 5).Text, page);
            note.Index = 3;
            note.Note = "Указывается общая сумма денежных поступлений на счёт за отчётный период в случаях, если указанная сумма превышает общий доход лица и его супруга (супруги) за отчётный период и два предшествующих ему года. В этом случае к справке прилагается выписка о движении денежных средств по данному счёту за отчётный период. Для счетов в иностранной валюте сумма указывается в рублях по курсу Банка России на отчётную дату";
            page.Notes.Add(note);

            return page;
        }

        protected override System.Xml.XmlNode GetXmlNode(object value)
        {
            var account = (Account)value;
            // The account's 1-based position in the list selects the matching Счет node. For
            // example, the third account gives index 3 and //Счет[position()=3]. The Xml property
            // rebuilds the filtered section document on each call.
            var index = PageData.Accounts.IndexOf(account) + 1;
            return Xml.SelectSingleNode(string.Format("//Счет[position()={0}]", index));
        }

        protected override void CreateDataRow(object asset, int row, int index, TableElement table)
        {
            var account = (Account)asset;
            table.AddCell(row, 0, index.ToString(), System.Windows.TextAlignment.Center, System.Windows.FontWeights.Bold, false);
            table.AddCell(row, 1, account.LendingAgencyNameAndAddress, System.Windows.TextAlignment.Left, System.Windows.FontWeights.Bold, false);
            table.AddCell(row, 2, account.TypeAndCurrency, System.Windows.TextAlignment.Left, System.Windows.FontWeights.Bold, false);
            table.AddCell(row, 3, account.OpeningDate.HasValue ? account.OpeningDate.Value.ToString("dd.MM.yyyy 'г.'") : "(Не указана дата открытия счёта)", System.Windows.TextAlignment.Center, System.Windows.FontWeights.Bold, false);
            // The format groups integer digits by threes with spaces and always shows two
            // decimals, so a zero balance prints as 0.00.
            table.AddCell(row, 4, account.Balance.ToString("### ### ### ##0.00"), System.Windows.TextAlignment.Right, System.Windows.FontWeights.Bold, false);
            // A missing deposit sum prints as an empty cell; a missing opening date prints an
            // explanatory text instead of a date.
            table.AddCell(row, 5, account.CashDeposit ?? string.Empty, System.Windows.TextAlignment.Left, System.Windows.FontWeights.Bold, false);
        }

        /// <summary>
        /// With null PageData or a null account list no page is produced. PartCreated is still
        /// raised by the PageData setter.
        /// </summary>
        protected override void CreatePage()
        {
            if (PageData != null && PageData.Accounts != null)
            {
                PageVisual page = InitNewPage(false, StartPage);
                AddContentToTable(PageData.Accounts, ref page);
                // When the last pass ended without a pending break, the last page has not been
                // emitted yet, so its xml root is closed and the page is raised here.
                if(_pageBreak == false)
                {
                    _xml += string.Format("</{0}>", Description);
                    OnPageCreated(page, _xml);
                }
            }
        }
    }

}
