using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Родительский абстрактный класс для всех разделов БК
    /// </summary>
    [Serializable]
    public abstract class PageFactoryBase
    {
        /// <summary>
        /// Промежуточная переменная для хранения номера текущей страницы при печати
        /// </summary>
        protected int _currentPageNumber;

        private int _startPage;
        private List<XmlDocument> _xmlPages = new List<XmlDocument>();

        #region Свойства




        /// <summary>
        /// Наименование раздела
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Номер раздела
        /// </summary>
        public abstract int PartNumber { get; }

        /// <summary>
        /// Формальный номер раздела, печатаемый на форме
        /// </summary>
        public abstract string ActualPartNumber { get; }

        /// <summary>
        /// Размер страницы раздела
        /// </summary>
        public System.Windows.Size PageSize { get; set; }
        /// <summary>
        /// Отступы от краев страницы, определяющие допустимую область
        /// </summary>
        public Thickness Padding { get; set; }
        /// <summary>
        /// Xml-данные, на осонове которых генерируется страница раздела
        /// </summary>
        public XmlDocument Xml
        {
            get
            {
                // A new document is built on every read, so changes to the returned document are
                // not kept.
                return GetXml();
            }
        }

        public List<XmlDocument> XmlPages
        {
            get
            {
                return _xmlPages;
            }
            internal set
            {
                _xmlPages = value;
            }
        }

        /// <summary>
        /// Общее количество страниц для раздела
        /// </summary>
        public int PagesCount
        {
            get
            {
                return _xmlPages.Count;
            }
        }

        /// <summary>
        /// Номер первой страницы для данного раздела
        /// </summary>
        public int StartPage
        {
            get
            {
                return _startPage;
            }
            internal set
            {
                // This also resets the page counter, so changing StartPage restarts numbering from
                // the new value.
                _startPage = value;
                _currentPageNumber = _startPage;
            }
        }

        /// <summary>
        /// Номер последней страницы для данного раздела
        /// </summary>
        public int EndPage
        {
            get
            {
                // Example: StartPage 3 with two pages gives 4. With no pages it gives StartPage -
                // 1.
                return StartPage + _xmlPages.Count - 1;
            }
        }

        /// <summary>
        /// Данные для резервирования на QR-коде
        /// </summary>
        public abstract ReserveData ReserveData { get; }

        /// <summary>
        /// Used to check whether the page XML still fits the bottom QR codes.
        /// </summary>
        internal BarcodeService Barcode { get; private set; }

        /// <summary>
        /// Определяет, необходимо ли печатать при отсутствии данных специальную строку ("Не имеет","Не имею").
        /// Если false, то печатается заголовок таблицы и пустая строка. Установка делается в наследнике, если это требуется согласно логике.
        /// </summary>
        protected virtual bool NeedPrintEmptyRow { get { return false; } }

        /// <summary>
        /// Text placed in the empty row when NeedPrintEmptyRow is true. It is empty here.
        /// </summary>
        protected virtual string EmptyRow { get { return string.Empty; } }

        #endregion

        #region Публичные методы

        /// <summary>
        /// Метод для создания страниц раздела
        /// </summary>
        protected abstract void CreatePage();

        protected virtual XmlDocument GetXml()
        {
            return new XmlDocument();
        }



        #endregion

        #region События

        public event EventHandler<PageCreatedEventArgs> PageCreated;

        /// <summary>
        /// Метод, вызывающий событие создания страницы. Вызывается после того, как сформированы данные страницы
        /// </summary>
        /// <param name="page">Созданная страница</param>
        /// <param name="xml">Xml-данные, полученные для данной страницы</param>
        protected virtual void OnPageCreated(PageVisual page, string xml)
        {
            // Raised only when there is a subscriber.
            if (PageCreated != null)
            {
                PageCreated(this, new PageCreatedEventArgs(page, xml));
            }
        }

        /// <summary>
        /// Событие, свидетельствующее о создании раздела. Срабатывает после окончательного формирования xml.
        /// Подписывается фабрика, реализующая генерацию QR и EAN - кодов
        /// </summary>
        public event EventHandler<PartCreatedEventArgs> PartCreated;


        protected virtual void OnPartCreated(int partNumber)
        {
            if (PartCreated != null)
            {
                PartCreated(this, new PartCreatedEventArgs(partNumber));
            }
        }
        #endregion

        public PageFactoryBase(Size pageSize, Thickness padding, int startPage, BarcodeService bs)
        {
            PageSize = pageSize;
            this.Padding = padding;
            _currentPageNumber = startPage;
            StartPage = startPage;
            Barcode = bs;
            // This replaces the list from the field initializer, so the factory starts with no
            // pages.
            _xmlPages = new List<XmlDocument>();
        }
    }
}
