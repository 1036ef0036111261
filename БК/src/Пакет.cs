/*
 * Holds one package of Справка documents for an applicant, tracks which one is filed for the
 * applicant and which for the spouse, and reads and writes the whole package as a file. Adding or
 * removing documents in Документы fills or clears the СправкаНаСебя and СправкаНаСупругуИлиСупруга
 * slots and forwards property changes, so the header text and the document list stay refreshed.
 * Load reads either plain XML or the base64 "xsb" form, deserializes it with XmlSerializer and
 * binds each other Справка's shared fields to the self Справка. Save and SaveAs write the same two
 * formats to the current name, to a "~$" autosave copy beside it, or to a new name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Linq;
using System.ObjectModel.DataProcessing;
using Path = System.IO.Path;
namespace БК
{
    using Properties;
    [TypeConverter(typeof(System.ObjectModel.DataProcessing.ObjectConverter))]
    public class Пакет : Документ, IEnumerable<Документ>
    {
        /// <summary>
        /// Backing fields for the image-viewing properties; _viewForm keeps the one open viewer
        /// window so ОбразПоказать can tell whether to open or close it.
        /// </summary>
        private bool _отображатьОбразы;
        private int _образТекущийИндекс;
        private ImageViewer _viewForm;
        private bool _образПоказать;

        public Пакет() : this(null)
        {
        }

        /// <summary>
        /// Every new package starts with an empty document list, an applicant with a passport
        /// document, and a random temporary ".xsb" name under GetTempPath; IsTemporalFileName
        /// defaults to true until the package is loaded from or saved as a real file.
        /// </summary>
        public Пакет(System.Windows.IInputElement target)
        {
            // Resets the shared static Ref on another type each time any package is built, so it
            // is package-wide state rather than per instance.
            СправкаНаНесовершеннолетнегоРебенка.Ref = 0;
            CommandTarget = target;
            Документы = new ObservableCollection<Документ>();
            // Subscribing before anything is added ensures every later Add or Remove passes
            // through the slot bookkeeping below.
            Документы.CollectionChanged += OnCollectionChanged;
            ЛичныеДанныеЗаявителя = new PersonalInfo();
            ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность = new ПаспортЗаявителя();
            ИмяФайла = Path.Combine(GetTempPath(), Guid.NewGuid() + ".xsb");
        }

        internal System.Windows.IInputElement CommandTarget { get; set; } // Не могу задать это свойство через конструктор по причине сериализации

        /// <summary>
        /// Only Add and Remove are handled; Replace, Move and Reset raise no notifications and
        /// leave the Справка slots as they were.
        /// </summary>
        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    if (e.NewItems.Cast<Документ>().Any(i=>i is Справка))
                    {
                        OnPropertyChanged("Документы");
                        OnPropertyChanged("Справки");
                        foreach (Справка справка in e.NewItems.Cast<object>().OfType<Справка>())
                        {
                            // A Справка whose FillingFor is neither of these two values stays in
                            // the list but takes no slot; a second НаСебя Справка replaces the
                            // first in the slot.
                            switch (справка.FillingFor)
                            {
                                case FillingFor.НаСебя:
                                    СправкаНаСебя = справка;
                                    break;
                                case FillingFor.НаСупругаИлиСупругу:
                                    СправкаНаСупругуИлиСупруга = справка;
                                    break;
                            }
                            // Changes inside each Справка reach OnPropertyChanged(object,
                            // PropertyChangedEventArgs), which refreshes "Документы" and possibly
                            // "Заголовок".
                            справка.PropertyChanged += OnPropertyChanged;
                        }
                        // Only the first Справка of the batch is selected, and only when nothing
                        // is selected yet, so adding more never moves the user's current choice.
                        if(ТекущаяСправка == null)
                        ТекущаяСправка = e.NewItems.Cast<Документ>().FirstOrDefault(i => i is Справка) as Справка;
                    }
                    else
                        OnPropertyChanged("Документы");
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    if (e.OldItems.Cast<Документ>().Any(i => i is Справка))
                    {
                        foreach (Справка справка in e.OldItems.Cast<object>().OfType<Справка>())
                        {
                            // The slot is cleared by kind, not by identity: removing any НаСебя
                            // Справка empties СправкаНаСебя even if another instance occupies it.
                            // ТекущаяСправка is not cleared here.
                            switch (справка.FillingFor)
                            {
                                case FillingFor.НаСебя:
                                    СправкаНаСебя = null;
                                    break;
                                case FillingFor.НаСупругаИлиСупругу:
                                    СправкаНаСупругуИлиСупруга = null;
                                    break;
                            }
                            справка.PropertyChanged -= OnPropertyChanged;
                        }
                        OnPropertyChanged("Документы");
                        OnPropertyChanged("Справки");
                    }
                    else
                        OnPropertyChanged("Документы");
                    break;
            }


        }

        /// <summary>
        /// GetCurrentMethod runs inside the static initializer, so DeclaringType is this class and
        /// the logger is named after it.
        /// </summary>
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A routed command owned by this class; its handlers are attached elsewhere, and
        /// CommandTarget is the element it is meant to reach.
        /// </summary>
        public static readonly System.Windows.Input.RoutedUICommand КоммандаУдалитьСправку = new System.Windows.Input.RoutedUICommand("Удалить", "УдалитьСправку", typeof(Пакет));

        #region НаименованиеКадровогоПодразделения

        /// <summary>
        /// The default is read from Settings once, when the type is first initialized; later
        /// changes to that setting do not affect the default.
        /// </summary>
        public static readonly DependencyProperty СвойствоНаименованиеКадровогоПодразделения = DependencyProperty.Register("НаименованиеКадровогоПодразделения", typeof(string), typeof(Пакет), new FrameworkPropertyMetadata(Settings.Default.HRDepartmentNameProperty));

        /// <summary>
        /// Название кадровой службы
        /// </summary>
        [XmlElement("НаименованиеКадровогоПодразделения")]
        [DisplayName("Наименование кадрового подразделения")]
        [XmlIgnore]
        [Код("подразделение")]
        public string НаименованиеКадровогоПодразделения
        {
            get { return (string)GetValue(СвойствоНаименованиеКадровогоПодразделения); }
            set { SetValue(СвойствоНаименованиеКадровогоПодразделения, value); }
        }

        #endregion
        #region ЛичныеДанныеЗаявителя
        /// <summary>
        /// Личные данные заявителя
        /// </summary>
        [МодельДанных.Управление.XmlPriority(1)]
        [XmlIgnore]
        public PersonalInfo ЛичныеДанныеЗаявителя { get; set; }
        #endregion

        [XmlIgnore]
        public string Заголовок
        {
            get
            {
                var b = new StringBuilder();
                if (ЛичныеДанныеЗаявителя != null)
                {
                    // The header starts with the applicant's full name whenever applicant data
                    // exists, even if no Справка has been added.
                    b.AppendFormat("{0}", ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.ФамилияИмяОтчество);
                }
                if (СправкаНаСебя != null)
                {
                    b.Append(" ");
                    // For a self Справка the header reads "name start-end:report: current name",
                    // each date as dd.MM.yyyy; the last part comes from whichever Справка is
                    // currently selected, not necessarily the self one.
                    b.AppendFormat(@"{0}-{1}:{2}", СправкаНаСебя.ОтчетныйПериодНачало.ToString("dd.MM.yyyy"), СправкаНаСебя.ОтчетныйПериодКонец.ToString("dd.MM.yyyy"), СправкаНаСебя.ДатаОтчета.ToString("dd.MM.yyyy"));
                    b.AppendFormat(": {0}", ТекущаяСправка.ЛичныеДанные.ДокументУдостоверяющийЛичность.ФамилияИмяОтчество);
                }
                return b.ToString();
            }
        }

        #region СвойствоИмяФайла
        /// <summary>
        /// Internal and not serialized: the file name is set by the constructor, Load, SaveAs and
        /// Save, never read from the file.
        /// </summary>
        static readonly DependencyProperty СвойствоИмяФайла = DependencyProperty.Register("ИмяФайла", typeof(string), typeof(Пакет), new FrameworkPropertyMetadata(null));
        [DisplayName("Имя файла")]
        [XmlIgnore]
        internal string ИмяФайла
        {
            get { return (string)GetValue(СвойствоИмяФайла); }
            set { SetValue(СвойствоИмяФайла, value); }
        }

        #endregion

        #region IsTemporalFileName
        /// <summary>
        /// Свойство зависимости для временного имени файла
        /// </summary>
        public static readonly DependencyProperty IsTemporalFileNameProperty = DependencyProperty.Register("IsTemporalFileName", typeof(bool), typeof(Пакет), new FrameworkPropertyMetadata(true));
        /// <summary>
        /// Свойство. Временный файл?
        /// </summary>
        [XmlIgnore]
        [DisplayName("Временный файл?")]
        public bool IsTemporalFileName
        {
            get { return (bool)GetValue(IsTemporalFileNameProperty); }
            set { SetValue(IsTemporalFileNameProperty, value); }
        }
        #endregion

        #region ВремяВыгрузки
        /// <summary>
        /// Свойство зависимости для метки времени
        /// </summary>
        public static readonly DependencyProperty МеткаВремениProperty = DependencyProperty.Register("МеткаВремени", typeof(Date), typeof(Пакет), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Свойство. Метка времени.
        /// </summary>
        [XmlIgnore]
        [TypeConverter(typeof(System.ObjectModel.DataProcessing.Converters.DateConverter))]
        [DisplayName("Метка времени")]
        [XmlElement("МеткаВремени")]
        public Date МеткаВремени
        {
            get { return (Date)GetValue(МеткаВремениProperty); }
            set { SetValue(МеткаВремениProperty, value); }
        }
        #endregion

        /// <summary>
        /// Документы
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<Документ> Документы { get; private set; }

        /// <summary>
        /// Returns the same instance so a caller can add and keep using it in one expression;
        /// adding goes through the collection handler, which may fill a slot and select it.
        /// </summary>
        public Документ Add(Документ i)
        {
            if (i == null)
                throw new ArgumentNullException("i");
            Документы.Add(i);
            return i;
        }

        public Справка[] Справки
        {
            get
            {
                // Builds a new array on each read, ordered by the numeric order of FillingFor, so
                // the same Справка kinds always appear in the same sequence.
                return (from i in Документы where i is Справка select (Справка)i).OrderBy(i => i.FillingFor).ToArray();
            }
        }

        #region Справка на себя
        /// <summary>
        /// Свойство только для чтения
        /// </summary>
        static readonly DependencyPropertyKey СвойствоСправкаНаСебяТолькоДляЧтения = DependencyProperty.RegisterReadOnly("СправкаНаСебя", typeof(Справка), typeof(Пакет), new PropertyMetadata(null, (d, e) =>
        {
            var пакет = (Пакет)d;
            if (e.OldValue is INotifyPropertyChanged)
                ((INotifyPropertyChanged)e.OldValue).PropertyChanged -= пакет.OnPropertyChanged;
            if (e.NewValue is INotifyPropertyChanged)
                ((INotifyPropertyChanged)e.NewValue).PropertyChanged += пакет.OnPropertyChanged;
        }));
        static readonly DependencyProperty СвойствоСправкаНаСебя = СвойствоСправкаНаСебяТолькоДляЧтения.DependencyProperty;
        /// <summary>
        /// Справка на себя
        /// </summary>
        [XmlIgnore]
        public Справка СправкаНаСебя
        {
            get { return (Справка)GetValue(СвойствоСправкаНаСебя); }
            private set { SetValue(СвойствоСправкаНаСебяТолькоДляЧтения, value); }
        }

        /// <summary>
        /// Признак - имеется ли Справка на себя
        /// </summary>
        [МодельДанных.Управление.Хранение]
        public bool ИмеетсяСправкаНаСебя { get { return СправкаНаСебя != null; } }
        #endregion

        #region Справка на супруг(-у/-а)
        /// <summary>
        /// Unlike the self slot, this one has no change callback, so its subscription is made only
        /// by the collection handler.
        /// </summary>
        static readonly DependencyPropertyKey СвойствоСправкаНаСупругуИлиСупругаТолькоДляЧтения = DependencyProperty.RegisterReadOnly("СправкаНаСупругуИлиСупруга", typeof(Справка), typeof(Пакет), new PropertyMetadata(null));
        static readonly DependencyProperty СвойствоСправкаНаСупругуИлиСупруга = СвойствоСправкаНаСупругуИлиСупругаТолькоДляЧтения.DependencyProperty;
        /// <summary>
        /// Справка на супруг(-у/-а)
        /// </summary>
        [XmlIgnore]
        public Справка СправкаНаСупругуИлиСупруга
        {
            get { return (Справка)GetValue(СвойствоСправкаНаСупругуИлиСупруга); }
            private set { SetValue(СвойствоСправкаНаСупругуИлиСупругаТолькоДляЧтения, value); }
        }

        /// <summary>
        /// Признак - имеется ли справка на супруг(-у/-а)
        /// </summary>
        [МодельДанных.Управление.Хранение]
        public bool ИмеетсяСправкаНаСупругуИлиСупруга { get { return СправкаНаСупругуИлиСупруга != null; } }
        #endregion

        #region ТекущаяСправка
        /// <summary>
        /// Выбранная справка
        /// </summary>
        static readonly DependencyProperty СвойствоТекущаяСправка = DependencyProperty.Register("ТекущаяСправка", typeof(Справка), typeof(Пакет), new PropertyMetadata(null, (d, e) =>
        {
            var пакет = d as Пакет;
            if (пакет != null)
            {
                if (пакет.InquiryFormSelected != null)
                    пакет.InquiryFormSelected(пакет, new ItemSelectedEventArgs<Справка>((Справка)e.NewValue));
                пакет.OnPropertyChanged(пакет, "Заголовок");
            }
        }));
        [XmlIgnore]
        [DisplayName("Текущая справка")]
        public Справка ТекущаяСправка
        {
            get { return (Справка)GetValue(СвойствоТекущаяСправка); }
            set { SetValue(СвойствоТекущаяСправка, value); }
        }
        #endregion

        #region Образы
        /// <summary>
        /// Признак отображения образов
        /// </summary>
        [XmlIgnore]
        public bool ОтображатьОбразы
        {
            get { return _отображатьОбразы; }
            // Plain CLR property with manual notification; Load sets it from App.RawImages and
            // only then fills Образы.
            set
            {
                _отображатьОбразы = value;
                OnPropertyChanged("ОтображатьОбразы");
            }
        }

        /// <summary>
        /// Образы страниц
        /// </summary>
        [XmlIgnore]
        public List<Образ> Образы { get; private set; }

        /// <summary>
        /// Индекс текущего образа
        /// </summary>
        [XmlIgnore]
        public int ОбразТекущийИндекс
        {
            get { return _образТекущийИндекс; }
            set
            {
                // No range check here; ОбразТекущий reads Образы at this index, so callers must
                // keep it inside the list.
                _образТекущийИндекс = value;
                OnPropertyChanged("ОбразТекущийИндекс");
                OnPropertyChanged("ОбразТекущий");
            }
        }

        /// <summary>
        /// Текущий образ
        /// </summary>
        [XmlIgnore]
        public Образ ОбразТекущий
        {
            get
            {
                // An empty or never-loaded image list yields null instead of indexing.
                if (Образы == null || Образы.Count == 0)
                    return null;
                return Образы[ОбразТекущийИндекс];
            }
        }

        /// <summary>
        /// Показывать ли окно просмотра образов
        /// </summary>
        [XmlIgnore]
        public bool ОбразПоказать
        {
            get { return _образПоказать; }
            set
            {
                _образПоказать = value;
                OnPropertyChanged("ОбразПоказать");
                // Tracks the open viewer so setting true twice does not create a second window and
                // setting false closes only a window that is still open.
                var isOpen = _viewForm != null && !_viewForm.IsClosed;
                if (value)
                {
                    if (!isOpen)
                    {
                        _viewForm = new ImageViewer { DataContext = this };
                        // Closing the window by hand sets this property back to false, which
                        // notifies bindings so a bound toggle unchecks.
                        _viewForm.Closed += (sender, args) => ОбразПоказать = false;
                        _viewForm.Show();
                    }
                }
                else if (isOpen)
                    _viewForm.Close();
            }
        }
        #endregion

        /// <summary>
        /// Выбор справки
        /// </summary>
        public event ItemSelectedEventHandler<Справка> InquiryFormSelected;

        #region Реализация интерфейсов

        #region IEnumerable<Документ> Members

        IEnumerator<Документ> IEnumerable<Документ>.GetEnumerator()
        {
            return Документы.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Документы.GetEnumerator();
        }
        #endregion

        #endregion

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        #region Propagate property changes

        /// <summary>
        /// Handles PropertyChanged from member documents; the self Справка's reporting period
        /// start, end and report date appear in Заголовок, so only those three names trigger a
        /// header refresh.
        /// </summary>
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (object.ReferenceEquals(sender, СправкаНаСебя))
            {
                if (string.Equals(e.PropertyName, Справка.СвойствоОтчетныйПериодНачало.Name)
                    || string.Equals(e.PropertyName, Справка.СвойствоОтчетныйПериодКонец.Name)
                    || string.Equals(e.PropertyName, Справка.СвойствоДатаОтчета.Name)
                    )
                    OnPropertyChanged("Заголовок");
            }
            if (sender is Документ)
            {
                // Events can still arrive from a document that has left the collection, so
                // "Документы" is raised only for current members.
                var i = Документы.IndexOf((Документ)sender);
                if (-1 != i)
                    OnPropertyChanged("Документы");
            }
        }

        #endregion

        /// <summary>
        /// Заполняет документ из XML-представления
        /// </summary>
        /// <param name="xml">XML-документ</param>
        public override void LoadFromXml(XmlDocument xml)
        {
            // Accepts only an XML document whose root element is named "Справка"; any other root,
            // or a missing or blank ЗаполняетсяНа attribute element, leaves the package unchanged.
            var documentElement = xml.DocumentElement;
            if (documentElement != null && string.Equals(documentElement.LocalName, "Справка"))
            {
                var fillingForNode = documentElement.SelectSingleNode(@"Атрибут[@Имя=""ЗаполняетсяНа""]");
                if (fillingForNode != null)
                {
                    var value = fillingForNode.InnerText.Trim();
                    if (!string.IsNullOrEmpty(value))
                    {
                        Справка справка = null;
                        if (value == @"НаСебя")
                        {
                           справка = Справка.Create(FillingFor.НаСебя, this);
                        }
                        if (value == @"НаСупругаИлиСупругу")
                        {
                            справка = Справка.Create(FillingFor.НаСупругаИлиСупругу, this);
                        }
                        if (value == @"НаНесовершеннолетнегоРебенка")
                        {
                            справка = Справка.Create(FillingFor.НаНесовершеннолетнегоРебенка, this);
                        }
                        // The Справка is added before its content is read, so it has already taken
                        // its slot and possibly the selection when ReadXml fills it.
                        this.Add(справка);
                        using (var s = new StringReader(documentElement.OuterXml))
                        {
                            using (var xr = XmlReader.Create(s))
                            {
                                // One Read positions the reader on the root element, the node
                                // ReadXml expects to start from.
                                if (xr.Read())
                                {
                                    ((IXmlSerializable)справка).ReadXml(xr);
                                }
                            }
                        }
                        if (value == @"НаСебя")
                        {
                            // For the self Справка the displayed personal data becomes the same
                            // object as the applicant data, so edits to one show in the other.
                            справка.ЛичныеДанные = справка.ЛичныеДанныеЗаявителя;
                        }
                    }
                }
            }
        }

#region Save & Load
        /// <summary>
        /// Сохранить в строку согласно текущим установкам
        /// </summary>
        /// <returns>Строка представления</returns>
        string ToStreamedString(bool xsb)
        {
            // ToStream produces the serialized XML; the stream is rewound because writing leaves
            // its position at the end.
            using (var s = ToStream())
            {
                s.Seek(0, SeekOrigin.Begin);
                using (var r = new StreamReader(s))
                {
                    var xml = r.ReadToEnd();
                    if (xsb)
                    {
                        // The xsb form is the XML text as UTF-32 bytes, base64-encoded with a line
                        // break every 76 characters; e.g. a 4-character string becomes 16 bytes
                        // and then 24 base64 characters.
                        var encoding = Encoding.UTF32;
                        var b = encoding.GetBytes(xml);
                        xml = Convert.ToBase64String(b, Base64FormattingOptions.InsertLineBreaks);
                        return xml;
                    }
                    return xml;
                }
            }
        }
        /// <summary>
        /// Внутренее действие сохранения
        /// </summary>
        /// <param name="filename">Имя файла</param>
        /// <param name="xsb">Флаг типа файла, если <c>true</c> - тоо файл является xsb, если <c>false</c> - xml.</param>
        void InternalSave(string filename, bool xsb)
        {
            // Locking on the package keeps two saves of the same package, such as autosave and an
            // explicit save, from writing at the same time.
            lock (this)
            {
                using (var s = ToStream())
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var r = new StreamReader(s))
                    {
                        var xml = r.ReadToEnd();
                        if (xsb)
                        {
                            var encoding = Encoding.UTF32;
                            var b = encoding.GetBytes(xml);
                            xml = Convert.ToBase64String(b, Base64FormattingOptions.InsertLineBreaks);
                        }
                        // StreamWriter overwrites any existing file at this path and writes the
                        // text as UTF-8.
                        using (var w = new StreamWriter(filename))
                        {
                            w.Write(xml);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prefixes the file name with "~$" in the same folder, e.g. "dir\a.xsb" becomes
        /// "dir\~$a.xsb"; this is the autosave copy that Save writes and records in Settings.
        /// </summary>
        internal static string ToTemporal(string source)
        {
            return Path.Combine(Path.GetDirectoryName(source), @"~$" + Path.GetFileName(source));
        }

        /// <summary>
        /// Any failure, including the file not existing yet on the first autosave, is swallowed, so
        /// the save that follows still runs.
        /// </summary>
        static void SetFileAttribute(string filename, FileAttributes attributes)
        {
            try
            {
                File.SetAttributes(filename, attributes);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Save same file that reopened.
        /// </summary>
        /// <param name="autosave"></param>
        public bool Save(bool autosave = false)
        {
            // Without a self Справка the package is always written to its current name and
            // stamped.
            if (СправкаНаСебя != null)
            {
                // A package never saved under a real name and never stamped gets a name built from
                // the applicant's name and the current minute; it is written only as a "~$" copy,
                // and only once the self Справка's basic data is marked filled, otherwise Save
                // returns false with the new name already set.
                if (IsTemporalFileName && МеткаВремени == null)
                {
                    ИмяФайла = Path.Combine(GetTempPath(), GetPreferredFileNameWithTime() + ".xsb");
                    if (СправкаНаСебя.ПризнакЗаполненияОсновныхДанных)
                    {
                        МеткаВремени = Date.Now;
                        InternalSave(ToTemporal(ИмяФайла), !App.IsXml);
                        if (IsTemporalFileName)
                        {
                            Settings.Default.ПоследнийАвтоСохранённыйФайл = ToTemporal(ИмяФайла);
                            Settings.Default.IsTemporalFileName = IsTemporalFileName;
                            Settings.Default.Save();
                        }
                        return true;
                    }
                }
                else
                {
                    // Autosave writes only the "~$" copy and leaves МеткаВремени alone, so the
                    // real file and its stamp change only on an explicit save.
                    if (autosave)
                    {
                        var fn = ToTemporal(ИмяФайла);
                        // Attributes are reset to Normal before writing so a read-only or hidden
                        // "~$" copy from an earlier run can be overwritten.
                        SetFileAttribute(fn, FileAttributes.Normal);
                        InternalSave(fn, !App.IsXml);
                        SetFileAttribute(fn, FileAttributes.Normal);
                        // The autosave path and temporary flag are stored in user Settings so the
                        // copy can be found after a restart.
                        Settings.Default.ПоследнийАвтоСохранённыйФайл = fn;
                        Settings.Default.IsTemporalFileName = IsTemporalFileName;
                        Settings.Default.Save();
                    }
                    else
                    {
                        МеткаВремени = Date.Now;
                        InternalSave(ИмяФайла, !App.IsXml);
                    }
                    return true;
                }
            }
            else
            {
                МеткаВремени = Date.Now;
                InternalSave(ИмяФайла, !App.IsXml);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Сохранить в файл
        /// </summary>
        /// <param name="filename">Имя файла</param>
        /// <param name="xsb">Флаг сохранения XSB</param>
        public void SaveAs(string filename, bool xsb)
        {
            // Writes first and only then adopts the name and clears the temporary flag, so a
            // failed write leaves the package's name unchanged.
            InternalSave(filename, xsb);
            МеткаВремени = Date.Now;
            ИмяФайла = filename;
            IsTemporalFileName = false;
        }

        /// <summary>
        /// Writes a copy in the format chosen by App.IsXml without changing ИмяФайла, МеткаВремени
        /// or IsTemporalFileName.
        /// </summary>
        internal void SaveAs(string filePath)
        {
            InternalSave(filePath, !App.IsXml);
        }
        #endregion

        #region Имя файла
        /// <summary>
        /// Предлагает имя файла на основании личных данных заявителя
        /// </summary>
        /// <returns></returns>
        public string GetPreferredFileName()
        {
            // Returns null without a surname; otherwise joins surname, first name, patronymic and
            // today's date as yyyy-MM-dd with spaces, dropping empty parts, so a missing
            // patronymic leaves no double space.
            if (ЛичныеДанныеЗаявителя != null && !string.IsNullOrEmpty(ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Фамилия))
            {
                return string.Join(" ", new[] { ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Фамилия, ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Имя, ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Отчество, DateTime.Today.ToString("yyyy-MM-dd") }.Where(i => !string.IsNullOrEmpty(i)).ToArray());

            }
            return null;
        }

        /// <summary>
        /// Предлагает имя файла с временем на основании личных данных заявителя
        /// </summary>
        /// <returns></returns>
        public string GetPreferredFileNameWithTime()
        {
            if (ЛичныеДанныеЗаявителя != null && !string.IsNullOrEmpty(ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Фамилия))
            {
                // Same as GetPreferredFileName but with the time down to the minute,
                // yyyy-MM-dd-HH-mm, so two saves in different minutes get different names.
                return string.Join(" ", new[] { ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Фамилия, ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Имя, ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Отчество, DateTime.Now.ToString(@"yyyy-MM-dd-HH-mm") }.Where(i => !string.IsNullOrEmpty(i)).ToArray());
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Загружает пакет из файла
        /// </summary>
        /// <param name="filename">Имя файла</param>
        /// <param name="target"></param>
        /// <param name="draft"></param>
        /// <returns>Сформированный пакет</returns>
        public static Пакет Load(string filename, System.Windows.IInputElement target, bool draft = false)
        {
            // An empty name is rejected as out of range, and a missing file raises
            // FileNotFoundException before anything is read.
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentOutOfRangeException("filename");
            if (!File.Exists(filename))
                throw new FileNotFoundException(filename);
            string source;
            using (StreamReader s = new StreamReader(filename))
            {
                source = s.ReadToEnd();
            }
            try
            {
                // A trial parse decides the format: text that is valid XML is kept as is, anything
                // else is treated as the xsb form.
                var x = new XmlDocument();
                x.LoadXml(source);
            }
            catch
            {
                try
                {
                    // Undoes the xsb encoding: base64 to bytes, bytes as UTF-32 text, then a parse
                    // to check it is XML; any failure is logged and rethrown with the same message
                    // and the original as inner exception.
                    byte[] b = Convert.FromBase64String(source);
                    Encoding encoding = Encoding.UTF32;
                    string decoded = encoding.GetString(b);
                    var x = new XmlDocument();
                    x.LoadXml(decoded);
                    source = decoded;
                }
                catch (Exception e)
                {
                    Logger.ErrorFormat("{0}", e.ToString((IFormatProvider)null));
                    throw new Exception(e.Message, e);
                }
            }

            using (var f = new StringReader(source))
            {
                // Считываем документ
                var xmlSerializer = new XmlSerializer(typeof(Пакет));
                Object obj;
                using (XmlReader reader = XmlReader.Create(f,new XmlReaderSettings(){IgnoreComments = true, IgnoreProcessingInstructions = true, IgnoreWhitespace = true}))
                    obj = xmlSerializer.Deserialize(reader);

                Пакет loadedPackage = (Пакет)obj;
                loadedPackage.CommandTarget = target;
                loadedPackage.ИмяФайла = filename;
                loadedPackage.IsTemporalFileName = false;
                // The XML-ignored applicant data and department name are restored from the self
                // Справка, which is serialized with the documents.
                if (loadedPackage.ИмеетсяСправкаНаСебя)
                {
                    loadedPackage.СправкаНаСебя.ЛичныеДанные = loadedPackage.СправкаНаСебя.ЛичныеДанныеЗаявителя;
                    loadedPackage.НаименованиеКадровогоПодразделения = loadedPackage.СправкаНаСебя.НаименованиеКадровогоПодразделения;
                    loadedPackage.ЛичныеДанныеЗаявителя = loadedPackage.СправкаНаСебя.ЛичныеДанныеЗаявителя;
                    var linkId = loadedPackage.СправкаНаСебя.ЛичныеДанные.КодСвязи;
                    // A normal load links only the other Справки whose applicant КодСвязи equals
                    // the self one's; a draft load links every Справка that is not НаСебя
                    // regardless of that code.
                    if (!draft)
                        foreach (var i in loadedPackage.Справки.Where(i => i.FillingFor != FillingFor.НаСебя && i.ЛичныеДанныеЗаявителя.КодСвязи == linkId))
                        {
                            
                            i.ЛичныеДанныеЗаявителя = loadedPackage.СправкаНаСебя.ЛичныеДанныеЗаявителя;
                            BindGeneralFields(i, loadedPackage.СправкаНаСебя);
                        }
                    else
                        foreach (var i in loadedPackage.Справки.Where(i => i.FillingFor != FillingFor.НаСебя))
                        {
                            i.ЛичныеДанныеЗаявителя = loadedPackage.СправкаНаСебя.ЛичныеДанныеЗаявителя;
                            BindGeneralFields(i, loadedPackage.СправкаНаСебя);
                        }
                    // After this the package's department name follows the self Справка by
                    // binding, replacing the value copied a few lines above.
                    СвязатьОсновныеСвойства(loadedPackage, loadedPackage.СправкаНаСебя);
                }
                // All is used for its side effect: each lambda returns the assigned true, so
                // enumeration never stops early and every Справка is marked initialized.
                loadedPackage.Справки.All(справка => справка.Inited = true);
                loadedPackage.ОтображатьОбразы = ((App)Application.Current).RawImages;
                if (loadedPackage.ОтображатьОбразы)
                {
                    // Images are all files in the package file's folder whose extension is exactly
                    // ".tif"; the ordinal comparison skips ".TIF" and ".tiff".
                    var imgFiles = Directory.GetFiles(Path.GetDirectoryName(filename)).Where(fn => Path.GetExtension(fn) == @".tif");
                    loadedPackage.Образы = imgFiles.Select(file => new Образ(file)).ToList();
                }
                return loadedPackage;
            }
        }
        /// <summary>
        /// Makes the given Справка follow the self Справка's department name, reporting period
        /// start and end and report date one way, while the basis for filing is two-way, so editing
        /// it in either Справка updates both.
        /// </summary>
        internal static void BindGeneralFields(Справка справка, Справка справкаНаСебя)
        {
            // Setting a binding replaces any value already stored locally on the target Справка
            // for that property.
            BindingOperations.SetBinding(справка, Справка.СвойствоНаименованиеКадровогоПодразделения, new Binding()
            {
                Path = new PropertyPath(Справка.СвойствоНаименованиеКадровогоПодразделения.Name),
                Source = справкаНаСебя,
                Mode = BindingMode.OneWay
            });
            BindingOperations.SetBinding(справка, Справка.СвойствоОснованиеПодачиСправки, new Binding()
            {
                Path = new PropertyPath(Справка.СвойствоОснованиеПодачиСправки.Name),
                Source = справкаНаСебя,
                Mode = BindingMode.TwoWay
            });
            BindingOperations.SetBinding(справка, Справка.СвойствоОтчетныйПериодНачало, new Binding()
            {
                Path = new PropertyPath(Справка.СвойствоОтчетныйПериодНачало.Name),
                Source = справкаНаСебя,
                Mode = BindingMode.OneWay
            });

            BindingOperations.SetBinding(справка, Справка.СвойствоОтчетныйПериодКонец, new Binding()
            {
                Path = new PropertyPath(Справка.СвойствоОтчетныйПериодКонец.Name),
                Source = справкаНаСебя,
                Mode = BindingMode.OneWay
            });
            BindingOperations.SetBinding(справка, Справка.СвойствоДатаОтчета, new Binding()
            {
                Path = new PropertyPath(Справка.СвойствоДатаОтчета.Name),
                Source = справкаНаСебя,
                Mode = BindingMode.OneWay
            });
        }
        /// <summary>
        /// Binds the package's own department name one way to the self Справка, so the package
        /// header data tracks edits there.
        /// </summary>
        internal static void СвязатьОсновныеСвойства(Пакет пакет, Справка справкаНаСебя)
        {
            BindingOperations.SetBinding(пакет, СвойствоНаименованиеКадровогоПодразделения, new Binding()
            {
                Path = new PropertyPath(Справка.СвойствоНаименованиеКадровогоПодразделения.Name),
                Source = справкаНаСебя,
                Mode = BindingMode.OneWay
            });
        }

        /// <summary>
        /// Статус заполненности обязательных полей
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override БК.МодельДанных.Управление.СтатусПолей СтатусЗаполненностиОбязательныхПолей
        {
            get
            {
                // Gathers the status of every Справка, skipping nulls; the package reports null
                // when none has a missing required field.
                var статус = new БК.МодельДанных.Управление.СтатусПолей() { Источник = this };
                foreach (var i in Справки)
                {
                    статус.AddIfNotNull(i.СтатусЗаполненностиОбязательныхПолей);
                }
                return статус.Count > 0 ? статус : null;
            }
        }

        /// <summary>
        /// Статус корректности классификации адреса проживания
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override БК.МодельДанных.Управление.СтатусПолей КлассифицированныйАдрес
        {
            get
            {
                // Same aggregation for address classification: null means no Справка reported an
                // address problem.
                var статус = new БК.МодельДанных.Управление.СтатусПолей() { Источник = this };
                foreach (var i in Справки)
                    статус.AddIfNotNull(i.КлассифицированныйАдрес);
                return статус.Count > 0 ? статус : null;
            }
        }

        public static string GetTempPath()
        {
            string путь;
            // A setting containing ":" is taken as a full path with a drive letter; anything else
            // is a folder name under the system temporary directory.
            if (Settings.Default.TempPath.Contains(@":"))
                путь = Settings.Default.TempPath;
            else
                путь = Path.Combine(Path.GetTempPath(), Settings.Default.TempPath);
            if (!Directory.Exists(путь))
            {
                // If the folder cannot be created the error is logged and shown in a message box,
                // and the path is still returned, so callers may get a folder that does not exist.
                try
                {
                    Directory.CreateDirectory(путь);
                }
                catch (Exception e)
                {
                    Logger.ErrorFormat(@"Ошибка создания временного каталога ""{0}""", путь);
                    Logger.ErrorFormat(e.ToString((IFormatProvider)null));
                    MessageBox.Show(string.Format(@"Ошибка создания временного каталога ""{0}"". Проверьте правильность указания пути.", путь), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return путь;
        }
    }
}
