/*
 * Draws section 2 of the report, the expenses table, and builds its matching XML fragment.
 * CreatePage starts the first page, then fills the table four times, once for each asset type in a
 * fixed order. The shared _type field tells the sub-header row which group is being drawn.
 * AddContentToTable can swap in a new page through its ref argument. The finished page is raised
 * together with the closed XML only when no page break is still pending.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ZendaRen.SpravkaBK.Reporting
{
	[Serializable]
	public class ExpensesPartFactory: PageFactoryGeneric<ExpensesDto>
	{
		/// <summary>
		/// Holds the asset group being drawn. CreateSubHeaderRow reads this field, so CreatePage
		/// sets it before it adds each group.
		/// </summary>
		PurchasingAssetTypes _type;

		public override int PartNumber
		{
			get { return 2; }
		}

		public override string Description
		{
			get { return "Расходы"; }
		}

		public override string ActualPartNumber
		{
			get { return "2"; }
		}

		public ExpensesPartFactory(Size pageSize, Thickness padding, int startPage, BarcodeService bs)
			: base(pageSize, padding, startPage, bs)
		{ }

		/// <summary>
		/// Maps the integer value of the argument to a group caption. Any value other than the
		/// first three, not only CapitalIssues, falls through to the securities caption.
		/// </summary>
		protected override string GetPrintableDescription<U>(U value)
		{
			base.GetPrintableDescription(value);
			int intValue = Convert.ToInt32(value, CultureInfo.CurrentCulture.NumberFormat);
			if (intValue == (int)PurchasingAssetTypes.GroundArea)
			{
				return "Земельные участки";
			}
			else if (intValue == (int)PurchasingAssetTypes.OtherRealAsset)
			{
				return "Иное недвижимое имущество";
			}
			else if (intValue == (int)PurchasingAssetTypes.Vehical)
			{
				return "Транспортные средства";
			}
			else
			{
				return "Ценные бумаги";
			}
		}

		protected override void CreateSubHeaderRow(object content, TableElement table)
		{
			// Appends the group row just below the highest row index now in the table.
			int row = table.Cells.Max(x => x.Row);
			// Numbers the group by the enum's integer value plus one, so a value of 0 prints "1".
			table.AddCell(row + 1, 0, ((int)_type + 1).ToString(), TextAlignment.Center, FontWeights.Bold, false);
			table.AddCell(row + 1, 1, string.Format("{0}:", GetPrintableDescription(_type)), TextAlignment.Left, FontWeights.Normal, false);
			table.AddCell(row + 1, 2, string.Empty, TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(row + 1, 3, string.Empty, TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(row + 1, 4, string.Empty, TextAlignment.Center, FontWeights.Normal, false);
		}

		protected override void CreateDataRow(object asset, int row, int index, TableElement table, double fontSize)
		{
			Purchasing purchasing = (Purchasing)asset;
			table.AddCell(row, 0, string.Empty, TextAlignment.Left, FontWeights.Bold, true);
			// Writes "index) text". The full Description is used when addresses are printed or the
			// short form is empty; otherwise ShortDescription is used.
			table.AddCell(row, 1, string.Format("{0}) {1}", index, PageData.PrintAddress || purchasing.ShortDescription == string.Empty ? purchasing.Description : purchasing.ShortDescription), TextAlignment.Left, FontWeights.Bold, false);
			// Groups the amount's digits in threes, separated by spaces, with two decimals. A null
			// amount leaves the cell empty.
			table.AddCell(row, 2, (purchasing.AmountOfTransaction.HasValue) ? string.Format("{0:### ### ### ##0.00}", purchasing.AmountOfTransaction) : string.Empty, TextAlignment.Right, FontWeights.Bold, false);
			// Only the funding-source column receives the caller's fontSize.
			table.AddCell(row, 3, purchasing.SourceOfCashResources, TextAlignment.Left, FontWeights.Bold, fontSize, false);
			table.AddCell(row, 4, purchasing.Grounds, TextAlignment.Left, FontWeights.Bold, false);
		}

		protected override PageVisual InitNewPage(bool isNextPage, int pageNumber)
		{
			PageVisual page = base.InitNewPage(isNextPage, pageNumber);
			// Starts a fresh XML fragment for each page, as an opening tag named by Description.
			// The tag gets the attribute НеПечататьАдрес="1" when address printing is off.
			_xml = string.Format("<{0}{1}>", Description, !PageData.PrintAddress ? " НеПечататьАдрес=\"1\"" : string.Empty);
			TextElement subHeader = new TextElement(string.Empty, string.Format("Раздел 2. Сведения о расходах{0}", isNextPage ? " (продолжение)" : string.Empty), string.Empty);
			subHeader.FontSize = 12;
			subHeader.FontWeight = FontWeights.Bold;
			// Centres the sub-header: its left edge is half the page width minus half the text
			// width, at y 78.
			subHeader.Location = new Point(PageSize.Width / 2 - subHeader.TextWidth / 2, 78);
			subHeader.TextAlignment = System.Windows.TextAlignment.Left;
			subHeader.Width = subHeader.TextWidth;
			page.Elements.Add(subHeader);
			// The five column widths add up to 35+140+110+180+195 = 660.
			TableElement table = new TableElement(PageSize.Width - Padding.Left - Padding.Right);
			table.Location = new Point(87, 106);
			table.AddColumn(new TableColumn("№\nп/п", 35));
			table.AddColumn(new TableColumn("Вид\nприобретённого\nимущества", 140));
			table.AddColumn(new TableColumn("Сумма сделки\n(руб.)", 110));
			table.AddColumn(new TableColumn("Источник получения\nсредств, за счёт которых\nприобретено имущество", 180));
			table.AddColumn(new TableColumn("Основание приобретения", 195));
			// Row 1 holds the column numbers 1 to 5 under the header row 0.
			table.AddCell(1, 0, "1", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 1, "2", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 2, "3", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 3, "4", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 4, "5", TextAlignment.Center, FontWeights.Normal, false);
			// Limits row height so that the table and a 31-unit margin stay above y 720.
			table.MaxRowHeigth = 720 - (table.Location.Y + table.Height + 31);
			table.FirstDataRowNumber = 4;
			page.Elements.Add(table);
			// Attaches note 1 to the first element the base page already holds, not to the
			// sub-header added here. The cast fails if that element is not a TextElement.
			NoteElement note = new NoteElement((TextElement)page.Elements[0], page);
			note.Index = 1;
			note.Note = "Сведения о расходах представляются в случаях, установленных статьёй 3 Федерального закона от 3 декабря 2012 г. N 230-ФЗ \"О контроле за соответствием расходов лиц, замещающих государственные должности, и иных лиц их доходам\". Если правовые основания для представления указанных сведений отсутствуют, данный раздел не заполняется";
			page.Notes.Add(note);
			// Note 2 is attached to the header cell of the acquisition-grounds column (row 0,
			// column 4).
			note = new NoteElement(table.Cells.Where(x => x.Row == 0 && x.Column == 4).FirstOrDefault().Text, page);
			note.Index = 2;
			note.Note = "Указываются наименование и реквизиты документа, являющегося законным основанием для возникновения права собственности. Копия документа прилагается к настоящей справке";
			page.Notes.Add(note);
			return page;
		}

		protected override XmlNode GetXmlNode(object value)
		{
			Purchasing purchasing = (Purchasing)value;
			// Turns the item's place in Expenses into a 1-based XPath position. IndexOf finds the
			// first equal item, and an item that is not found gives position 0, which matches no
			// node.
			int position = PageData.Expenses.IndexOf(purchasing) + 1;
			return Xml.SelectSingleNode(string.Format("//Расход[position()={0}]", position));
		}

		protected override void CreatePage()
		{
			// Nothing is drawn or raised when either the data or the expense list is null.
			if (PageData != null && PageData.Expenses != null)
			{
				PageVisual page = InitNewPage(false, StartPage);
				TableElement table = page.Elements.OfType<TableElement>().ToList()[0];
				_type = PurchasingAssetTypes.GroundArea;
				AddContentToTable(PageData.Expenses.Where(x => x.Type == _type).ToList(), ref page);
				_type = PurchasingAssetTypes.OtherRealAsset;
				AddContentToTable(PageData.Expenses.Where(x => x.Type == _type).ToList(), ref page);
				_type = PurchasingAssetTypes.Vehical;
				AddContentToTable(PageData.Expenses.Where(x => x.Type == _type).ToList(), ref page);
				_type = PurchasingAssetTypes.CapitalIssues;
				AddContentToTable(PageData.Expenses.Where(x => x.Type == _type).ToList(), ref page);
				// Closes and raises the page only when no page break is pending after the last
				// group.
				if (!_pageBreak)
				{
					_xml = string.Format("{0}</{1}>", _xml, Description);
					OnPageCreated(page, _xml);
				}
			}
		}
	}
}
