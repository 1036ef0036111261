/*
 * Builds the title page of the declaration: a fixed header block plus a top-to-bottom column of
 * labelled text fields filled from PageData, with a font-size fallback when the content runs too
 * long. CreatePage creates the service mark, addressee and header first, then calls
 * CreatePageElements, which reads the header's position and appends each field to the shared
 * elements list while moving a cursor point down the page. If the last field ends below the page's
 * data bound, the fields are rebuilt at 8 pt, and if they still overflow an exception is thrown.
 * GetXml separately extracts a trimmed copy of the Справка XML node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace ZendaRen.SpravkaBK.Reporting
{
	[Serializable]
	public class FirstPageFactory : PageFactoryGeneric<FirtsPageDto>
	{
		#region Constructors
		/// <summary>
		/// Only forwards its arguments to the base class, together with the constant 1.
		/// </summary>
		public FirstPageFactory(Size pageSize, Thickness padding, BarcodeService bs)
			: base(pageSize, padding, 1, bs)
		{
		}


		#endregion

		#region IPageFactory Members

		/// <summary>
		/// The title page reports part number 0 and has an empty description.
		/// </summary>
		public override int PartNumber { get { return 0; } }

		public override string ActualPartNumber { get { return "0"; } }

		public override string Description { get { return string.Empty; } }
		#endregion

		#region Class Methods

		/// <summary>
		/// These four header elements are kept in fields so that CreatePage can adjust addressee
		/// and header and re-add all four after the field list is rebuilt.
		/// </summary>
		private TextElement addressee;
		private TextElement header;
		private TextElement preamble;
		/// <summary>
		/// Rebuilt on every CreatePage call and filled by CreatePageElements, so header must be set
		/// and this list created before that method runs.
		/// </summary>
		private List<PageElement> elements;
		private TextElement _updating;

		/// <summary>
		/// Lays out the body fields in reading order, starting 14 units below the header. Each
		/// element gets a copy of the cursor p, because Point is a struct, so later Offset calls
		/// never move elements that were already placed. Most fields use the same width rule: page
		/// width minus the left padding, or 95 if it is zero, minus twice the right padding, or 76
		/// if it is zero. For example, a width of 595 with paddings of 60 and 20 gives
		/// 595-60-40=495, and zero paddings give 595-95-76=424.
		/// </summary>
		private void CreatePageElements(double fontSize)
		{
			Point p;
			TextElement element;

			p = new Point(Padding.Left, ((header.Location.Y + header.Height) + 14));

			//1
			element = new TextElement("Я,",
				string.Format("{0}, {1}, {2}",
					PageData.Talker.Name.FullName,
					PageData.Talker.BirthDay.ToString("dd.MM.yyyy г.р."),
					PageData.Talker.Identity.ToString()),
				"(фамилия, имя, отчество, дата рождения, серия и номер паспорта, дата выдачи и орган, выдавший паспорт)");
			element.FontSize = fontSize;
			element.Location = p;
			element.FontWeight = FontWeights.Bold;
			element.Width = this.PageSize.Width -
				((this.Padding.Left != 0) ? this.Padding.Left : 95) -
				((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
			// Makes the full-name span, which starts the value, bold at a fixed 14 pt whatever
			// fontSize is.
			element.FormattedTextSettings = new[] { new FormattedTextSettings(0, PageData.Talker.Name.FullName.Length, FontWeights.Bold, 14) };
			elements.Add(element);
			p.Offset(0, element.Height + 5);

			// The workplace line appears only when Workplace is non-empty, so an empty workplace
			// takes up no vertical space.
			if (PageData.Talker.Workplace != string.Empty)
			{
				element = new TextElement(string.Empty,
					string.Format("{0}{1}", PageData.Talker.Workplace, (PageData.Talker.Workplace != string.Empty) ? "," : string.Empty),
					string.Empty);
				element.FontSize = fontSize;
				element.NeedSeparator = true;
				element.Location = p;

				element.Width = this.PageSize.Width -
					((this.Padding.Left != 0) ? this.Padding.Left : 95) -
					((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
				element.FontWeight = FontWeights.Bold;

				element.FontSize = fontSize;
				elements.Add(element);
				p.Offset(0, element.Height);
			}
			// For a candidate, the occupation ends with ";" and has no caption, because the
			// caption moves to the following Pretendent line. For any other reason it ends with
			// "," and carries the caption itself.
			element = new TextElement(string.Empty,
				PageData.Talker.Occupation + ((PageData.Reason == SubmitDeclarationReasons.Candidate) ? ";" : ","),
				PageData.Reason != SubmitDeclarationReasons.Candidate ?
					"(место работы (службы), занимаемая (замещаемая) должность; в случае отсутствия места работы (службы) - род занятий; должность, на замещение\nкоторой претендует гражданин (если применимо))" : string.Empty
					);
		
			element.NeedSeparator = true;
			element.Location = p;
			element.Width = this.PageSize.Width -
				((this.Padding.Left != 0) ? this.Padding.Left : 95) -
				((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
			element.FontWeight = FontWeights.Bold;
			element.FontSize = fontSize;
			elements.Add(element);
			// For a candidate no gap is added, so the Pretendent line sits directly under the
			// occupation.
			p.Offset(0, element.Height + ((PageData.Reason == SubmitDeclarationReasons.Candidate) ? 0 : 5));

			if (PageData.Reason == SubmitDeclarationReasons.Candidate)
			{
				element = new TextElement(string.Empty,
					string.Format("{0},", PageData.Talker.Pretendent),
					"(место работы (службы), занимаемая (замещаемая) должность; в случае отсутствия места работы (службы) - род занятий; должность, на замещение\nкоторой претендует гражданин (если применимо))");
				element.NeedSeparator = true;
				element.Location = p;
				element.Width = this.PageSize.Width -
					((this.Padding.Left != 0) ? this.Padding.Left : 95) -
					((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
				element.FontWeight = FontWeights.Bold;
				element.FontSize = fontSize;
				elements.Add(element);
				p.Offset(0, element.Height + 5);
			}

			//2
			element = new TextElement(string.Empty,
				string.Format("зарегистрированный по адресу: {0}", PageData.Talker.Address),
				"(адрес места регистрации)");
			element.FontSize = fontSize;
			element.Location = p;
			element.Width = this.PageSize.Width -
				((this.Padding.Left != 0) ? this.Padding.Left : 95) -
				((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
			element.NeedSeparator = true;
			// The first 30 characters are the literal prefix "зарегистрированный по адресу: " in
			// normal weight, and the address that follows is bold.
			element.FormattedTextSettings = new[]{
				new FormattedTextSettings(0, 30,FontWeights.Normal,fontSize),
				new FormattedTextSettings(30, PageData.Talker.Address.Length,FontWeights.Bold,fontSize)
			};
			elements.Add(element);
			// Adds an extra 15 units of space before the ownership sentence.
			p.Offset(0, element.Height + 10 + 5);

			
			//3
			element = new TextElement(string.Empty,
				"сообщаю сведения о доходах, расходах своих, супруги (супруга), несовершеннолетнего ребёнка (нужное подчеркнуть)",
				string.Empty);
			element.Width = this.PageSize.Width -
				((this.Padding.Left != 0) ? this.Padding.Left : 95) -
				((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
			element.NeedSeparator = false;
			element.FontWeight = FontWeights.Bold;
			element.Location = p;
			// Sets the span of the sentence above that gets a text decoration, chosen by
			// Ownership. If none of the four values matches, a default-constructed setting is
			// still placed in the array.
			FormattedTextSettings underlineSettings = new FormattedTextSettings();
			if (PageData.Ownership == Ownership.Me)
				underlineSettings = new FormattedTextSettings(37, 5, FontWeights.Bold, fontSize) { TextDecoration = new TextDecoration() };
			if (PageData.Ownership == Ownership.Wife)
				underlineSettings = new FormattedTextSettings(44, 7, FontWeights.Bold, fontSize) { TextDecoration = new TextDecoration() };
			if (PageData.Ownership == Ownership.Husband)
				underlineSettings = new FormattedTextSettings(53, 7, FontWeights.Bold, fontSize) { TextDecoration = new TextDecoration() };
			if (PageData.Ownership == Ownership.Child)
				underlineSettings = new FormattedTextSettings(63, 27, FontWeights.Bold, fontSize) { TextDecoration = new TextDecoration() };


			element.FormattedTextSettings = new[] 
			{	
				new FormattedTextSettings(0,111,FontWeights.Normal,fontSize),
				underlineSettings
			};

			elements.Add(element);
			p.Offset(0, element.Height);

			// When Ownership is Me, this and the following relative fields are left as empty
			// values, but they still take up their height and captions. For other ownership values
			// they read from PageData.Relation.
			element = new TextElement(
				string.Empty,
				(PageData.Ownership == Ownership.Me) ?
					string.Empty :
					string.Format("{0}, {1}, {2}", PageData.Relation.Name.FullName,PageData.Relation.BirthDay.ToString("dd.MM.yyyy г.р."), PageData.Relation.Identity.ToString()),
				"(фамилия, имя, отчество, дата рождения, серия и номер паспорта, дата выдачи и орган, выдавший паспорт)");
			element.FontSize = fontSize;

			element.Width = this.PageSize.Width -
				((this.Padding.Left != 0) ? this.Padding.Left : 95) -
				((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
			element.NeedSeparator = true;
			element.FontWeight = FontWeights.Bold;
			element.Location = p;

			// The relative's name is bolded at 14 pt only when a relative applies and Relation is
			// not null.
			if (PageData.Ownership != Ownership.Me && PageData.Relation != null)
			{
				element.FormattedTextSettings = new FormattedTextSettings[] {
					new FormattedTextSettings(0, PageData.Relation.Name.FullName.Length,FontWeights.Bold,14)
				};
			}
			elements.Add(element);
			p.Offset(0, element.Height + 5);
			

			//4
			element = new TextElement(string.Empty, (PageData.Ownership == Ownership.Me) ? string.Empty : PageData.Relation.Address, "(адрес места регистрации)");
			element.FontSize = fontSize;
			element.Width = this.PageSize.Width -
				((this.Padding.Left != 0) ? this.Padding.Left : 95) -
				((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
			element.NeedSeparator = true;
			element.Location = p;
			element.FontWeight = FontWeights.Bold;
			elements.Add(element);
			p.Offset(0, element.Height + 5);

			element = new TextElement(string.Empty, (PageData.Ownership == Ownership.Me) ? string.Empty : PageData.Relation.Workplace, string.Empty);
			element.Width = this.PageSize.Width -
				((this.Padding.Left != 0) ? this.Padding.Left : 95) -
				((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
			element.NeedSeparator = true;
			element.FontSize = fontSize;
			element.FontWeight = FontWeights.Bold;
			element.Location = p;
			elements.Add(element);
			p.Offset(0, element.Height);

			element = new TextElement(string.Empty, (PageData.Ownership == Ownership.Me) ? string.Empty : PageData.Relation.Occupation, "(основное место работы (службы), занимаемая (замещаемая) должность; в случае отсутствия места работы (службы) - род занятий)");
			element.Width = this.PageSize.Width -
				((this.Padding.Left != 0) ? this.Padding.Left : 95) -
				((this.Padding.Right != 0) ? (this.Padding.Right * 2) : 76);
			element.NeedSeparator = true;
			element.FontSize = fontSize;
			element.FontWeight = FontWeights.Bold;
			element.Location = p;
			elements.Add(element);
			p.Offset(0, element.Height + 20);

			//5
			element = new TextElement(string.Empty, "за отчетный период с", string.Empty);
			element.FontSize = fontSize;
			element.Location = p;

			elements.Add(element);
			p.Offset(element.TextWidth + 10, 0);

			element = new TextElement(
							string.Empty,
							PageData.ReportingPeriod.Begin.ToString("dd MMMM yyyy г."),
							string.Empty
							);
			element.FontSize = fontSize;


			element.Width = 130;
			element.TextAlignment = TextAlignment.Center;
			element.FontWeight = FontWeights.Bold;
			element.Location = p;
			elements.Add(element);

			p.Offset(element.Width + 10, 0);
			element = new TextElement(string.Empty, "по", string.Empty);
			element.Location = p;
			elements.Add(element);

			p.Offset(element.TextWidth + 10, 0);
			element = new TextElement(
							string.Empty,
							PageData.ReportingPeriod.End.ToString("dd MMMM yyyy г."),
							string.Empty);
			element.FontSize = fontSize;

			element.Width = 130;
			element.TextAlignment = TextAlignment.Center;
			element.Location = p;
			element.FontWeight = FontWeights.Bold;

			elements.Add(element);
			p.Offset(element.Width, 0);

			element = new TextElement(string.Empty, ", об имуществе,", string.Empty);
			element.FontSize = fontSize;
			element.Location = p;
			elements.Add(element);

			// Returns to the left padding for a new line just below the run.
			p = new Point(Padding.Left, p.Y + element.Height);
			element = new TextElement(string.Empty, "принадлежащем", string.Empty);
			element.FontSize = fontSize;
			element.Location = p;
			elements.Add(element);

			p.Offset(element.TextWidth + 10, 0);
			element = new TextElement(string.Empty,
				PageData.Ownership != Ownership.Me ? PageData.Relation.Name.FullName : PageData.Talker.Name.FullName,
				"(фамилия, имя, отчество)");


			element.FontSize = fontSize;

			element.Location = p;
			// The owner's name fills the rest of the line after the "принадлежащем" label, which
			// is the last element added, and uses the padding without the zero fallbacks.
			element.Width = PageSize.Width -
					(Padding.Left) -
					(Padding.Right) * 2 -
					((TextElement)elements.Last()).TextWidth - 10;
			element.FontWeight = FontWeights.Bold;
			elements.Add(element);

			p = new Point(Padding.Left, p.Y + element.Height);
			element = new TextElement(string.Empty,
				string.Format("на праве собственности, о вкладах в банках, ценных бумагах, об обязательствах имущественного характера по состоянию на {0}", PageData.ReportDate.ToString("dd MMMM yyyy г.")),
				string.Empty);
			element.Location = p;
			// Only the first 119 characters get an explicit normal-weight setting.
			element.FormattedTextSettings = new FormattedTextSettings[] {
				new FormattedTextSettings(0, 119, FontWeights.Normal,fontSize)
			};
			element.Width = PageSize.Width -
					(Padding.Left) -
					(Padding.Right) * 2;

			element.FontSize = fontSize;
			elements.Add(element);
		}

		/// <summary>
		/// Builds the page in a fixed order: the service mark, the addressee, the header positioned
		/// below the addressee, then the body fields at 10 pt. It then checks fit and appends the
		/// four header elements last. Because those four are added after the check, only the body
		/// fields count toward the overflow test.
		/// </summary>
		protected override void CreatePage()
		{
			PageVisual page = InitNewPage(false, 1);
			elements = new List<PageElement>();

			//titul service marks
			string reasonStr = string.Empty;
			// Other gives no reason text and a capitalised " Уточняющая" suffix. RegularYearly
			// gives the campaign text, and every other reason gives "Кандидат". The suffix is
			// added only when IsUpdating is set.
			string updatingStr = PageData.Reason == SubmitDeclarationReasons.Other ? " Уточняющая" : " (уточняющая)";
			if (PageData.Reason != SubmitDeclarationReasons.Other)
				reasonStr = PageData.Reason == SubmitDeclarationReasons.RegularYearly ? "В рамках декларационной кампании" : "Кандидат";

			_updating = new TextElement(
				string.Empty,
				string.Format("{0}{1}", reasonStr, PageData.IsUpdating ? updatingStr : string.Empty),
				string.Empty);
			// A small gray mark at a fixed height of 38, above the addressee, which is fixed at
			// 196.
			_updating.Location = new Point(Padding.Left, 38);
			_updating.Brush = Brushes.Gray;
			_updating.FontSize = 6;

			//Addressee
			addressee = new TextElement(
				"В",
				PageData.Addressee,
				"(указывается наименование кадрового подразделения федерального государственного органа, иного органа или организации)");
			addressee.Location = new Point(Padding.Left, 196);
			addressee.FontWeight = FontWeights.Bold;
			addressee.Width = PageSize.Width -
				(Padding.Left) -
				(Padding.Right) * 2;
			addressee.UnderlinePrefix = false;

			//Header
			header = new TextElement(
				string.Empty,
				"СПРАВКА\nо доходах, расходах, об имуществе и обязательствах имущественного характера",
				string.Empty);
			header.Location = new Point(Padding.Left, addressee.Location.Y + addressee.Height + 10);
			header.TextAlignment = TextAlignment.Center;
			header.Width = PageSize.Width -
					(Padding.Left) -
					(Padding.Right) * 2;
			// Bolds the first 7 characters, "СПРАВКА", at 12 pt, skips the newline at index 7, and
			// sets the rest at 10 pt.
			header.FormattedTextSettings = new[] { 
				new FormattedTextSettings(0, 7, FontWeights.Bold, 12), 
				new FormattedTextSettings(8, header.Text.Length - 8, FontWeights.Normal, 10) 
			};

			CreatePageElements(10);

			//Preamble
			preamble = new TextElement(
				string.Empty,
				"УТВЕРЖДЕНА\nУказом Президента\nРоссийской Федерации\nот 23 июня 2014 г. № 460",
				string.Empty
				);

			// The approval block has a fixed absolute position near the top right and does not
			// depend on the padding.
			preamble.Location = new Point(482, 84);
			preamble.TextAlignment = TextAlignment.Center;

			//size of Elements
			double elementsSize = elements.Sum(x => (x is BarcodeElement ? 0 : x.Height));

			//Y position of last element
			Point lastElementPos = elements[elements.Count - 1].Location;

			// Fit test: the bottom of the last body field is compared with the page's data bound.
			if (lastElementPos.Y + elements[elements.Count - 1].Height > page.BottomBoundOfData)
			{
				addressee.FontSize = 8;
				// The header is placed again from the addressee's current height after the
				// addressee font changes, so the rebuilt fields start below it.
				header.Location = new Point(Padding.Left, addressee.Location.Y + addressee.Height + 10);
				// Clearing the list first is required, because CreatePageElements appends to it
				// and does not replace it.
				elements.Clear();
				CreatePageElements(8);
				if (elements[elements.Count - 1].Location.Y + elements[elements.Count - 1].Height > page.BottomBoundOfData)
				{
					// After the 8 pt retry there is no smaller size, so the page fails with a
					// message asking the user to shorten the data.
					throw new DeclarationPrintingException("Данные на титульном листе выходят за пределы допустимого диапазона.\nИспользуйте общепринятые сокращения, что сократить данные.", null, null);
				}
			}

			elements.Add(_updating);
			elements.Add(addressee);
			elements.Add(header);
			elements.Add(preamble);


			page.Elements = elements;
			// The page is published only after all elements, including the four header elements,
			// are in its list.
			OnPageCreated(page,Xml.InnerXml);
		}


		/// <summary>
		/// Returns a new document holding a deep copy of the first Справка node, so edits do not
		/// touch PageData.Xml. If no such node exists, the document stays empty and the pruning is
		/// skipped.
		/// </summary>
		protected override XmlDocument GetXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlNode node = PageData.Xml.SelectSingleNode("//Справка");
			if (node != null)
			{
				node = node.CloneNode(true);
				doc.LoadXml(node.OuterXml);
			}
			// Names of top-level Атрибут entries, selected by their Имя attribute, that are
			// removed from the copy.
			string[] deleteChapters =
			{
				"Расходы",
				"Доходы",
				"НедвижимоеИмущество",
				"НедвижимоеИмуществоВПользовании",
				"ТранспортныеСредства",
				"Счета",
				"ЦенныеБумаги",
				"ИныеЦенныеБумаги",
				"СрочныеОбязательства",
				"НазваниеПринтера",
			};
			if (node != null)
			{
				
				System.Xml.XPath.XPathNavigator navigator = doc.CreateNavigator();
				System.Xml.XPath.XPathNodeIterator iter;

				foreach (string s in deleteChapters)
				{
					iter = navigator.Select(string.Format("Справка/Атрибут[@Имя=\"{0}\"]", s));
					foreach (System.Xml.XPath.XPathNavigator nav in iter)
					{
						nav.DeleteSelf();
					}
				}

				navigator = doc.CreateNavigator();
				System.Xml.XPath.XPathNodeIterator attributes = navigator.Select("//Атрибут");

				// Copies the matches into a list first, so deleting nodes does not disturb the
				// iteration. When an Атрибут has Хранение="Нет", the navigator is still on the
				// element, so the whole element is deleted. Otherwise a successful MoveToAttribute
				// places the navigator on that attribute, so DeleteSelf removes only the Хранение
				// or Печать attribute.
				foreach (var nav in attributes.OfType<System.Xml.XPath.XPathNavigator>().ToList())
				{
                    if (nav.GetAttribute("Хранение", string.Empty) == "Нет" || nav.MoveToAttribute("Хранение", string.Empty) || nav.MoveToAttribute("Печать", string.Empty))
					{
						nav.DeleteSelf();
					}
					// A second pass over the same navigator that removes a Печать attribute if the
					// navigator can still move to one.
					if (nav.MoveToAttribute("Печать", string.Empty))
					{
						nav.DeleteSelf();
					}
				}
			}


			return doc;
		}

		#endregion

	}
}
