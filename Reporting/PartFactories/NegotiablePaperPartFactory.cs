/*
 * Draws subsection 5.2, the table of other securities, and ends it with the section 5 total cost.
 * CreatePage fills the table from NegotiablePaper. It then checks whether the two-line total still
 * fits below the table. If it does not, the last row is removed, the page is emitted, and a
 * continuation page is started with only the last paper. That page has both its bottom bound and
 * its maximum row height reduced by the total block. AddTotal then places the label and the
 * TotalCost value below whichever table is current, and the page is raised with the closed XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;

namespace ZendaRen.SpravkaBK.Reporting
{
	[Serializable]
	public class NegotiablePaperPartFactory: PageFactoryGeneric<NegotiablePaperDto>
	{
		/// <summary>
		/// When set, CreateDataRow numbers the row with the full list count instead of the running
		/// index, so the moved last paper keeps its number.
		/// </summary>
		bool _lastRow { get; set; }
		/// <summary>
		/// Rebuilt on each page, so the continuation heading can differ from the first.
		/// </summary>
		TextElement _subHeader;
		TextElement _total;
		TextElement _totalValue;

		public override int PartNumber
		{
			get { return 7; }
		}

		public override string ActualPartNumber
		{
			get { return "5.2"; }
		}

		public override string Description
		{
			get { return "ИныеЦенныеБумаги"; }
		}

		protected override bool NeedPrintEmptyRow
		{
			get { return true; }
		}

		public NegotiablePaperPartFactory(Size pageSize, Thickness padding, int startPage, BarcodeService bs): base(pageSize, padding, startPage, bs)
		{
			_total = new TextElement(string.Empty, "Итого по разделу 5 \"Сведения о ценных бумагах\" суммарная декларированная стоимость ценных бумаг, включая доли участия в коммерческих организациях (руб.),", string.Empty);
			_total.Width = 425;
			// "0.00" is only a starting text; AddTotal replaces it with the formatted TotalCost.
			_totalValue = new TextElement(string.Empty, "0.00", string.Empty);
			_totalValue.NeedSeparator = true;
			_totalValue.Width = 280;
		}

		protected override PageVisual InitNewPage(bool isNextPage, int pageNumber)
		{
			PageVisual page = base.InitNewPage(isNextPage, pageNumber);
			_subHeader = new TextElement(string.Empty, string.Format("5.2. Иные ценные бумаги{0}", isNextPage ? " (продолжение)" : string.Empty), string.Empty);
			_subHeader.FontSize = 12;
			_subHeader.FontWeight = FontWeights.Bold;
			_subHeader.Location = new Point(PageSize.Width / 2 - _subHeader.TextWidth / 2, 78);
			_subHeader.Width = _subHeader.TextWidth;
			page.Elements.Add(_subHeader);
			// The six column widths add up to 35+138+140+134+73+140 = 660.
			TableElement table = new TableElement(PageSize.Width - Padding.Left - Padding.Right);
			table.Location = new Point(87, 106);
			table.AddColumn(new TableColumn("№\nп/п", 35));
			table.AddColumn(new TableColumn("Вид ценной\nбумаги", 138));
			table.AddColumn(new TableColumn("Лицо, выпустившее\nценную бумагу", 140));
			table.AddColumn(new TableColumn("Номинальная\nвеличина\nобязательства (руб.)", 134));
			table.AddColumn(new TableColumn("Общее\nколичество", 73));
			table.AddColumn(new TableColumn("Общая стоимость\n(руб.)", 140));
			table.AddCell(1, 0, "1", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 1, "2", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 2, "3", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 3, "4", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 4, "5", TextAlignment.Center, FontWeights.Normal, false);
			table.AddCell(1, 5, "6", TextAlignment.Center, FontWeights.Normal, false);
			// No room is reserved here for the total block. On a continuation page, CreatePage
			// subtracts that room afterwards.
			table.MaxRowHeigth = 720 - (table.Location.Y + table.Height);
			page.Elements.Add(table);
			// Note 1 is attached to the security-type header cell, and note 2 to the total-cost
			// header cell.
			NoteElement note = new NoteElement(table.Cells.Where(x => x.Row == 0 && x.Column == 1).FirstOrDefault().Text, page);
			note.Index = 1;
			note.Note = "Указываются все ценные бумаги по видам (облигации, векселя и другие), за исключением акций, указанных в подразделе 5.1 \"Акции и иное участие в коммерческих организациях и фондах\"";
			page.Notes.Add(note);
			note = new NoteElement(table.Cells.Where(x => x.Row == 0 && x.Column == 5).FirstOrDefault().Text, page);
			note.Index = 2;
			note.Note = "Указывается общая стоимость ценных бумаг данного вида исходя из стоимости их приобретения (если её нельзя определить - исходя из рыночной стоимости или номинальной стоимости). Для обязательств, выраженных в иностранной валюте, стоимость указывается в рублях по курсу Банка России на отчётную дату";
			page.Notes.Add(note);
			return page;
		}

		protected override XmlNode GetXmlNode(object value)
		{
			NegotiablePaper paper = (NegotiablePaper)value;
			// Turns the item's place in the list into a 1-based XPath position. A missing item
			// gives position 0, which matches no node.
			int position = PageData.NegotiablePaper.IndexOf(paper) + 1;
			return Xml.SelectSingleNode(string.Format("//ЦеннаяБумага[position()={0}]", position));
		}

		protected override void CreatePage()
		{
			if (PageData != null && PageData.NegotiablePaper != null)
			{
				PageVisual page = InitNewPage(false, StartPage);
				AddContentToTable(PageData.NegotiablePaper, ref page);
				TableElement table = page.Elements.OfType<TableElement>().ToList()[0];
				// The total block needs its label height, its value height and 15 units of gaps
				// below the table. If these would reach BottomBoundOfData, the last row is moved
				// to a new page.
				if (table.Location.Y + table.Height + _total.Height + _totalValue.Height + 15 >= page.BottomBoundOfData)
				{
					// Removes row number RowCount, then closes and emits the current page. The
					// last paper is re-added on the next page.
					table.RemoveRow(table.RowCount);
					_xml = string.Format("{0}</{1}>", _xml, Description);
					_pageBreak = true;
					OnPageCreated(page, _xml);
				}
				if (_pageBreak)
				{
					_pageBreak = false;
					_lastRow = true;
					page = InitNewPage(true, ++_currentPageNumber);
					// Reserves the total block both in the page bound and in the table's row
					// limit, so the re-added row and the total fit together.
					page.BottomBoundOfData -= _total.Height + _totalValue.Height + 15;
					table = page.Elements.OfType<TableElement>().ToList()[0];
					table.MaxRowHeigth -= _total.Height + _totalValue.Height + 15;
					List<NegotiablePaper> lastPaper = new List<NegotiablePaper>();
					lastPaper.Add(PageData.NegotiablePaper[PageData.NegotiablePaper.Count - 1]);
					AddContentToTable(lastPaper, ref page);
				}
				// Fetches the table again because the page may have been replaced, either by
				// AddContentToTable or by the continuation branch.
				table = page.Elements.OfType<TableElement>().ToList()[0];
				AddTotal(page, table);
				_xml = string.Format("{0}</{1}>", _xml, Description);
				OnPageCreated(page, _xml);
			}
		}

		void AddTotal(PageVisual page, TableElement table)
		{
			// Places the label 10 units below the table, at the page's left padding.
			_total.Location = new Point(page.Padding.Left, table.Location.Y + table.Height + 10);
			page.Elements.Add(_total);
			_totalValue.Text = PageData.TotalCost.ToString("### ### ### ##0.00");
			// The value is drawn in bold only when the total is positive; zero or a negative total
			// keeps the default weight.
			if (PageData.TotalCost > 0)
			{
				_totalValue.FontWeight = FontWeights.Bold;
			}
			// Places the value 5 units below the label.
			_totalValue.Location = new Point(page.Padding.Left, _total.Location.Y + _total.Height + 5);
			page.Elements.Add(_totalValue);
		}

		protected override void CreateDataRow(object asset, int row, int index, TableElement table)
		{
			NegotiablePaper paper = (NegotiablePaper)asset;
			table.AddCell(row, 0, !_lastRow ? index.ToString() : PageData.NegotiablePaper.Count.ToString(), TextAlignment.Center, FontWeights.Bold, false);
			table.AddCell(row, 1, paper.Type, TextAlignment.Left, FontWeights.Bold, false);
			table.AddCell(row, 2, paper.Issuer, TextAlignment.Left, FontWeights.Bold, false);
			table.AddCell(row, 3, paper.NominalValue.HasValue ? string.Format("{0:### ### ### ##0.00}", paper.NominalValue) : string.Empty, TextAlignment.Right, FontWeights.Bold, false);
			// The count is printed with plain ToString, without the digit grouping used in the
			// money columns.
			table.AddCell(row, 4, paper.TotalAamount.HasValue ? paper.TotalAamount.ToString() : string.Empty, TextAlignment.Right, FontWeights.Bold, false);
			table.AddCell(row, 5, paper.TotalCost.HasValue ? string.Format("{0:### ### ### ##0.00}", paper.TotalCost) : string.Empty, TextAlignment.Right, FontWeights.Bold, false);
		}
	}
}
