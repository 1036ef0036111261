/*
 * Turns a Report into the list of printable pages of the declaration. Assigning Declaration clears
 * the page list and rebuilds ten section factories that share one BarcodeService. It then builds a
 * DTO for each section and hands it to that section's factory in section order, and every page a
 * factory raises through PageCreated is appended to the shared list. Each later section's
 * StartPage comes from the previous factory's EndPage, so the order of these assignments matters.
 * Failures while filling are reported through Error. Afterwards the pages are numbered from 1 and
 * DeclarationCreated is raised with the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Pairs one section's DTO with the AutoResetEvent that a CreatePartCallback method either
    /// waits on or sets. The callbacks cast their object argument to this type.
    /// </summary>
    internal class State
    {
        public State(DtoBase pageData, AutoResetEvent autoEvent)
        {
            PageData = pageData;
            AutoEvent = autoEvent;
        }

        public DtoBase PageData { get; set; }
        public AutoResetEvent AutoEvent { get; set; }
    }

    /// <summary>
    /// Формирует объект представоения печатной формы справки о доходах,
    /// расходах, имуществе и обязательствах имущественного характера
    /// </summary>
    [Serializable]
    public class DeclarationInitializer : ICloneable
    {
        private Report _declaration;
        private DateTime _printingTime;
        private bool _printAddress;
        private int _pagesCount;

        private BarcodeService _bs;
        /// <summary>
        /// Because of NonSerialized, a deserialized instance gets a zero Thickness here while the
        /// other fields come back, so Padding then hands zero margins to any factories built later.
        /// </summary>
        [NonSerialized]
        private Thickness _padding;

        private FirstPageFactory _firstPage;
        private ProfitPartFactory _profitPart;
        private ExpensesPartFactory _expenses;
        private RealAssetPartFactory _realAsset;
        private MovablePartFactory _movable;
        private AccountsPartFactory _accounts;
        private ShareInBusinessPartFactory _shareInBusiness;
        private NegotiablePaperPartFactory _negotiablePaper;
        private RealAssetObligationPartFactory _realAssetObligation;
        private FinancialObligationPartFactory _financialObligation;

        private List<PageVisual> _pages;

        /// <summary>
        /// Ten events, each created unsignaled in the constructor. CreatePartCallback9 sets the
        /// first nine of them.
        /// </summary>
        AutoResetEvent[] _are = new AutoResetEvent[10];

        /// <summary>
        /// Set by CreatePartCallback5 once its own wait ends.
        /// </summary>
        AutoResetEvent _are1 = new AutoResetEvent(false);

        /// <summary>
        /// Размер страницы
        /// </summary>
        public Size PageSize { get; private set; }
        /// <summary>
        /// Поля страницы
        /// </summary>
        public Thickness Padding { get { return _padding; } private set { _padding = value; } }
        /// <summary>
        /// Количество страниц
        /// </summary>
        public int PagesCount { get { return _pagesCount; } }
        /// <summary>
        /// Время печати
        /// </summary>
        public DateTime PrintingTime { get { return _printingTime; } }
        /// <summary>
        /// Печатать адресс на конверте
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool PrintAddress
        {
            get { return _printAddress; }
            // Only stores the flag and does not rebuild pages. A change reaches the profit and
            // expenses DTOs only on the next Declaration assignment that differs from the current
            // one.
            set
            {
                if (_printAddress != value)
                    _printAddress = value;
            }
        }
        /// <summary>
        /// Модуль формирования штрихкода на декларации
        /// </summary>
        public BarcodeService Barcode { get { return _bs; } }

        /// <summary>
        /// Происходит после заполнения страниц печатной формы декларации
        /// </summary>
        public event EventHandler<DeclarationCreatedEventArgs> DeclarationCreated;

        /// <summary>
        /// Numbers pages 1-based by their position in _pages. With three pages collected, they get
        /// 1, 2 and 3, and PagesCount becomes 3.
        /// </summary>
        private void OnDeclarationCreated()
        {
            for (var i = 1; i <= _pages.Count; i++)
            {
                _pages[i - 1].PageNumber = i;
            }
            _pagesCount = _pages.Count();
            var ev = DeclarationCreated;
            if (ev != null)
            {
                ev(this, new DeclarationCreatedEventArgs(_pages));
            }
        }

        /// <summary>
        /// Устанавливает или возвращает сериализованный объект декларации подлежащий печати
        /// </summary>
        public Report Declaration
        {
            get { return _declaration; }
            // Assigning the value already held returns at once without rebuilding. Otherwise the
            // barcode service gets the new report, the old pages are dropped and fresh factories
            // are built before the sections are filled.
            set
            {
                if (_declaration == value) 
                    return;
                _declaration = value;

                _bs.Declaration = _declaration;
                _pages.Clear();
                InitializeFactories();

                // A failure while filling goes to Error instead of propagating, and
                // DeclarationCreated still fires with whatever pages were collected before it.
                // Assigning null, for example, throws on _declaration.IsUpdating and ends with
                // zero pages.
                try
                {
                    OnDeclarationChanged();
                }
                catch (Exception ex)
                {
                    OnError(ex);
                }

                OnDeclarationCreated();
            }
        }

        public event EventHandler<ErrorEventArgs> Error;    

        int _partsCount = 0;        

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="T:ZendaRen.SpravkaBK.Reporting.DeclarationInitializer"/>
        /// </summary>
        public DeclarationInitializer(Size pageSize, Thickness padding)
        {
            _padding = padding;
            PageSize = pageSize;
            // The timestamp is taken once here and reused for every section and for every later
            // rebuild. Clones copy it too.
            _printingTime = DateTime.Now;
            _pages = new List<PageVisual>();

            for (var i = 0; i < _are.Length; i++)
            {
                _are[i] = new AutoResetEvent(false);
            }

            _bs = new BarcodeService();

            InitializeFactories();
        }

        /// <summary>
        /// Each factory gets the current PageSize and Padding and the shared BarcodeService. All
        /// but the first-page factory also get their section number, 2 through 10. Both events of
        /// every factory are wired to this instance, so their pages land in this instance's list.
        /// </summary>
        private void InitializeFactories()
        {
            _firstPage = new FirstPageFactory(PageSize, Padding, _bs);
            _firstPage.PageCreated += OnPageCreated;
            _firstPage.PartCreated += OnPartCreated;
            _profitPart = new ProfitPartFactory(PageSize, Padding, 2, _bs);
            _profitPart.PageCreated += OnPageCreated;
            _profitPart.PartCreated += OnPartCreated;
            _expenses = new ExpensesPartFactory(PageSize, Padding, 3, _bs);
            _expenses.PageCreated += OnPageCreated;
            _expenses.PartCreated += OnPartCreated;
            _realAsset = new RealAssetPartFactory(PageSize, Padding, 4, _bs);
            _realAsset.PageCreated += OnPageCreated;
            _realAsset.PartCreated += OnPartCreated;
            _movable = new MovablePartFactory(PageSize, Padding, 5, _bs);
            _movable.PageCreated += OnPageCreated;
            _movable.PartCreated += OnPartCreated;
            _accounts = new AccountsPartFactory(PageSize, Padding, 6, _bs);
            _accounts.PageCreated += OnPageCreated;
            _accounts.PartCreated += OnPartCreated;
            _shareInBusiness = new ShareInBusinessPartFactory(PageSize, Padding, 7, _bs);
            _shareInBusiness.PageCreated += OnPageCreated;
            _shareInBusiness.PartCreated += OnPartCreated;
            _negotiablePaper = new NegotiablePaperPartFactory(PageSize, Padding, 8, _bs);
            _negotiablePaper.PageCreated += OnPageCreated;
            _negotiablePaper.PartCreated += OnPartCreated;
            _realAssetObligation = new RealAssetObligationPartFactory(PageSize, Padding, 9, _bs);
            _realAssetObligation.PageCreated += OnPageCreated;
            _realAssetObligation.PartCreated += OnPartCreated;
            _financialObligation = new FinancialObligationPartFactory(PageSize, Padding, 10, _bs);
            _financialObligation.PageCreated += OnPageCreated;
            _financialObligation.PartCreated += OnPartCreated;
        }

        private void OnPartCreated(object sender, PartCreatedEventArgs e)
        {
        }

        /// <summary>
        /// Pages are appended in the order the factories raise them, and each page is tied back to
        /// this initializer through Owner.
        /// </summary>
        private void OnPageCreated(object sender, PageCreatedEventArgs e)
        {
            _pages.Add(e.Page);
            e.Page.Owner = this;
        }

        /// <summary>
        /// Builds one ReserveData object and attaches that same instance to all ten DTOs. It then
        /// fills the sections in order, from the first page to financial obligations.
        /// </summary>
        private void OnDeclarationChanged()
        {
            var reserveData = new ReserveData
            {
                ТипСправки = _declaration.IsUpdating ? SpravkaType.Уточняющая : SpravkaType.Основная,
                Фио = _declaration.Talker.Name.FullName,
                ДатаРождения = _declaration.Talker.BirthDay,
                ОтчетныйПериодНачало = _declaration.ReportingPeriod.Begin,
                ДатаОтчета = _declaration.ReportDate,
                ЗаполняетсяНа = _declaration.Ownership
            };
            // When Ownership is Talker, the identity, address and job come from Talker. For any
            // other Ownership they come from Relation, and its name and birth date are recorded as
            // well. Relation must then be non-null, or filling stops through Error.
            if (_declaration.Ownership == Ownership.Talker)
            {
                reserveData.УдостоверениеЛичностиСерияНомер = _declaration.Talker.Identity.FullNumber;
                reserveData.УдостоверениеЛичностиДатаВыдачи = _declaration.Talker.Identity.DateOfIssue;
                reserveData.РегистрацияАдрес = _declaration.Talker.ReserveDataAddress;
                reserveData.ЗанятостьНазваниеОрганизации = _declaration.Talker.Workplace;
                reserveData.ЗанятостьДолжность = _declaration.Talker.Occupation;
            }
            else
            {
                reserveData.УдостоверениеЛичностиСерияНомер = _declaration.Relation.Identity.FullNumber;
                reserveData.УдостоверениеЛичностиДатаВыдачи = _declaration.Relation.Identity.DateOfIssue;
                reserveData.РегистрацияАдрес = _declaration.Relation.ReserveDataAddress;
                reserveData.ЗанятостьНазваниеОрганизации = _declaration.Relation.Workplace;
                reserveData.ЗанятостьДолжность = _declaration.Relation.Occupation;
                reserveData.РодственникФио = _declaration.Relation.Name.FullName;
                reserveData.РодственникДатаРождения = _declaration.Relation.BirthDay;
            }

            var firstPageData = new FirtsPageDto { ReserveData = reserveData };
            firstPageData.Addressee = _declaration.Addressee;
            firstPageData.Ownership = _declaration.Ownership;
            firstPageData.Talker = _declaration.Talker;
            firstPageData.Relation = _declaration.Relation;
            firstPageData.Xml = _declaration.Xml;
            firstPageData.ReportingPeriod = _declaration.ReportingPeriod;
            firstPageData.PrintingTime = _printingTime;
            firstPageData.IsUpdating = _declaration.IsUpdating;
            firstPageData.Reason = _declaration.Reason;
            firstPageData.ReportDate = _declaration.ReportDate;


            _firstPage.StartPage = 1;
            _firstPage.PageData = firstPageData;

            var profitPageData = new ProfitDto { ReserveData = reserveData };
            profitPageData.Profit = _declaration.Profit;
            profitPageData.Ownership = _declaration.Ownership;
            profitPageData.Xml = _declaration.Xml;
            profitPageData.PrintingTime = _printingTime;
            profitPageData.PrintAddress = PrintAddress;
            profitPageData.PrinterName = _declaration.PrinterName;


            // Unlike the later sections, the profit section starts at a fixed page 2 rather than
            // after _firstPage.EndPage.
            _profitPart.StartPage = 2;
            _profitPart.PageData = profitPageData;

            var expensesData = new ExpensesDto { ReserveData = reserveData };
            expensesData.Expenses = _declaration.Expenses;
            expensesData.Xml = _declaration.Xml;
            expensesData.Ownership = _declaration.Ownership;
            expensesData.PrintingTime = _printingTime;
            expensesData.PrintAddress = PrintAddress;

            // From here on, each section starts right after the previous factory's EndPage, which
            // is read after that factory has received its data. If the profit part ends on page 3,
            // expenses start on page 4. Reordering these blocks would read EndPage before the
            // preceding factory has its data.
            _expenses.StartPage = _profitPart.EndPage + 1;
            _expenses.PageData = expensesData;

            var assetData = new RealAssetDto { ReserveData = reserveData };
            // Asset items are split by runtime type: RealAsset items go to this section and
            // Movable items to the next. Items of neither type appear in neither section, and a
            // null Asset leaves both lists null.
            if (_declaration.Asset != null)
            {
                assetData.RealAsset = _declaration.Asset.OfType<RealAsset>().ToList();
            }
            assetData.Ownership = _declaration.Ownership;
            assetData.Xml = _declaration.Xml;
            assetData.PrintingTime = _printingTime;
            _realAsset.StartPage = _expenses.EndPage + 1;
            _realAsset.PageData = assetData;

            var movableData = new MovableDto { ReserveData = reserveData };
            if (_declaration.Asset != null)
            {
                movableData.Movable = _declaration.Asset.OfType<Movable>().ToList();
            }
            movableData.Xml = _declaration.Xml;
            movableData.Ownership = _declaration.Ownership;
            movableData.PrintingTime = _printingTime;
            _movable.StartPage = _realAsset.EndPage + 1;
            _movable.PageData = movableData;

            var accountsData = new AccountsDto { ReserveData = reserveData };
            if (_declaration.Accounts != null)
            {
                accountsData.Accounts = _declaration.Accounts;
            }
            accountsData.Xml = _declaration.Xml;
            accountsData.Ownership = _declaration.Ownership;
            accountsData.PrintingTime = _printingTime;
            _accounts.StartPage = _movable.EndPage + 1;
            _accounts.PageData = accountsData;

            var shareInBusinessData = new ShareInBusinessDto { ReserveData = reserveData };
            if (_declaration.ShareInBusiness != null) {
                shareInBusinessData.ShareInBusiness = _declaration.ShareInBusiness;
            }
            shareInBusinessData.Xml = _declaration.Xml;
            shareInBusinessData.Ownership = _declaration.Ownership;
            shareInBusinessData.PrintingTime = _printingTime;

            _shareInBusiness.StartPage = _accounts.EndPage + 1;
            _shareInBusiness.PageData = shareInBusinessData;

            var negotiablePaperData = new NegotiablePaperDto { ReserveData = reserveData };
            // ShareInBusiness is copied into this DTO only when OtherNegotiablePaper is present,
            // while TotalCost is copied in every case.
            if (_declaration.OtherNegotiablePaper != null)
            {
                negotiablePaperData.NegotiablePaper = _declaration.OtherNegotiablePaper;
                negotiablePaperData.ShareInBusiness = _declaration.ShareInBusiness;
            }
            negotiablePaperData.Ownership = _declaration.Ownership;
            negotiablePaperData.TotalCost = _declaration.TotalCost;
            negotiablePaperData.Xml = _declaration.Xml;
            negotiablePaperData.PrintingTime = _printingTime;

            _negotiablePaper.StartPage = _shareInBusiness.EndPage + 1;
            _negotiablePaper.PageData = negotiablePaperData;

            var realAssetObligationData = new RealAssetObligationDto { ReserveData = reserveData };
            if (_declaration.RealAssetObligation != null)
            {
                realAssetObligationData.RealAssetObligation = _declaration.RealAssetObligation;
            }
            realAssetObligationData.Ownership = _declaration.Ownership;
            realAssetObligationData.Xml = _declaration.Xml;
            realAssetObligationData.PrintingTime = _printingTime;


            _realAssetObligation.StartPage = _negotiablePaper.EndPage + 1;
            _realAssetObligation.PageData = realAssetObligationData;

            var financialObligationData = new FinancialObligationDto { ReserveData = reserveData };
            if (_declaration.FinancialObligation != null)
            {
                financialObligationData.FinancialObligation = _declaration.FinancialObligation;
            }
            financialObligationData.Ownership = _declaration.Ownership;
            financialObligationData.Xml = _declaration.Xml;
            financialObligationData.SignDate = _declaration.SignDate;
            financialObligationData.PrintingTime = _printingTime;
            financialObligationData.SheetOfAppendixCount = _declaration.SheetOfAppendixCount;

            _financialObligation.StartPage = _realAssetObligation.EndPage + 1;
            _financialObligation.PageData = financialObligationData;
        }

        /// <summary>
        /// The handler is read into a local before the null check. With no subscriber, the
        /// exception caught in the Declaration setter is dropped.
        /// </summary>
        private void OnError(Exception ex)
        {
            var ev = Error;
            if (ev != null)
            {
                ev(this, new ErrorEventArgs(ex));
            }
        }

        #region Create_Part


        #region FinObligation
        /// <summary>
        /// Casts its argument to State, so any other object, or a DTO of another type, throws
        /// InvalidCastException. After assigning the data it sets _are[0] through _are[8], leaving
        /// _are[9] untouched. It then sets the event in its State, which releases a thread blocked
        /// on it.
        /// </summary>
        void CreatePartCallback9(object obj)
        {
            _financialObligation.PageData = (FinancialObligationDto)((State)obj).PageData;
            for (int i = 0; i < _are.Length - 1; i++)
            {
                _are[i].Set();
            }
            ((State)obj).AutoEvent.Set();
        }
        #endregion

        #region RealAssetOblig
        /// <summary>
        /// Assigns the data, then blocks the calling thread until the State's event is set, for
        /// example by CreatePartCallback9 when both share that event.
        /// </summary>
        void CreatePartCallback8(object obj)
        {
            var state = (State)obj;

            _realAssetObligation.PageData = (RealAssetObligationDto)state.PageData;

            state.AutoEvent.WaitOne();
        }
        #endregion

        #region Negotiable
        void CreatePartCallback7(object obj)
        {
            var state = (State)obj;
            _negotiablePaper.PageData = (NegotiablePaperDto)state.PageData;
            state.AutoEvent.WaitOne();
        }
        #endregion

        #region ShareInBusiness
        void CreatePartCallback6(object obj)
        {
            var state = (State)obj;
            _shareInBusiness.PageData = (ShareInBusinessDto)state.PageData;
            state.AutoEvent.WaitOne();
        }
        #endregion

        #region Accounts
        /// <summary>
        /// Waits on its State's event like callbacks 6 to 8, then signals _are1.
        /// </summary>
        void CreatePartCallback5(object obj)
        {
            var state = (State)obj;
            _accounts.PageData = (AccountsDto)state.PageData;
            state.AutoEvent.WaitOne();
            _are1.Set();
        }
        #endregion
        #region Movable

        /// <summary>
        /// Callbacks 4 down to the unnumbered one only assign their data and return, without
        /// waiting or signaling.
        /// </summary>
        void CreatePartCallback4(object obj)
        {
            var state = (State)obj;
            _movable.PageData = (MovableDto)state.PageData;
        }
        #endregion
        #region RealAsset
        void CreatePartCallback3(object obj)
        {
            var state = (State)obj;
            _realAsset.PageData = (RealAssetDto)state.PageData;
        }
        #endregion
        #region Expenses
        void CreatePartCallback2(object obj)
        {
            var state = (State)obj;
            _expenses.PageData = (ExpensesDto)state.PageData;
        }
        #endregion
        #region Profit
        void CreatePartCallback1(object obj)
        {
            var state = (State)obj;
            _profitPart.PageData = (ProfitDto)state.PageData;
        }
        #endregion
        #region First
        void CreatePartCallback(object obj)
        {
            var state = (State)obj;
            _firstPage.PageData = (FirtsPageDto)state.PageData;
        }
        #endregion

        #endregion

        #region ICloneable
        /// <summary>
        /// MemberwiseClone copies the event subscribers, the factories, the report and the _are
        /// events by reference, and only the page list and the barcode service are new. The shared
        /// factories keep raising pages into the original instance. This lasts until the clone's
        /// Declaration is set to a different report, which builds factories of its own.
        /// </summary>
        public object Clone()
        {
            var clone = (DeclarationInitializer)this.MemberwiseClone();
            clone._pages = new List<PageVisual>();
            clone._bs = new BarcodeService { Declaration = _declaration };
            return clone;
        }
        #endregion
    }
}
