/*
 * Draws subsection 6.2, the table of term financial obligations, and ends it with the signature
 * block. CreatePage fills the table from FinancialObligation. It then checks whether the signature
 * block still fits below the table. If it does not, the last row is removed, the current page is
 * emitted, and a continuation page is started that holds only the last obligation. The
 * confirmation text, date, signature box, caption and receiver line are built once in the
 * constructor. AddSign positions them below the table on the final page, which is marked
 * IsLastPage before it is raised with the closed XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;

namespace ZendaRen.SpravkaBK.Reporting
{
	[Serializable]
	public class FinancialObligationPartFactory: PageFactoryGeneric<FinancialObligationDto>
	{
		TextElement _confirmation;
		TextElement _date;
		TableElement _table;
		TextElement _signCaption;
		TextElement _receiverSign;
		/// <summary>
		/// When set, CreateDataRow numbers the row with the total obligation count instead of the
		/// running index. This keeps the re-added last obligation numbered correctly on the
		/// continuation page.
		/// </summary>
		bool _lastRow;

		public override int PartNumber
		{
			get { return 9; }
		}

		public override string ActualPartNumber
		{
			get { return "6.2"; }
		}

		public override string Description
		{
			get { return "СрочныеОбязательства"; }
		}

		protected override bool NeedPrintEmptyRow
		{
			get { return true; }
		}

		public FinancialObligationPartFactory(Size pageSize, Thickness padding, int startPage, BarcodeService bs): base(pageSize, padding, startPage, bs)
		{
			_confirmation = new TextElement(string.Empty, "Достоверность и полноту настоящих сведений подтверждаю.", string.Empty);
			// Today's date is only a placeholder; AddSign replaces it with SignDate.
			_date = new TextElement(string.Empty, DateTime.Now.ToString("d MMMM yyyy г."), string.Empty);
			_date.FontWeight = FontWeights.Bold;
			_signCaption = new TextElement(string.Empty, "(подпись лица, представляющего сведения)", string.Empty);
			_signCaption.FontSize = 6;
			// A one-column table, 508 wide, whose single 60-high cell forms the signature box.
			_table = new TableElement(508);
			_table.AddColumn(new TableColumn(string.Empty, (int)_table.Width));
			_table.Cells[0].SetCellHeight(60);
			_receiverSign = new TextElement(string.Empty, string.Empty, "(Ф.И.О. и подпись лица, принявшего справку)");
			_receiverSign.NeedSeparator = true;
			// Draws the receiver line with a separator, spanning the page width minus the left
			// padding and 40 more.
			_receiverSign.Width = PageSize.Width - Padding.Left - 40;
		}

		protected override PageVisual InitNewPage(bool isNextPage, int pageNumber)
		{
			PageVisual page = base.InitNewPage(isNextPage, pageNumber);
			// The format puts a space before the placeholder, so the heading on a first page ends
			// with a trailing space.
			TextElement subHeader = new TextElement(string.Empty, string.Format("6.2. Срочные обязательства финансового характера {0}", isNextPage ? "(продолжение)" : string.Empty), string.Empty);
			subHeader.FontSize = 12;
			subHeader.FontWeight = FontWeights.Bold;
			subHeader.Location = new Point(PageSize.Width / 2 - subHeader.TextWidth / 2, 78);
			subHeader.Width = subHeader.TextWidth;
			page.Elements.Add(subHeader);
			// The six column widths add up to 35+128+125+109+158+105 = 660.
			TableElement table = new TableElement(PageSize.Width - Padding.Left - Padding.Right);
			table.Location = new Point(87, 106);
			table.AddColumn(new TableColumn("№\nп/п", 35));
			table.AddColumn(new TableColumn("Содержание\nобязательства", 128));
			table.AddColumn(new TableColumn("Кредитор\n(должник)", 125));
			table.AddColumn(new TableColumn("Основание\nвозникновения", 109));
			table.AddColumn(new TableColumn("Сумма обязательства/\nразмер обязательства\nпо состоянию на\nотчётную дату (руб.)", 158));
			table.AddColumn(new TableColumn("Условия\nобязательства", 105));
			table.AddCell(1, 0, "1", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 1, "2", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 2, "3", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 3, "4", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 4, "5", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 5, "6", TextAlignment.Center, FontWeights.Normal, false);
			// Leaves room under the table for 38 + 78 + 50 units before y 720.
			table.MaxRowHeigth = 720 - (table.Location.Y + table.Height + 38 + 78 + 50);
			page.Elements.Add(table);
			// Note 1 is attached to the sub-header. Notes 2 to 6 go on the header cells of columns
			// 1 to 5, in order.
			NoteElement note = new NoteElement(subHeader, page);
			note.Index = 1;
			note.Note = "Указываются имеющиеся на отчётную дату срочные обязательства финансового характера на сумму, равную или превышающую 500 000 руб., кредитором или должником по которым является лицо, сведения об обязательствах которого представляются";
			page.Notes.Add(note);
			note = new NoteElement(table.Cells.Where(x => x.Row == 0 && x.Column == 1).FirstOrDefault().Text, page);
			note.Index = 2;
			note.Note = "Указывается существо обязательства (заем, кредит и другие)";
			page.Notes.Add(note);
			note = new NoteElement(table.Cells.Where(x => x.Row == 0 && x.Column == 2).FirstOrDefault().Text, page);
			note.Index = 3;
			note.Note = "Указывается вторая сторона обязательства: кредитор или должник, его фамилия, имя и отчество (наименование юридического лица), адрес";
			page.Notes.Add(note);
			note = new NoteElement(table.Cells.Where(x => x.Row == 0 && x.Column == 3).FirstOrDefault().Text, page);
			note.Index = 4;
			note.Note = "Указываются основание возникновения обязательства, а также реквизиты (дата, номер) соответствующего договора или акта";
			page.Notes.Add(note);
			note = new NoteElement(table.Cells.Where(x => x.Row == 0 && x.Column == 4).FirstOrDefault().Text, page);
			note.Index = 5;
			note.Note = "Указываются сумма основного обязательства (без суммы процентов) и размер обязательства по состоянию на отчётную дату. Для обязательств, выраженных в иностранной валюте, сумма указывается в рублях по курсу Банка России на отчётную дату";
			page.Notes.Add(note);
			note = new NoteElement(table.Cells.Where(x => x.Row == 0 && x.Column == 5).FirstOrDefault().Text, page);
			note.Index = 6;
			note.Note = "Указываются годовая процентная ставка обязательства, заложенное в обеспечение обязательства имущество, выданные в обеспечение обязательства гарантии и поручительства";
			page.Notes.Add(note);
			return page;
		}

		protected override XmlNode GetXmlNode(object value)
		{
			FinancialObligation obligation = (FinancialObligation)value;
			// Turns the item's place in the list into a 1-based XPath position. A missing item
			// gives position 0, and SelectSingleNode then returns null.
			int position = PageData.FinancialObligation.IndexOf(obligation) + 1;
			return Xml.SelectSingleNode(string.Format("//СрочноеОбязательство[position()={0}]", position));
		}

		protected override void CreateDataRow(object asset, int row, int index, TableElement table, double fontSize)
		{
			FinancialObligation obligation = (FinancialObligation)asset;
			table.AddCell(row, 0, !_lastRow ? index.ToString() : PageData.FinancialObligation.Count.ToString(), TextAlignment.Center, FontWeights.Bold, false);
			table.AddCell(row, 1, obligation.Content, TextAlignment.Left, FontWeights.Bold, false);
			table.AddCell(row, 2, obligation.CredirorOrDebtor, TextAlignment.Left, FontWeights.Bold, false);
			table.AddCell(row, 3, obligation.Grounds, TextAlignment.Left, FontWeights.Bold, false);
			// Shows the principal sum and the current size in one cell, separated by " /" and a
			// line break, each formatted with grouped digits and two decimals.
			table.AddCell(row, 4, string.Format("{0} /\n{1}", obligation.Sum.ToString("### ### ### ##0.00"), obligation.Size.ToString("### ### ### ##0.00")), TextAlignment.Right, FontWeights.Bold, false);
			table.AddCell(row, 5, obligation.Conditions, TextAlignment.Left, FontWeights.Bold, false);
		}

		/// <summary>
		/// Stacks the signature block below the first table on the page. The confirmation sits 30
		/// below the table, and the signature box 10 below the confirmation.
		/// </summary>
		void AddSign(PageVisual page)
		{
			TableElement table = page.Elements.OfType<TableElement>().ToList()[0];
			_confirmation.Location = new Point(Padding.Left + 10, table.Location.Y + table.Height + 30);
			page.Elements.Add(_confirmation);
			_date.Text = PageData.SignDate.ToString("d MMMM yyyy г.");
			// Centres the date vertically on the signature box: box top + height - height/2 - date
			// height/2. For example, a 60-high box and a 12-high date put the date 24 below the
			// box top.
			_date.Location = new Point(Padding.Left + 10, table.Location.Y + table.Height + 30 + 10 + _confirmation.Height + _table.Cells[0].Height - _table.Cells[0].Height / 2 - _date.Height / 2);
			page.Elements.Add(_date);
			_table.Location = new Point(Padding.Left + 150, table.Location.Y + table.Height + 30 + 10 + _confirmation.Height);
			// The cell keeps its own location, so it is moved along with the table.
			_table.Cells[0].Location = _table.Location;
			page.Elements.Add(_table);
			// Centres the caption under the box, 2 units below it. The receiver line then sits 15
			// below the caption.
			_signCaption.Location = new Point(_table.Location.X + _table.Width / 2 - _signCaption.TextWidth / 2, _table.Location.Y + _table.Height + 2);
			page.Elements.Add(_signCaption);
			_receiverSign.Location = new Point(Padding.Left, _signCaption.Location.Y + _signCaption.Height + 15);
			page.Elements.Add(_receiverSign);
		}

		protected override void CreatePage()
		{
			if (PageData != null && PageData.FinancialObligation != null)
			{
				PageVisual page = InitNewPage(false, StartPage);
				AddContentToTable(PageData.FinancialObligation, ref page);
				TableElement table = page.Elements.OfType<TableElement>().ToList()[0];
				// Tests whether the table bottom goes below the space left once the signature
				// block and 60 units of gaps are reserved.
				if (table.Location.Y + table.Height > page.BottomBoundOfData - 20 - _confirmation.Height - _table.Height - _receiverSign.Height - 40)
				{
					// Removes row number RowCount, then closes and emits the current page. The
					// last obligation is re-added on the next page.
					table.RemoveRow(table.RowCount);
					_xml = string.Format("{0}</{1}>", _xml, Description);
					_pageBreak = true;
					OnPageCreated(page, _xml);
				}
				// Runs whenever _pageBreak is set, whether it was set just above or was already
				// set when AddContentToTable returned.
				if (_pageBreak)
				{
					_pageBreak = false;
					_lastRow = true;
					page = InitNewPage(true, ++_currentPageNumber);
					// Shrinks the usable height of the new page by the signature block, so the
					// re-added row cannot crowd it out.
					page.BottomBoundOfData -= 20 + _confirmation.Height + _table.Height + _receiverSign.Height + 40;
					List<FinancialObligation> lastObligation = new List<FinancialObligation>();
					lastObligation.Add(PageData.FinancialObligation[PageData.FinancialObligation.Count - 1]);
					AddContentToTable(lastObligation, ref page);
				}
				// Marks whichever page is current as the last one, the only page that gets the
				// signature block.
				page.IsLastPage = true;
				AddSign(page);
				_xml = string.Format("{0}</{1}>", _xml, Description);
				OnPageCreated(page, _xml);
			}
		}
	}
}
