using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using System.Printing;
using ZendaRen.SpravkaBK.Reporting.DataAccess;
using log4net;
using System.Xml;

namespace ZendaRen.SpravkaBK.Reporting
{
	/// <summary>
	/// Класс - контрол, позволяющий выводить на экран и печатать справку о доходах.
	/// </summary>
	public class DeclarationControl : Control
	{
		/// <summary>
		/// Журнал.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);
		/// <summary>
		/// Свойство зависимости для <see cref="CurrentPageNumber"/>.
		/// </summary>
		public static DependencyProperty CurrentPageNumberProperty = DependencyProperty.Register("CurrentPageNumber", typeof(Int32), typeof(DeclarationControl), new FrameworkPropertyMetadata(-1, OnCurrentPageNumberChanged));
		/// <summary>
		/// Свойство зависимости для <see cref="Scale"/>.
		/// </summary>
		public static DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(Double), typeof(DeclarationControl), new FrameworkPropertyMetadata(1.0, OnScaleChanged));
		/// <summary>
		/// Свойство зависимости для <see cref="PrintAddress"/>.
		/// </summary>
		public static DependencyProperty PrintAddressProperty = DependencyProperty.Register("PrintAddress", typeof(Boolean), typeof(DeclarationControl), new FrameworkPropertyMetadata(false, OnPrintAddressChanged));
		/// <summary>
		/// Коллекция страниц контрола.
		/// </summary>
		private readonly UIElementCollection _pages;
		/// <summary>
		/// Доступный для печати принтер.
		/// </summary>
		private LocalPrintServer _lps;
		/// <summary>
		/// Данные о декларации.
		/// </summary>
		private Report _reportData;
		/// <summary>
		/// Объект, выполняющий инициализацию страниц декларации.
		/// </summary>
		private DeclarationInitializer _di;
		/// <summary>
		/// All pages of the loaded declaration, in order. Only the page at CurrentPageNumber - 1 is
		/// ever placed in _pages. The list is replaced as a whole, not refilled, when a declaration
		/// is built.
		/// </summary>
		private List<PageVisual> _internalPages;
		/// <summary>
		/// Свойство зависимости для <see cref="PagesCount"/>.
		/// </summary>
		private static readonly DependencyPropertyKey PagesCountPropertyKey = DependencyProperty.RegisterReadOnly("PagesCount", typeof(Int32), typeof(DeclarationControl), null);
		/// <summary>
		/// Свойство зависимости для <see cref="PagesCount"/>.
		/// </summary>
		public static DependencyProperty PagesCountProperty = PagesCountPropertyKey.DependencyProperty;

		/// <summary>
		/// Выполняется при изменении значения свойства <see cref="PrintAddress"/>.
		/// </summary>
		/// <param name="d">Объект, у которого свойство изменило свое значение.</param>
		/// <param name="e">Информация о событии.</param>
		private static void OnPrintAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Every change discards the shown pages and rebuilds the selected declaration with a
			// new initializer, because PrintAddress is handed to an initializer only when it is
			// created.
			var dc = d as DeclarationControl;
			if (dc != null)
			{
				dc._pages.Clear();
				dc._internalPages.Clear();
				dc._di = new DeclarationInitializer(new System.Windows.Size(dc.PageWidth, dc.PageHeight), dc.Padding);
				// In the designer the initializer keeps its own PrintAddress value.
				if (!DesignerProperties.GetIsInDesignMode(dc))
				{
					dc._di.PrintAddress = (Boolean)e.NewValue;
				}
				// Handlers are attached before Declaration is assigned, so a result raised during
				// that assignment reaches this control.
				dc._di.DeclarationCreated += dc._di_DeclarationCreated;
				dc._di.Error += _di_Error;
				dc._di.Declaration = dc.ReportData;
			}
		}

		/// <summary>
		/// Кисть для нумерации страниц.
		/// </summary>
		public Brush PageNumberBrush { get; set; }
		/// <summary>
		/// Кисть для подписи.
		/// </summary>
		public Brush SignBrush { get; set; }
		/// <summary>
		/// Кисть для кода на штрих-коде EAN13.
		/// </summary>
		public Brush Ean13DigitsBrush { get; set; }
		/// <summary>
		/// Кисть для рамок.
		/// </summary>
		public Brush BoxBrush { get; set; }

		/// <summary>
		/// Пробрасывает ошибку, возникшую при инициализации страниц декларации.
		/// </summary>
		/// <param name="sender">Сендер.</param>
		/// <param name="e">Информация об ошибке.</param>
		private static void _di_Error(object sender, ErrorEventArgs e)
		{
			// The error becomes an exception in whatever code raised the Error event.
			throw e.Error;
		}

		/// <summary>
		/// Выполняется при изменении значения свойства <see cref="Scale"/>.
		/// </summary>
		/// <param name="d">Объект, у которого свойство изменило свое значение.</param>
		/// <param name="e">Информация о событии.</param>
		private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var declarationControl = d as DeclarationControl;

			if (declarationControl != null)
			{
				// Only the height gets the margin, once per side. At Scale 1 the control is about
				// 793.7 wide by 1132.5 high (1122.5 + 2 × 5).
				declarationControl.Height = declarationControl.PageHeight * (double)e.NewValue + DeclarationControl.margin * 2;
				declarationControl.Width = declarationControl.PageWidth * (double)e.NewValue;
				declarationControl._internalPages.ForEach(x => x.Scale = (double)e.NewValue);
				if (declarationControl.Pages.Count > 0)
				{
					// Requires CurrentPageNumber between 1 and the page count whenever a page is
					// shown.
					var currentPage = declarationControl._internalPages[declarationControl.CurrentPageNumber - 1];
					// The shown page is swapped for the current one from _internalPages, so Pages
					// afterwards holds exactly that one page.
					var pageVisual = (PageVisual)declarationControl.Pages[0];
					declarationControl.RemoveChild(pageVisual);
					declarationControl.Pages.Clear();
					declarationControl.AddChild(currentPage);
				}
			}
		}

		/// <summary>
		/// Выполняется при изменении значения свойства <see cref="CurrentPageNumber"/>.
		/// </summary>
		/// <param name="d">Объект, у которого свойство изменило свое значение.</param>
		/// <param name="e">Информация о событии.</param>
		private static void OnCurrentPageNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var dc = d as DeclarationControl;
			// Numbers below 1 are ignored. Changes made while no pages are built are also ignored;
			// the page for the current number is added once the declaration is created. A number
			// above the page count throws from the list indexer.
			if (dc != null && (int)e.NewValue >= 1 && dc._internalPages.Count > 0)
			{
				var page = dc._internalPages[(int)e.NewValue - 1];

				// Nothing is removed on the first change from the default -1.
				if ((int)e.OldValue > 0 && dc.Pages.Count > 0)
				{
					var pageVisual = (PageVisual)dc.Pages[0];
					dc.RemoveChild(pageVisual);
					dc.Pages.Clear();
				}
				dc.AddChild(page);
			}
		}

		/// <summary>
		/// Ширина страницы A4 (210 мм) в аппаратно-независимых пикселах.
		/// </summary>
		public double PageWidth
		{
			get
			{
				// 210 mm / 25.4 mm per inch × 96 units per inch ≈ 793.7.
				return 210 / 25.4 * 96;
			}
		}
		/// <summary>
		/// Высота страницы A4 (297 мм) в аппаратно-независимых пикселах.
		/// </summary>
		public double PageHeight
		{
			get
			{
				// 297 mm / 25.4 × 96 ≈ 1122.5.
				return 297 / 25.4 * 96;
			}
		}
		/// <summary>
		/// Сдвиг страницы по вертикали и горизонтали.
		/// </summary>
		private const double margin = 5;
		/// <summary>
		/// Определяет, какая страница в данный момент отображается для просмотра.
		/// </summary>
		public int CurrentPageNumber
		{
			// One-based. The metadata default -1 means no page is selected.
			get { return (int)GetValue(CurrentPageNumberProperty); }
			set { SetValue(CurrentPageNumberProperty, value); }
		}
		/// <summary>
		/// Получает общее количество страниц в текущей декларации.
		/// </summary>
		public int TotalPagesInSelectedDeclaration
		{
			get { return _internalPages.Count; }
		}
		/// <summary>
		/// Количество страниц.
		/// </summary>
		public int PagesCount
		{
			get { return (int)GetValue(PagesCountProperty); }
			// Read-only dependency property, settable only through the key from inside the
			// control. It takes the initializer's count, whereas TotalPagesInSelectedDeclaration
			// counts the stored pages.
			private set { SetValue(PagesCountPropertyKey, value); }
		}
		/// <summary>
		/// Список данных о декларациях.
		/// </summary>
		public List<Report> Declarations { get; set; }
		/// <summary>
		/// Индекс выбранной декларации.
		/// </summary>
		private int _selectedDeclarationIndex = -1;
		/// <summary>
		/// Negative values and the current value are ignored. The selection can therefore never
		/// return to -1, and reselecting the same index does not reload. Declarations must be set
		/// and contain the index. Each selection builds a new initializer with the current page
		/// size, Padding and PrintAddress.
		/// </summary>
		public int SelectedDeclarationIndex
		{
			get { return _selectedDeclarationIndex; }
			set
			{
				if (_selectedDeclarationIndex != value && value > -1)
				{
					_selectedDeclarationIndex = value;
					_di = new DeclarationInitializer(new System.Windows.Size(PageWidth, PageHeight), Padding);
					if (!DesignerProperties.GetIsInDesignMode(this))
					{
						_di.PrintAddress = PrintAddress;
					}
					_di.DeclarationCreated += _di_DeclarationCreated;
					_di.Error += _di_Error;
					ReportData = Declarations[_selectedDeclarationIndex];
				}
			}
		}
		/// <summary>
		/// Данные о декларации.
		/// </summary>
		public Report ReportData
		{
			get
			{
				return _reportData;
			}
			set
			{
				// Throws NullReferenceException if assigned before any initializer exists, that
				// is, before SelectedDeclarationIndex or PrintAddress was first set. Old pages are
				// cleared before the new declaration is handed over.
				_reportData = value;
				_pages.Clear();
				_internalPages.Clear();
				_di.Declaration = _reportData;

			}
		}
		/// <summary>
		/// Получает коллекцию страниц контрола.
		/// </summary>
		public UIElementCollection Pages
		{
			get { return _pages; }
		}
		/// <summary>
		/// Текущая страница.
		/// </summary>
		public PageVisual CurrentPage
		{
			get
			{
				// Throws when CurrentPageNumber is outside 1 to the page count.
				return _internalPages[CurrentPageNumber - 1];
			}
		}
		/// <summary>
		/// Шрифт, используемый для печати декларации.
		/// </summary>
		public Typeface Typeface { get; set; }
		/// <summary>
		/// Дата печати.
		/// </summary>
		public DateTime PrintingDate { get; set; }
		/// <summary>
		/// Возвращает принт-сервер.
		/// </summary>
		public LocalPrintServer PrintServer
		{
			get { return _lps; }
		}
		/// <summary>
		/// Коэффициент масштабирования.
		/// </summary>
		public double Scale
		{
			get { return (double)GetValue(ScaleProperty); }
			set { SetValue(ScaleProperty, value); }
		}
		/// <summary>
		/// Необходимо ли печатать статус резервных данных.
		/// </summary>
		public Boolean PrintAddress
		{
			get { return (Boolean)GetValue(PrintAddressProperty); }
			set { SetValue(PrintAddressProperty, value); }
		}

		public DeclarationControl()
		{
			// The collections are created first because setting CurrentPageNumber below runs
			// OnCurrentPageNumberChanged, which reads _internalPages.
			_internalPages = new List<PageVisual>();
			// The control is both visual and logical parent of the pages in this collection.
			_pages = new UIElementCollection(this, this);
			FontSize = 10;
			Typeface = new Typeface("Arial");
			FontWeight = FontWeights.Bold;
			SnapsToDevicePixels = true;
			// Scale is still at its default of 1.0 here.
			Height = PageHeight * Scale + margin * 2;
			Width = PageWidth * Scale;

			// Padding is read only when an initializer is created, so later changes apply from the
			// next rebuild. The 95 and 38 units are about 25.1 mm and 10.1 mm.
			Padding = new Thickness(95, 0, 38, 0);
			// Changes -1 to 1. No pages exist yet, so nothing is shown until a declaration is
			// built.
			CurrentPageNumber = 1;
		}

		/// <summary>
		/// Вызывается после создания результата со страницами декларации.
		/// </summary>
		/// <param name="sender">Сендер.</param>
		/// <param name="e">Параметры.</param>
		void _di_DeclarationCreated(object sender, DeclarationCreatedEventArgs e)
		{
			// Scale and brushes are copied onto the pages as they stand now. Changing a brush
			// property afterwards does not affect pages already built.
			e.Pages.ForEach(
				x =>
				{
					x.Scale = Scale;
					x.SignBrush = SignBrush;
					x.PageNumberBrush = PageNumberBrush;
					x.EAN13DigitsBrush = Ean13DigitsBrush;
					x.BoxBrush = BoxBrush;
				});
			_internalPages = e.Pages;
			PagesCount = _di.PagesCount;
			// If the current number exceeds the new page count, nothing is shown and the number is
			// left as it is.
			if (CurrentPageNumber != -1 && CurrentPageNumber <= _internalPages.Count)
			{
				AddChild(_internalPages[CurrentPageNumber - 1]);
			}
		}
		/// <summary>
		/// Добавляет указанную страницу в коллекцию дочерних визуальных объектов.
		/// </summary>
		/// <param name="element">Визуальный объект.</param>
		public void AddChild(PageVisual element)
		{
			// Keeps the same page from being added twice.
			if (_pages.Contains(element))
			{
				return;
			}
			_pages.Add(element);
			AddLogicalChild(element);
		}
		/// <summary>
		/// Удаляет указанную страницу из коллекции дочерних визуальных объектов.
		/// </summary>
		/// <param name="element">Визуальный объект.</param>
		public void RemoveChild(PageVisual element)
		{
			if (_pages.Contains(element))
			{
				_pages.Remove(element);
				RemoveVisualChild(element);
			}
		}
		/// <summary>
		/// Возвращает количество дочерних визуальных объектов.
		/// </summary>
		protected override int VisualChildrenCount
		{
			// Must stay in step with _pages, so layout and rendering see only the displayed page.
			get { return _pages.Count; }
		}
		/// <summary>
		/// Возвращает дочерний визуальный объект для указанного индекса.
		/// </summary>
		/// <param name="index">Индекс.</param>
		/// <returns>Визуальный объект.</returns>
		protected override Visual GetVisualChild(int index)
		{
			return _pages[index];
		}
		/// <summary>
		/// Обрабатывает событие, которое возникает при изменении габаритов страницы.
		/// </summary>
		/// <param name="availableSize">Доступные габариты.</param>
		/// <returns>Готовые габариты.</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			Size desiredSize = new Size(0, 0);
			// With nothing shown, the control asks for zero size; the explicit Width and Height
			// set from Scale still apply.
			if (CurrentPageNumber > 0 && _pages.Count > 0)
			{
				UIElement child = _pages[0];
				child.Measure(availableSize);
				desiredSize = child.DesiredSize;
			}
			return desiredSize;
		}
		/// <summary>
		/// Обрабатывает событие, которое возникает при изменении габаритов страницы, когда объект витает в виде.
		/// </summary>
		/// <param name="finalSize">Конечный размер.</param>
		/// <returns>Конечный размер.</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			if (CurrentPageNumber > 0 && _pages.Count > 0)
			{
				UIElement child = _pages[0];
				// The page is placed at the origin at its own desired size, whatever finalSize is.
				child.Arrange(new Rect(new Point(0, 0), child.DesiredSize));
			}
			return finalSize;
		}

		/// <summary>
		/// The control draws nothing itself; only the page child renders.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
		}

		/// <summary>
		/// Печатает все декларации.
		/// </summary>
		/// <param name="printQueue">Объект очереди печати.</param>
		/// <param name="printTicket">Объект настроек принтера.</param>
		public void PrintAll(PrintQueue printQueue, PrintTicket printTicket)
		{
			// Each declaration is loaded in turn through SelectedDeclarationIndex and its pages
			// are copied right after. This collects pages only if the initializer fills
			// _internalPages before the setter returns.
			var pages = new List<PageVisual>();
			var selected = SelectedDeclarationIndex;
			var i = 0;
			Declarations.ForEach(
				x =>
				{
					SelectedDeclarationIndex = i;
					// Copies are taken because _internalPages is replaced on the next selection.
					_internalPages.ForEach(k => pages.Add((PageVisual)k.Clone()));
					i++;
				});
			// If nothing was selected before (-1), this assignment is ignored and the last
			// declaration stays loaded.
			SelectedDeclarationIndex = selected;
			SendToPrinter(pages, printQueue, printTicket);
		}

		/// <summary>
		/// Печатает выбранный диапазон страниц.
		/// </summary>
		/// <param name="printQueue">Объект очереди печати.</param>
		/// <param name="pageRange">Диапазон печатаемых страниц.</param>
		/// <param name="ticket">Объект настроек принтера.</param>
		public void Print(PrintQueue printQueue, PageRange pageRange, PrintTicket ticket)
		{
			// Filters on each page's PageNumber, inclusive at both ends, not on list position. A
			// range matching no page sends an empty list.
			var pages =
				from p in _internalPages
				where p.PageNumber >= pageRange.PageFrom && p.PageNumber <= pageRange.PageTo
				select (PageVisual)p.Clone();
			SendToPrinter(pages.ToList(), printQueue, ticket);
		}

		/// <summary>
		/// Отправляет принтеру декларацию на печать.
		/// </summary>
		/// <param name="printQueue">Объект очереди печати.</param>
		/// <param name="ticket">Объект настроек.</param>
		public void Print(PrintQueue printQueue, PrintTicket ticket)
		{
			List<PageVisual> pages;
			pages = new List<PageVisual>();

			_internalPages.ForEach(x => pages.Add((PageVisual)x.Clone()));

			SendToPrinter(pages, printQueue, ticket);
		}

		private void SendToPrinter(List<PageVisual> pages, PrintQueue printQueue, PrintTicket ticket)
		{
			try
			{
				// A false result cancels printing without a message.
				if (!CheckBeforePrint.Run(pages, printQueue, ticket))
				{
					return;
				}
			}
			catch (NullReferenceException ex)
			{
				// Only NullReferenceException from the check is caught; after the message,
				// printing continues. Other exceptions propagate.
				MessageBox.Show(string.Format("Исключение при проверке параметров печати: message={0}, stack trace={1}", ex.Message,
												ex.StackTrace));
			}
			// Pages are paginated at A4 size whatever the display Scale is.
			var dp = new DeclarationPaginator(PageWidth, PageHeight, pages);
			XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(printQueue);
			writer.Write(dp, ticket);
		}

		/// <summary>
		/// Загружает данные о декларации из файла xml.
		/// </summary>
		/// <param name="xml">XML документ в формате ВОБК.</param>
		public void LoadFromXml(string xml)
		{
			var reports = new List<Report>();

			// Готовим структуру для загрузки всех деклараций
			var xmlDoc = new XmlDocument { XmlResolver = null };
			// With XmlResolver null, external DTDs and entities referenced by the document are not
			// fetched.
			xmlDoc.LoadXml(xml);

			// Общий пролог для всех деклараций
			var attributes = xmlDoc.DocumentElement.SelectNodes("Атрибут[@Имя!=\"Справки\"]");
			// Top-level Атрибут elements other than the one named Справки are copied into every
			// packet. Справка elements are taken from any depth.
			var declarations = xmlDoc.SelectNodes("//Справка");

			// Заполняем данные о декларациях
			// Загружаем по одной декларации при помощи специального метода, используя фиктивный пакет
			foreach (var declaration in declarations)
			{
				// Each Справка is wrapped in a new Пакет root after the shared attributes, so
				// Report.LoadFromXml sees a package with exactly one declaration. With 2 shared
				// attributes and 3 Справка elements, three packets of 3 children each are built.
				var xd = new XmlDocument();
				xd.AppendChild(xd.CreateElement("Пакет"));
				xd.DocumentElement.InnerXml = string.Join(string.Empty, (from XmlNode x in attributes select x.OuterXml).ToArray());
				// += reparses the whole inner XML, so the attributes and the declaration end up as
				// siblings in document order.
				xd.DocumentElement.InnerXml += ((XmlNode)declaration).OuterXml;
				var r = new Report();
				r.LoadFromXml(xd.InnerXml);
				reports.Add(r);
			}
			// The list is replaced but SelectedDeclarationIndex is not reset, so assigning the
			// index already selected will not load the new entry. A document without Справка
			// elements gives an empty list.
			Declarations = reports;
		}
	}
}
