/*
 * Keeps the data of one declaration form that belongs to a Пакет. Header fields are WPF dependency
 * properties, and the rows of each section live in observable collections created once in the
 * constructor. Change callbacks keep the submission-basis flags mutually exclusive, keep
 * ОснованиеПодачиСправки in step with three of those flags, and fill in the reporting period and
 * report date. Once Inited is true, changing the period or Уточнение also resets the signature
 * date and the confirmation flag. LoadFromXml reads only the root element of the document it is
 * given, so each call adds at most one row, typed from its Атрибут children. Validate,
 * СтатусЗаполненностиОбязательныхПолей and КлассифицированныйАдрес walk the same data to build
 * warnings and status trees grouped by section.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using БК.Converters;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Прочее;
using БК.МодельДанных.Расходы;
using БК.МодельДанных.Счета;
using БК.МодельДанных.ЦенныеБумаги;
using БК.МодельДанных.Управление;
using БК.Properties;
using log4net;
using BooleanConverter = БК.Converters.BooleanConverter;
using EnumConverter = БК.EnumConverter;
using Tuple = System.ObjectModel.DataProcessing.Tuple;

#endregion

namespace БК
{
    /// <summary>
    /// Реализует справку о доходах, имуществе и обязательствах имущественного характера
    /// </summary>
    [DebuggerDisplay("\\{{ЛичныеДанные.ДокументУдостоверяющийЛичность.ФамилияИмяОтчество,nq}\\}")]
    public abstract class Справка : Документ
    {
        /// <summary>
        /// One logger for every instance, named after the short type name. It records debug traces
        /// of the appendix sheet count, and warnings or errors when LoadFromXml meets attribute
        /// values its switches do not list.
        /// </summary>
        static readonly ILog Logger = LogManager.GetLogger(typeof (Справка).Name);

        /// <summary>
        /// Представляет собой метаданные свойства ЛичныеДанные
        /// </summary>
        public static readonly DependencyProperty СвойствоЛичныеДанные = DependencyProperty.Register("ЛичныеДанные",
                                                                                              typeof(PersonalInfo),
                                                                                              typeof(Справка),
                                                                                              new FrameworkPropertyMetadata(null, (d, e) =>
                                                                                                  {
                                                                                                      // Moves the PropertyChanged subscription from the
                                                                                                      // old PersonalInfo to the new one. Without the
                                                                                                      // unsubscribe, a replaced object would keep raising
                                                                                                      // notifications into this form. Without the
                                                                                                      // subscribe, edits inside the new object would never
                                                                                                      // reach OnPropertyChanged(object,
                                                                                                      // PropertyChangedEventArgs), and the derived titles,
                                                                                                      // image and background would not refresh.
                                                                                                      if (e.OldValue != null)
                                                                                                      {
                                                                                                          ((PersonalInfo)e.OldValue).PropertyChanged -= ((Справка)d).OnPropertyChanged;
                                                                                                      }
                                                                                                      // Also runs for the assignment in the constructor,
                                                                                                      // so the initial PersonalInfo is wired up from the
                                                                                                      // start. A null new value leaves the form with no
                                                                                                      // subscription.
                                                                                                      if (e.NewValue != null)
                                                                                                      {
                                                                                                          ((PersonalInfo)e.NewValue).PropertyChanged += ((Справка)d).OnPropertyChanged;
                                                                                                      }
                                                                                                  }));

        /// <summary>
        /// Возвращает, на кого заполняется справка
        /// </summary>
        [XmlElement("ЗаполняетсяНа")]
        public virtual FillingFor FillingFor
        {
            // The base form reports НаСебя. Because the property is virtual, derived forms can
            // report another value, and titles, phrases, status checks and page roots in this
            // class all branch on whatever FillingFor returns.
            get { return FillingFor.НаСебя; }
        }

        /// <summary>
        /// Возвращает личные данные
        /// </summary>
        [XmlElement("ЛичныеДанные")]
        [DisplayName("Личные данные")]
        public virtual PersonalInfo ЛичныеДанные
        {
            // Reads the value through the dependency property, so the swap callback above runs on
            // every assignment that changes the reference.
            get { return (PersonalInfo)GetValue(СвойствоЛичныеДанные); }
            set { SetValue(СвойствоЛичныеДанные, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства ЛичныеДанныеЗаявителя
        /// </summary>
        public static readonly DependencyProperty ЛичныеДанныеЗаявителяProperty = DependencyProperty.Register(
            "ЛичныеДанныеЗаявителя",
            typeof(PersonalInfo),
            typeof(Справка),
            new FrameworkPropertyMetadata(null, (d, e) => { OnDeclarantPersonalInfoChanged(d, e); }));

        /// <summary>
        /// Возвращает или задает личные данные заявителя
        /// </summary>
        [XmlElement("ЛичныеДанныеЗаявителя")]
        [DisplayName("Личные данные заявителя")]
        public PersonalInfo ЛичныеДанныеЗаявителя
        {
            // Backed by ЛичныеДанныеЗаявителяProperty, whose change callback forwards to
            // OnDeclarantPersonalInfoChanged to move the PropertyChanged subscription.
            get { return (PersonalInfo)GetValue(ЛичныеДанныеЗаявителяProperty); }
            set { SetValue(ЛичныеДанныеЗаявителяProperty, value); }
        }

        /// <summary>
        /// Static adapter that the property metadata requires. It casts the dependency object to
        /// Справка and hands the event to the instance overload.
        /// </summary>
        private static void OnDeclarantPersonalInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Справка)d).OnDeclarantPersonalInfoChanged(e);
        }

        /// <summary>
        /// Does the same old-to-new subscription swap as the ЛичныеДанные callback, so edits in the
        /// declarant's data also reach OnPropertyChanged and the titles, image and background
        /// refresh.
        /// </summary>
        void OnDeclarantPersonalInfoChanged(DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribes first, so the same PersonalInfo assigned to two forms does not keep
            // notifying a form that has dropped it.
            if (e.OldValue != null)
            {
                ((PersonalInfo)e.OldValue).PropertyChanged -= OnPropertyChanged;
            }
            if (e.NewValue != null)
            {
                ((PersonalInfo)e.NewValue).PropertyChanged += OnPropertyChanged;
            }
        }

        /// <summary>
        /// Возвращает или задает тип должности заявителя
        /// </summary>
        public ТипДолжности ТипДолжностиЗаявителя { get; set; }

        #region Классификаторы

        /// <summary>
        /// Представляет собой метаданные свойства "НаименованиеКадровогоПодразделения"
        /// </summary>
        public static readonly Classifier КлассификаторНаименованиеКадровогоПодразделения = Classifier.Load("НаименованиеКадровогоПодразделения", null);

        /// <summary>
        /// Представляет собой метаданные свойства "Организации"
        /// </summary>
        public static readonly Classifier КлассификаторОрганизации = Classifier.Load("Организации", null);

        /// <summary>
        /// Представляет собой метаданные свойства "Имена"
        /// </summary>
        public static readonly Classifier КлассификаторИмен = Classifier.Load("Имена", null);

        /// <summary>
        /// Представляет собой метаданные свойства "Отчества"
        /// </summary>
        public static readonly Classifier КлассификаторОтчеств = Classifier.Load("Отчества", null);

        #endregion Классификаторы

        #region ОснованиеПодачиСправки

        /// <summary>
        /// Представляет собой метаданные свойства "НаименованиеКадровогоПодразделения"
        /// </summary>
        public static readonly DependencyProperty СвойствоНаименованиеКадровогоПодразделения = DependencyProperty.Register(
            "НаименованиеКадровогоПодразделения", typeof(String), typeof(Справка),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Возвращает или задает НаименованиеКадровогоПодразделения
        /// </summary>
        [XmlElement("НаименованиеКадровогоПодразделения")]
        [DisplayName("Наименование кадрового подразделения")]
        public string НаименованиеКадровогоПодразделения
        {
            // Stores a plain string with no change callback. The constructor copies the initial
            // value from the owning Пакет.
            get { return (string)GetValue(СвойствоНаименованиеКадровогоПодразделения); }
            set { SetValue(СвойствоНаименованиеКадровогоПодразделения, value); }
        }

        /// <summary>
        /// Возвращает контекстное меню
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [XmlIgnore]
        public virtual ContextMenu ContextMenu
        {
            // Set only by this class or derived classes; nothing in this class assigns it.
            get;
            protected set;
        }

        /// <summary>
        /// Представляет собой метаданные свойства "ОснованиеПодачиСправки"
        /// </summary>
        public static readonly DependencyProperty СвойствоОснованиеПодачиСправки = DependencyProperty.Register(
            "ОснованиеПодачиСправки",
            typeof(ОснованиеПодачиСправки),
            typeof(Справка),
            new FrameworkPropertyMetadata(
                ОснованиеПодачиСправки.ВРамкахДекларационнойКомпании,
                (d, e) =>
                {
                    // Fires when ОснованиеПодачиСправки changes, including from SetValue inside
                    // the flag callbacks below. Setting a flag that is already true raises no
                    // further change, so the two kinds of callback do not loop.
                    var справка = d as Справка;
                    if (справка != null)
                    {
                        // Turns the matching boolean flag on. Its own callback then clears the
                        // competing flags and, for the campaign and candidate bases, sets the
                        // reporting dates. An enum value other than these three turns no flag on.
                        switch (справка.ОснованиеПодачиСправки)
                        {
                            case ОснованиеПодачиСправки.ВРамкахДекларационнойКомпании:
                                справка.ВРамкахДекларационнойКомпании = true;
                                break;
                            case ОснованиеПодачиСправки.ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность:
                                справка.ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность = true;
                                break;
                            case ОснованиеПодачиСправки.Иное:
                                справка.ВРамкахИногоОснованияПодачиСправки = true;
                                break;
                        }
                        // Runs on every basis change, with no Inited check. The signature date
                        // becomes today, and the user must confirm the data again. The new
                        // ДатаПодписи may also recompute the appendix sheet count if Inited is
                        // true.
                        справка.ДатаПодписи = DateTime.Now.Date;
                        справка.ДостоверностьИПолнотуНастоящихСведенийПодтверждаю = false;
                    }
                }));

        /// <summary>
        /// Возвращает или задает ОснованиеПодачиСправки
        /// </summary>
        [Хранение]
        [RefreshProperties(RefreshProperties.All)]
        public ОснованиеПодачиСправки ОснованиеПодачиСправки
        {
            // The enum is the persisted form of the basis ([Хранение]). The boolean flags are
            // [XmlIgnore], so after loading they follow from this value through the callback
            // above.
            get { return (ОснованиеПодачиСправки)GetValue(СвойствоОснованиеПодачиСправки); }
            set { SetValue(СвойствоОснованиеПодачиСправки, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства "ВРамкахДекларационнойКомпании"
        /// </summary>
        // ReSharper disable ConvertClosureToMethodGroup
        public static readonly DependencyProperty СвойствоВРамкахДекларационнойКомпании =
            DependencyProperty.Register("ВРамкахДекларационнойКомпании", typeof(Boolean), typeof(Справка),
                                        new FrameworkPropertyMetadata(
                                            true,
                                            (d, e) =>
                                                {
                                                    // Acts only when the flag becomes true. Clearing it
                                                    // does nothing, so one flag is switched off only by
                                                    // another flag being switched on. The default
                                                    // metadata value is true, matching the enum's
                                                    // default.
                                                    var справка = d as Справка;
                                                    if ((справка != null) && справка.ВРамкахДекларационнойКомпании)
                                                    {
                                                        // Writes through SetValue rather than the CLR
                                                        // setters. Each cleared flag's callback tests for
                                                        // true and so returns at once. Setting the enum to
                                                        // the value it already has raises no change
                                                        // callback.
                                                        справка.SetValue(СвойствоОснованиеПодачиСправки,
                                                                         ОснованиеПодачиСправки.ВРамкахДекларационнойКомпании);
                                                        справка.SetValue(СвойствоВРамкахИногоОснованияПодачиСправки, false);
                                                        справка.SetValue(IsAwardingCauseProperty, false);
                                                        справка.SetValue(IsConfermentRankCauseProperty, false);
                                                        справка.SetValue(IsConfermentMilitaryRankCauseProperty, false);
                                                        справка.SetValue(СвойствоВРамкахРассмотренияКандидатаНаГосударственнуюДолжность, false);
                                                        // A form that was a candidate becomes a
                                                        // substituted-position form. Setting IsDeputized
                                                        // true runs OnIsDeputizedChanged, which also clears
                                                        // IsCandidateForGovermentAppointment and IsJudge
                                                        // before the next line runs.
                                                        if (справка.IsCandidateForGovermentAppointment)
                                                        {
                                                            справка.SetValue(IsDeputizedProperty, true);
                                                        }
                                                        справка.SetValue(IsCandidateForGovermentAppointmentProperty, false);
                                                        // Reporting period becomes the whole previous
                                                        // calendar year: with today in year Y, the start is
                                                        // 1 January Y-1, and the end and report date are 31
                                                        // December Y-1. With Inited true, each date setter
                                                        // below resets ДатаПодписи and the confirmation flag
                                                        // through its own callback.
                                                        справка.ОтчетныйПериодНачало = new DateTime(DateTime.Today.Year - 1, 1, 1);
                                                        справка.ОтчетныйПериодКонец = new DateTime(DateTime.Today.Year - 1, 12, 31);
                                                        справка.ДатаОтчета = new DateTime(DateTime.Today.Year - 1, 12, 31);
                                                    }
                                                }));
        // ReSharper restore ConvertClosureToMethodGroup

        /// <summary>
        /// Возвращает или задает флаг "В рамках декларационной кампании?"
        /// </summary>
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("В рамках декларационной кампании?")]
        public Boolean ВРамкахДекларационнойКомпании
        {
            // Flag view of one ОснованиеПодачиСправки value, shown in the property grid.
            // RefreshProperties.All makes the grid reread every property, because its callback
            // changes several others.
            get { return (Boolean)GetValue(СвойствоВРамкахДекларационнойКомпании); }
            set { SetValue(СвойствоВРамкахДекларационнойКомпании, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства "ВРамкахИногоОснованияПодачиСправки"
        /// </summary>
        // ReSharper disable ConvertClosureToMethodGroup
        public static readonly DependencyProperty СвойствоВРамкахИногоОснованияПодачиСправки =
            DependencyProperty.Register("ВРамкахИногоОснованияПодачиСправки", typeof(Boolean), typeof(Справка),
                                        new FrameworkPropertyMetadata(
                                            false,
                                            (d, e) =>
                                                {
                                                    // Acts only when the flag becomes true. It sets the
                                                    // enum to Иное and clears all other basis flags,
                                                    // including IsJudge, but leaves IsDeputized and the
                                                    // reporting dates as they are.
                                                    var справка = d as Справка;
                                                    if ((справка != null) && справка.ВРамкахИногоОснованияПодачиСправки)
                                                    {
                                                        справка.SetValue(СвойствоОснованиеПодачиСправки,
                                                                         ОснованиеПодачиСправки.Иное);
                                                        справка.SetValue(IsAwardingCauseProperty, false);
                                                        справка.SetValue(СвойствоВРамкахДекларационнойКомпании, false);
                                                        справка.SetValue(СвойствоВРамкахРассмотренияКандидатаНаГосударственнуюДолжность,false);
                                                        справка.SetValue(IsConfermentMilitaryRankCauseProperty, false);
                                                        справка.SetValue(IsConfermentRankCauseProperty, false);
                                                        справка.SetValue(IsCandidateForGovermentAppointmentProperty, false);
                                                        справка.SetValue(IsJudgeProperty, false);
                                                    }
                                                }));
        // ReSharper restore ConvertClosureToMethodGroup

        /// <summary>
        /// Возвращает или задает флаг "В ином случае?"
        /// </summary>
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("В ином случае?")]
        public Boolean ВРамкахИногоОснованияПодачиСправки
        {
            // Flag view of the Иное basis. Only turning it on has an effect, through the callback
            // above.
            get { return (Boolean)GetValue(СвойствоВРамкахИногоОснованияПодачиСправки); }
            set { SetValue(СвойствоВРамкахИногоОснованияПодачиСправки, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства "ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность"
        /// </summary>
        // ReSharper disable ConvertClosureToMethodGroup
        public static readonly DependencyProperty СвойствоВРамкахРассмотренияКандидатаНаГосударственнуюДолжность =
            DependencyProperty.Register(
                "ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность", typeof(Boolean), typeof(Справка),
                new FrameworkPropertyMetadata(
                    false,
                    (d, e) =>
                        {
                            // Acts only when the flag becomes true. Besides clearing the competing
                            // flags, it turns IsCandidateForGovermentAppointment on. That callback
                            // sets this flag true again, which is no change, so the chain stops
                            // there.
                            var справка =
                                d as Справка;
                            if (справка != null &&
                                справка.ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность)
                            {
                                справка.SetValue(СвойствоОснованиеПодачиСправки, 
                                           ОснованиеПодачиСправки.ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность);
                                справка.SetValue(СвойствоВРамкахИногоОснованияПодачиСправки, false);
                                справка.SetValue(IsAwardingCauseProperty, false);
                                справка.SetValue(IsConfermentRankCauseProperty, false);
                                справка.SetValue(IsConfermentMilitaryRankCauseProperty, false);
                                справка.SetValue(СвойствоВРамкахДекларационнойКомпании, false);
                                справка.SetValue(IsCandidateForGovermentAppointmentProperty, true);
                                справка.SetValue(IsJudgeProperty, false);
                                // The reporting period is the previous calendar year, the same as
                                // for the campaign basis.
                                справка.ОтчетныйПериодНачало = new DateTime(
                                    DateTime.Today.Year - 1,
                                    1, 1);
                                справка.ОтчетныйПериодКонец = new DateTime(
                                    DateTime.Today.Year - 1,
                                    12, 31);
                                // Report date becomes the first day of the previous month. With
                                // today on 15 March the date is 1 February of the same year. With
                                // today in January, AddMonths(-1) crosses into December, so the
                                // date is 1 December of the previous year.
                                var date = DateTime.Today.AddMonths(-1);
                                справка.ДатаОтчета = new DateTime(
                                    date.Year, date.Month, 1);
                            }
                        }));
        // ReSharper restore ConvertClosureToMethodGroup

        /// <summary>
        /// Возвращает или задает флаг "В рамках рассмотрения кандидата на государственную должность?"
        /// </summary>
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("В рамках рассмотрения кандидата на государственную должность?")]
        public Boolean ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность
        {
            // Flag view of the candidate basis. The date rules applied here match the day-1 check
            // in Validate.
            get { return (Boolean)GetValue(СвойствоВРамкахРассмотренияКандидатаНаГосударственнуюДолжность); }
            set { SetValue(СвойствоВРамкахРассмотренияКандидатаНаГосударственнуюДолжность, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства "ИноеОснованиеПодачиСправки"
        /// </summary>
        public static readonly DependencyProperty СвойствоИноеОснованиеПодачиСправки = DependencyProperty.Register(
            "ИноеОснованиеПодачиСправки", typeof(String), typeof(Справка),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Возвращает или задает ИноеОснованиеПодачиСправки
        /// </summary>
        [Browsable(false)]
        [DisplayName("Иное")]
        public String ИноеОснованиеПодачиСправки
        {
            // Free-text companion to the Иное basis. It is [Browsable(false)], so it is edited
            // elsewhere than the property grid, and nothing in this class clears it when the basis
            // changes.
            get { return (String)GetValue(СвойствоИноеОснованиеПодачиСправки); }
            set { SetValue(СвойствоИноеОснованиеПодачиСправки, value); }
        }

        #endregion

        /// <summary>
        /// Возвращает признак завершенности раздела справки
        /// </summary>
        public bool ПризнакЗаполненияОсновныхДанных
        {
            // True only when surname and first name are both non-empty after TrimIfNotNull and the
            // birth date is not DateTime.MinValue, the default of an unset DateTime. Patronymic is
            // not required. OnPropertyChanged(object, string) raises a change for this name when
            // the sender is the identity document.
            get
            {
                return
                    (!String.IsNullOrEmpty(ЛичныеДанные.ДокументУдостоверяющийЛичность.Фамилия.TrimIfNotNull())
                     && !String.IsNullOrEmpty(ЛичныеДанные.ДокументУдостоверяющийЛичность.Имя.TrimIfNotNull()))
                    &&
                    ЛичныеДанные.ДокументУдостоверяющийЛичность.ДатаРождения != DateTime.MinValue;
            }
        }

        /// <summary>
        /// Представляет собой метаданные свойства ПравовыеОснованияДляПредоставленияСведенийОРасходахОтсутствуют
        /// </summary>
        public static readonly DependencyProperty СвойствоПравовыеОснованияДляПредоставленияСведенийОРасходахОтсутствуют =
            DependencyProperty.Register("ПравовыеОснованияДляПредоставленияСведенийОРасходахОтсутствуют", typeof(bool), typeof(Справка), new FrameworkPropertyMetadata(false));
        
        /// <summary>
        /// Получает/устанавливает признак описания правовых оснований для предоставления сведений о расходах отсутствуют
        /// </summary>
        [TypeConverter(typeof(BooleanConverter))]
        public bool ПравовыеОснованияДляПредоставленияСведенийОРасходахОтсутствуют
        {
            // Plain flag with no change callback. It is shown through the custom BooleanConverter
            // aliased at the top of the file.
            get { return (bool)GetValue(СвойствоПравовыеОснованияДляПредоставленияСведенийОРасходахОтсутствуют); }
            set { SetValue(СвойствоПравовыеОснованияДляПредоставленияСведенийОРасходахОтсутствуют, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства "ДостоверностьИПолнотуНастоящихСведенийПодтверждаю"
        /// </summary>
        public static readonly DependencyProperty СвойствоДостоверностьИПолнотуНастоящихСведенийПодтверждаю =
            DependencyProperty.Register(
                "ДостоверностьИПолнотуНастоящихСведенийПодтверждаю", typeof(Boolean), typeof(Справка),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Получает или устанавливает признак достоверности и полноты настоящих сведений подтверждаю
        /// </summary>
        [TypeConverter(typeof(BooleanConverter))]
        public Boolean ДостоверностьИПолнотуНастоящихСведенийПодтверждаю
        {
            // Confirmation flag. Changes to the basis, reporting period or Уточнение clear it, so
            // it must be set again after any of those edits.
            get { return (Boolean)GetValue(СвойствоДостоверностьИПолнотуНастоящихСведенийПодтверждаю); }
            set { SetValue(СвойствоДостоверностьИПолнотуНастоящихСведенийПодтверждаю, value); }
        }

        #region КоличествоЛистовПриложения

        /// <summary>
        /// Представляет собой метаданные свойства КоличествоЛистовПриложения
        /// </summary>
        public static readonly DependencyProperty СвойствоКоличествоЛистовПриложения = DependencyProperty.Register(
            "КоличествоЛистовПриложения", typeof(uint?), typeof(Справка),
            new FrameworkPropertyMetadata(null,(d,e)=>{
                                                         // Logs every change with the concrete type name, old
                                                         // and new values, for tracing the several places
                                                         // that rewrite this count: the constructor's
                                                         // Приложения handler, Счета_CollectionChanged and
                                                         // the ДатаПодписи callback.
                                                         Logger.DebugFormat("{2}.КоличествоЛистовПриложения:\"{0}\"->\"{1}\"",e.OldValue,e.NewValue,d.GetType().Name);
                                                      }));
        /// <summary>
        /// Возвращает или задает количество листов приложения
        /// </summary>
        [Browsable(false)]
        public uint? КоличествоЛистовПриложения
        {
            // Nullable: null means no count is known. Validate treats null as zero, and
            // Счета_CollectionChanged stores null instead of zero.
            get { return (uint?) GetValue(СвойствоКоличествоЛистовПриложения); }
            set { SetValue(СвойствоКоличествоЛистовПриложения, value); }
        }

        /// <summary>
        /// Возвращает количество листов приложения по разделу 'Сведения о счетах в банках и иных кредитных организациях'
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        uint КоличествоЛистовПриложенияПоРазделуСведенияОСчетахВБанкахИИныхКредитныхОрганизациях
        {
            // Sums statement sheets only for accounts whose СуммаНеПревышаетОбщийДоход is false,
            // counting a null sheet count as zero. With accounts (false, 2 sheets), (false, null),
            // (true, 5), the result is 2. An empty Счета collection gives the seed, 0. The private
            // property is read by Счета_CollectionChanged and Validate.
            get
            {
                // The seed is cast to uint so Aggregate accumulates in uint. The null-coalescing
                // operator turns each missing sheet count into 0 before it is added.
                return Счета.Where(счет => !счет.СуммаНеПревышаетОбщийДоход).Aggregate(
                    (uint) 0, (i, счет) => i + (счет.КоличествоЛистовВыписки ?? 0));
            }
        }

        #endregion

        #region Issue40
        /// <summary>
        /// Представляет собой метаданные свойства "IsConfermentRankCause"
        /// </summary>
        public static readonly DependencyProperty IsConfermentRankCauseProperty = DependencyProperty.Register(
            "IsConfermentRankCause", typeof(Boolean), typeof(Справка),
            new FrameworkPropertyMetadata(false, OnIsConfermentRankCauseChanged));

        /// <summary>
        /// Static adapter required by the property metadata. It forwards the change to the instance
        /// method on the same form.
        /// </summary>
        static void OnIsConfermentRankCauseChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            ((Справка)d).OnIsConfermentRankCauseChanged(e);
        }

        /// <summary>
        /// When this flag turns on, it clears every other basis flag except IsDeputized. Each
        /// cleared flag's own callback tests for true and returns, so the cascade stops after one
        /// level. Turning the flag off has no effect.
        /// </summary>
        void OnIsConfermentRankCauseChanged(DependencyPropertyChangedEventArgs e)
        {
            // Reads the current value rather than e.NewValue. The result is the same here, because
            // the callback runs after the new value is stored.
            if(IsConfermentRankCause)
            {
                ВРамкахИногоОснованияПодачиСправки = false;
                IsAwardingCause = false;
                IsConfermentMilitaryRankCause = false;
                ВРамкахДекларационнойКомпании = false;
                ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность = false;
                IsCandidateForGovermentAppointment = false;
                IsJudge = false;
            }
        }

        /// <summary>
        /// Возвращает или задает USE_CODE_49
        /// </summary>
        [DisplayName("В рамках рассмотрения вопроса о присуждении чина?")]
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.All)]
        public Boolean IsConfermentRankCause
        {
            // [XmlIgnore], so it is not written by the XML serializer. The value lives only in the
            // dependency property for the session.
            get { return (Boolean)GetValue(IsConfermentRankCauseProperty); }
            set { SetValue(IsConfermentRankCauseProperty, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства "IsConfermentMilitaryRankCause"
        /// </summary>
        public static readonly DependencyProperty IsConfermentMilitaryRankCauseProperty = DependencyProperty.Register(
            "IsConfermentMilitaryRankCause", typeof(Boolean), typeof(Справка),
            new FrameworkPropertyMetadata(false, OnIsConfermentMilitaryRankCauseChanged));

        /// <summary>
        /// Static adapter forwarding to the instance handler below.
        /// </summary>
        static void OnIsConfermentMilitaryRankCauseChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            ((Справка)d).OnIsConfermentMilitaryRankCauseChanged(e);
        }

        /// <summary>
        /// Same exclusivity rule as for IsConfermentRankCause: turning this flag on clears the
        /// other basis flags except IsDeputized, and turning it off changes nothing.
        /// </summary>
        void OnIsConfermentMilitaryRankCauseChanged(DependencyPropertyChangedEventArgs e)
        {
            if(IsConfermentMilitaryRankCause)
            {
                ВРамкахИногоОснованияПодачиСправки = false;
                IsAwardingCause = false;
                IsConfermentRankCause = false;
                ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность = false;
                ВРамкахДекларационнойКомпании = false;
                IsCandidateForGovermentAppointment = false;
                IsJudge = false;
            }
        }
        /// <summary>
        /// Возвращает или задает USE_CODE_50
        /// </summary>
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("В рамках рассмотрения вопроса о присуждении звания?")]
        public Boolean IsConfermentMilitaryRankCause
        {
            // Backed by IsConfermentMilitaryRankCauseProperty. The change callback holds all the
            // logic.
            get { return (Boolean)GetValue(IsConfermentMilitaryRankCauseProperty); }
            set { SetValue(IsConfermentMilitaryRankCauseProperty, value); }
        }
        /// <summary>
        /// Представляет собой метаданные свойства "IsAwardingCause"
        /// </summary>
        public static readonly DependencyProperty IsAwardingCauseProperty = DependencyProperty.Register(
            "IsAwardingCause", typeof(Boolean), typeof(Справка),
            new FrameworkPropertyMetadata(false, OnIsAwardingCauseChanged));

        /// <summary>
        /// Static adapter forwarding to the instance handler below.
        /// </summary>
        static void OnIsAwardingCauseChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            ((Справка)d).OnIsAwardingCauseChanged(e);
        }

        /// <summary>
        /// When turned on, clears every other basis flag except IsDeputized, so at most one of
        /// these causes stays on after a user toggles it in the grid.
        /// </summary>
        void OnIsAwardingCauseChanged(DependencyPropertyChangedEventArgs e)
        {
            if(IsAwardingCause)
            {
                ВРамкахИногоОснованияПодачиСправки = false;
                ВРамкахДекларационнойКомпании = false;
                ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность = false;
                IsConfermentMilitaryRankCause = false;
                IsConfermentRankCause = false;
                IsCandidateForGovermentAppointment = false;
                IsJudge = false;
            }
        }

        /// <summary>
        /// Возвращает или задает USE_CODE_3
        /// </summary>
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("В рамках рассмотрения вопроса о награждении?")]
        public Boolean IsAwardingCause
        {
            // [XmlIgnore] with RefreshProperties.All, so the grid rereads the sibling flags this
            // setter can clear.
            get { return (Boolean)GetValue(IsAwardingCauseProperty); }
            set { SetValue(IsAwardingCauseProperty, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства "IsJudge"
        /// </summary>
        public static readonly DependencyProperty IsJudgeProperty = DependencyProperty.Register(
            "IsJudge", typeof(Boolean), typeof(Справка),
            new FrameworkPropertyMetadata(false, OnIsJudgeChanged));

        /// <summary>
        /// Static adapter forwarding to the instance handler below.
        /// </summary>
        static void OnIsJudgeChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            ((Справка)d).OnIsJudgeChanged(e);
        }

        /// <summary>
        /// When turned on, clears the other causes, turns ВРамкахДекларационнойКомпании on and
        /// clears IsDeputized. Turning the campaign flag on runs its callback, which sets the enum
        /// to the campaign basis and resets the reporting period to the previous year.
        /// </summary>
        void OnIsJudgeChanged(DependencyPropertyChangedEventArgs e)
        {
            if(IsJudge)
            {
                ВРамкахИногоОснованияПодачиСправки = false;
                IsAwardingCause = false;
                IsConfermentRankCause = false;
                IsConfermentMilitaryRankCause = false;
                // Uses the CLR setter, so the campaign callback runs only if the flag was false
                // before. If it was already true, the reporting dates are left as they are.
                ВРамкахДекларационнойКомпании = true;
                ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность = false;
                IsCandidateForGovermentAppointment = false;
                IsDeputized = false;
            }
        }

        /// <summary>
        /// Возвращает или задает USE_CODE_54
        /// </summary>
        [XmlIgnore]
        [DisplayName("Судья?")]
        [RefreshProperties(RefreshProperties.All)]
        public Boolean IsJudge
        {
            // Backed by IsJudgeProperty. Only the change callback gives it behaviour.
            get { return (Boolean)GetValue(IsJudgeProperty); }
            set { SetValue(IsJudgeProperty, value); }
        }
        /// <summary>
        /// Представляет собой метаданные свойства "IsDeputized"
        /// </summary>
        public static readonly DependencyProperty IsDeputizedProperty = DependencyProperty.Register(
            "IsDeputized", typeof(Boolean), typeof(Справка),
            new FrameworkPropertyMetadata(false, OnIsDeputizedChanged));

        /// <summary>
        /// Static adapter forwarding to the instance handler below.
        /// </summary>
        static void OnIsDeputizedChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            ((Справка)d).OnIsDeputizedChanged(e);
        }

        /// <summary>
        /// Mirrors OnIsJudgeChanged with the roles swapped: turning this flag on clears the other
        /// causes and IsJudge, and turns on the campaign flag, which sets the enum and the
        /// reporting dates.
        /// </summary>
        void OnIsDeputizedChanged(DependencyPropertyChangedEventArgs e)
        {
            if(IsDeputized)
            {
                ВРамкахИногоОснованияПодачиСправки = false;
                IsAwardingCause = false;
                IsConfermentRankCause = false;
                IsConfermentMilitaryRankCause = false;
                ВРамкахДекларационнойКомпании = true;
                ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность = false;
                IsCandidateForGovermentAppointment = false;
                IsJudge = false;
            }
        }

        /// <summary>
        /// Возвращает или задает USE_CODE_53
        /// </summary>
        [DisplayName("Замещаемая должность?")]
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.All)]
        public Boolean IsDeputized
        {
            // Also set from the campaign flag's callback when a candidate form becomes a campaign
            // form.
            get { return (Boolean)GetValue(IsDeputizedProperty); }
            set { SetValue(IsDeputizedProperty, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства "IsCandidateForGovermentAppointment"
        /// </summary>
        public static readonly DependencyProperty IsCandidateForGovermentAppointmentProperty =
            DependencyProperty.Register(
                "IsCandidateForGovermentAppointment", typeof (Boolean), typeof (Справка),
                new FrameworkPropertyMetadata(false, OnIsCandidateForGovermentAppointmentChanged));
        /// <summary>
        /// Static adapter forwarding to the instance handler below.
        /// </summary>
        static void OnIsCandidateForGovermentAppointmentChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            ((Справка)d).OnIsCandidateForGovermentAppointmentChanged(e);
        }

        /// <summary>
        /// When turned on, clears the other causes and turns on
        /// ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность. That callback sets the enum, the
        /// previous-year period and the report date to the first day of the previous month, then
        /// sets this flag true again, which is no change.
        /// </summary>
        void OnIsCandidateForGovermentAppointmentChanged(DependencyPropertyChangedEventArgs e)
        {
            if(IsCandidateForGovermentAppointment)
            {
                ВРамкахИногоОснованияПодачиСправки = false;
                IsAwardingCause = false;
                IsConfermentRankCause = false;
                IsConfermentMilitaryRankCause = false;
                ВРамкахДекларационнойКомпании = false;
                ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность = true;
                IsJudge = false;
                IsDeputized = false;
            }
        }
        /// <summary>
        /// Возвращает или задает USE_CODE_61
        /// </summary>
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.All)]
        public Boolean IsCandidateForGovermentAppointment
        {
            // Read by the campaign flag's callback to decide whether IsDeputized must be turned on
            // when the basis switches to the campaign.
            get { return (Boolean)GetValue(IsCandidateForGovermentAppointmentProperty); }
            set { SetValue(IsCandidateForGovermentAppointmentProperty, value); }
        }

        #endregion
        /// <summary>
        /// Представляет собой метаданные свойства "ДатаУтвержденияДолжности"
        /// </summary>
        public static readonly DependencyProperty СвойствоДатаУтвержденияДолжности = DependencyProperty.Register(
            "ДатаУтвержденияДолжности", typeof(DateTime), typeof(Справка),
            new FrameworkPropertyMetadata(DateTime.Today));

        /// <summary>
        /// Получает/задает ДатаУтвержденияДолжности
        /// </summary>
        [XmlElement("ДатаУтвержденияДолжности")]
        [XmlDateTime("yyyy-MM-dd")]
        [DisplayName("Дата утверждения должности")]
        public DateTime ДатаУтвержденияДолжности
        {
            // The default comes from metadata built once, when the static field is initialized.
            // Every new form therefore defaults to the date the type was first used, not to the
            // day the form is created.
            get { return (DateTime)GetValue(СвойствоДатаУтвержденияДолжности); }
            set { SetValue(СвойствоДатаУтвержденияДолжности, value); }
        }

        /// <summary>
        /// Представляет собой метаданные свойства ОтчётныйПериодНачало
        /// </summary>
        internal static readonly DependencyProperty СвойствоОтчетныйПериодНачало = DependencyProperty.Register(
            "ОтчетныйПериодНачало",
            typeof(DateTime),
            typeof(Справка),
            new PropertyMetadata(new DateTime(
                                     DateTime.Today.Year - 1, 1, 1),
                                 (o, args) =>
                                     {
                                         // Direct cast: the callback expects only Справка
                                         // instances, and any other dependency object would throw
                                         // here.
                                         var справка = (Справка)o;
                                         // While Inited is false, for example during construction
                                         // and XML loading, period changes leave the signature
                                         // date and confirmation alone. Loaded values therefore
                                         // survive the load.
                                         if (справка.Inited == false)
                                         {
                                             return;
                                         }
                                         // After initialization, changing the period start
                                         // re-dates the signature to today and withdraws the
                                         // confirmation, so an altered form must be confirmed
                                         // again.
                                         справка.ДатаПодписи = DateTime.Now.Date;
                                         справка.ДостоверностьИПолнотуНастоящихСведенийПодтверждаю = false;
                                     }));

        /// <summary>
        /// Возвращает или задает ОтчетныйПериодНачало
        /// </summary>
        [XmlElement("ОтчетныйПериодНачало")]
        [XmlDateTime("yyyy-MM-dd")]
        [DisplayName("Начало отчётного периода")]
        public DateTime ОтчетныйПериодНачало
        {
            // The default of 1 January of the previous year is computed once, when the static
            // field is initialized. The campaign and candidate callbacks set it again from the
            // current date.
            get { return (DateTime)GetValue(СвойствоОтчетныйПериодНачало); }
            set { SetValue(СвойствоОтчетныйПериодНачало, value); }
        }

        /// <summary>
        /// Представляет собой внутренние метаданные свойства ОтчетныйПериодКонец
        /// </summary>
        internal static readonly DependencyProperty СвойствоОтчетныйПериодКонец =
            DependencyProperty.Register(
                "ОтчетныйПериодКонец",
                typeof(DateTime),
                typeof(Справка),
                new PropertyMetadata(new DateTime(
                                         DateTime.Today.Year - 1, 12, 31),
                                     (o, args) =>
                                         {
                                             // Same gating as the period start: nothing happens
                                             // until Inited is true.
                                             var справка = (Справка)o;
                                             if (справка.Inited == false)
                                             {
                                                 return;
                                             }
                                             // Re-dates the signature and withdraws the
                                             // confirmation. The new ДатаПодписи may in turn
                                             // recompute the appendix sheet count.
                                             справка.ДатаПодписи = DateTime.Now.Date;
                                             справка.ДостоверностьИПолнотуНастоящихСведенийПодтверждаю = false;
                                         })
                );

        /// <summary>
        /// Возвращает или задает ОтчетныйПериодКонец
        /// </summary>
        [XmlElement("ОтчетныйПериодКонец")]
        [XmlDateTime("yyyy-MM-dd")]
        [DisplayName("Конец отчётного периода")]
        public DateTime ОтчетныйПериодКонец
        {
            // Validate requires this to be 31 December of the same year as the period start.
            get { return (DateTime)GetValue(СвойствоОтчетныйПериодКонец); }
            set { SetValue(СвойствоОтчетныйПериодКонец, value); }
        }

        /// <summary>
        /// Представляет собой внутренние метаданные свойства ДатаОтчета
        /// </summary>
        internal static readonly DependencyProperty СвойствоДатаОтчета = DependencyProperty.Register(
            "ДатаОтчета", typeof(DateTime), typeof(Справка),
            new PropertyMetadata(new DateTime(
                                     DateTime.Today.Year - 1, 12, 31)));


        /// <summary>
        /// Получает/Устанавливает отчётную дату
        /// </summary>
        [XmlElement("ДатаОтчета")]
        [DisplayName("Отчётная дата")]
        [XmlDateTime("yyyy-MM-dd")]
        public DateTime ДатаОтчета
        {
            // No change callback. It is written by the campaign callback (31 December) and the
            // candidate callback (first of the previous month), and checked by Validate against
            // ОснованиеПодачиСправки.
            get { return (DateTime)GetValue(СвойствоДатаОтчета); }
            set { SetValue(СвойствоДатаОтчета, value); }
        }


        /// <summary>
        /// Представляет собой метаданные свойства ДатаПодписи
        /// </summary>
        static readonly DependencyProperty СвойствоДатаПодписи = DependencyProperty.Register(
            "ДатаПодписи", typeof(DateTime), typeof(Справка),
            new PropertyMetadata(DateTime.Today,
                                 (o, args) =>
                                     {
                                         // The static field for this property is private, so
                                         // outside code reaches the signature date only through
                                         // the CLR property.
                                         var справка = (Справка)o;
                                         // Skipped until Inited is true, so loading a saved
                                         // signature date does not overwrite the loaded appendix
                                         // count.
                                         if (справка.Inited == false)
                                         {
                                             return;
                                         }
                                         // Replaces the appendix count with the sum of
                                         // КоличествоЛистов over Приложения. Any larger value left
                                         // by Счета_CollectionChanged from bank statements is
                                         // overwritten, and Validate may then flag the count as
                                         // too small.
                                         справка.КоличествоЛистовПриложения =
                                             (uint?)справка.Приложения.Sum(s => s.КоличествоЛистов);
                                     }));

        /// <summary>
        /// Получает/Устанавливает дату подписи
        /// </summary>
        [XmlDateTime("yyyy-MM-dd")]
        [DisplayName("Дата подписи")]
        public DateTime ДатаПодписи
        {
            // Set to today by the basis, period and Уточнение callbacks. Validate checks it
            // against a fixed lower bound, the period end and, for the campaign basis, the month.
            get { return (DateTime)GetValue(СвойствоДатаПодписи); }
            set { SetValue(СвойствоДатаПодписи, value); }
        }

        /// <summary>
        /// Представляет собой внутренние метаданные свойства НазваниеПринтера
        /// </summary>
        internal static readonly DependencyProperty СвойствоНазваниеПринтера = DependencyProperty.Register(
            "НазваниеПринтера", typeof(String),
            typeof(Справка), new PropertyMetadata(String.Empty));


        /// <summary>
        /// Получает/Устанавливает название принтера
        /// </summary>
        [XmlElement("НазваниеПринтера")]
        [DisplayName("Название принтера")]
        [Browsable(false)]
        public string НазваниеПринтера
        {
            // The default is String.Empty rather than null.
            get { return (String)GetValue(СвойствоНазваниеПринтера); }
            set { SetValue(СвойствоНазваниеПринтера, value); }
        }

        /// <summary>
        /// Возвращает или задает метку времени
        /// </summary>
        public DateTime МеткаВремени { get; set; }

        /// <summary>
        /// Представляет собой метаданные свойства "Уточнение"
        /// </summary>
        public static readonly DependencyProperty СвойствоУточнение = DependencyProperty.Register(
            "Уточнение", typeof (bool), typeof (Справка),
            new FrameworkPropertyMetadata(false,(o, args) =>
                                                    {
                                                        // Same Inited gate as the period callbacks.
                                                        var справка = (Справка)o;
                                                        if (справка.Inited == false)
                                                        {
                                                            return;
                                                        }
                                                        // Switching between a primary and a refining form
                                                        // re-dates the signature and withdraws the
                                                        // confirmation. Validate allows a later signing
                                                        // month for refining campaign forms.
                                                        справка.ДатаПодписи = DateTime.Now.Date;
                                                        справка.ДостоверностьИПолнотуНастоящихСведенийПодтверждаю = false;
                                                    }));

        /// <summary>
        /// Получает/устанавливает признак уточняющей справки
        /// </summary>
        [TypeConverter(typeof (BooleanConverter))]
        [XmlElement("Уточнение")]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("Уточняющая справка?")]
        public bool Уточнение
        {
            // Read by Validate, where a refining campaign form may be signed in April and a
            // primary one only through March.
            get { return (bool) GetValue(СвойствоУточнение); }
            set { SetValue(СвойствоУточнение, value); }
        }

        /// <summary>
        /// Возвращает или задает справку заявителя
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public Справка СправкаЗаявителя { get; set; }

        /// <summary>
        /// Возвращает или задает CanEditDeclarantPrivateInfo
        /// </summary>
        [XmlIgnore]
        public bool CanEditDeclarantPrivateInfo { get; set; }

        /// <summary>
        /// Возвращает или задает CanEditSexKindForApplicant
        /// </summary>
        [XmlIgnore]
        public bool CanEditSexKindForApplicant { get; set; }

        /// <summary>
        /// Возвращает или задает флаг инициализации экземпляра
        /// </summary>
        [XmlIgnore]
        public bool Inited { get; set; }

        /// <summary>
        /// Возвращает SubmitForWhomInDative
        /// </summary>
        [XmlIgnore]
        public string SubmitForWhomInDative
        {
            // Builds the dative phrase for the person the form is filed for. For a spouse it uses
            // the gender from ЛичныеДанные, and a gender that is neither value gives the combined
            // form. Any FillingFor other than the first two falls through to the child phrase.
            get
            {
                switch (FillingFor)
                {
                    case FillingFor.НаСебя:
                        return "мне";
                    case FillingFor.НаСупругаИлиСупругу:
                        // Reads ЛичныеДанные.ДокументУдостоверяющийЛичность directly.
                        // OnPropertyChanged raises this property's name whenever ЛичныеДанные
                        // changes, so bound text follows gender edits.
                        switch (ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол)
                        {
                            case Пол.Мужской:
                                return "супругу";
                            case Пол.Женский:
                                return "супруге";
                            default:
                                return "супруге (супругу)";
                        }
                    case FillingFor.НаНесовершеннолетнегоРебенка:
                    default:
                        return "несовершеннолетнему ребёнку";
                }
            }
        }

        /// <summary>
        /// Возвращает SubmitForWhomInGenetive
        /// </summary>
        [XmlIgnore]
        public string SubmitForWhomInGenetive
        {
            // Genitive counterpart of SubmitForWhomInDative, with the same branching on FillingFor
            // and, for a spouse, on gender.
            get
            {
                switch (FillingFor)
                {
                    case FillingFor.НаСебя:
                        return "своих";
                    case FillingFor.НаСупругаИлиСупругу:
                        switch (ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол)
                        {
                            case Пол.Мужской:
                                return "своего супруга";
                            case Пол.Женский:
                                return "своей супруги";
                            default:
                                return "своей (своего) супруги (супруга)";
                        }
                    case FillingFor.НаНесовершеннолетнегоРебенка:
                    default:
                        return "своего несовершеннолетнего ребёнка";
                }
            }
        }

        #region Свойства раздела Сведения о расходах

        /// <summary>
        /// Возвращает расходы
        /// </summary>
        [TypeConverter(typeof(ObjectConverter))]
        [XmlSpecialRead]
        public ObservableCollection<БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>> Расходы { get; private set; }

        #endregion

        #region Свойства раздела Сведения о доходах

        /// <summary>
        /// Возвращает доходы
        /// </summary>
        [TypeConverter(typeof(ObjectConverter))]
        [XmlSpecialRead]
        public ObservableCollection<Доход> Доходы { get; private set; }

        #endregion

        #region Имущество

        /// <summary>
        /// Возвращает или задает НедвижимоеИмущество
        /// </summary>
        [TypeConverter(typeof(ObjectConverter))]
        [XmlSpecialRead]
        public ObservableCollection<Собственность<НедвижимоеИмущество>> НедвижимоеИмущество
        {
            // The setter is private and only the constructor assigns it. The collection object
            // never changes, so bindings and CollectionChanged subscriptions stay valid, and
            // LoadFromXml fills it in place.
            get;
            private set;
        }

        /// <summary>
        /// Возвращает или задает НедвижимоеИмуществоВПользовании
        /// </summary>
        [TypeConverter(typeof(ObjectConverter))]
        [XmlSpecialRead]
        public ObservableCollection<Пользование<НедвижимоеИмущество>> НедвижимоеИмуществоВПользовании
        {
            // Filled by the Пользование branch of LoadFromXml. The item type follows the
            // ВидНедвижимогоИмущества attribute, with a generic real-estate item for unlisted
            // kinds.
            get;
            private set;
        }

        /// <summary>
        /// Возвращает или задает ТранспортныеСредства
        /// </summary>
        [TypeConverter(typeof(ObjectConverter))]
        [XmlSpecialRead]
        public ObservableCollection<Собственность<ТранспортноеСредство>> ТранспортныеСредства
        {
            // Filled by the Собственность branch of LoadFromXml when ВидИмущества is
            // ТранспортноеСредство.
            get;
            private set;
        }

        /// <summary>
        /// Возвращает или задает Счета
        /// </summary>
        [TypeConverter(typeof(ObjectConverter))]
        [XmlSpecialRead]
        [XmlPriority(0)]
        public ObservableCollection<Счет> Счета
        {
            // A change to this collection recomputes the appendix sheet count in
            // Счета_CollectionChanged.
            get;
            private set;
        }

        /// <summary>
        /// Возвращает или задает ЦенныеБумаги
        /// </summary>
        [TypeConverter(typeof(ObjectConverter))]
        [XmlSpecialRead]
        public ObservableCollection<УчастиеВКоммерческихОрганизацияхИФондах> ЦенныеБумаги { get; private set; }

        /// <summary>
        /// Возвращает или задает иные ценные бумаги
        /// </summary>
        [TypeConverter(typeof(ObjectConverter))]
        [XmlSpecialRead]
        public ObservableCollection<ЦеннаяБумага> ИныеЦенныеБумаги { get; private set; }

        /// <summary>
        /// Возвращает или задает СрочныеОбязательстваФинансовогоХарактера
        /// </summary>
        [TypeConverter(typeof (ObjectConverter))]
        [XmlSpecialRead]
        public ObservableCollection<СрочноеОбязательство> СрочныеОбязательства { get; private set; }

        /// <summary>
        /// Возвращает или задает Приложения
        /// </summary>
        [TypeConverter(typeof(ObjectConverter))]
        [XmlSpecialRead]
        [Хранение(false)]
        public ObservableCollection<Приложение> Приложения { get; private set; }

        #endregion

        /// <summary>
        /// Возвращает или задает Пакет
        /// </summary>
        [XmlIgnore]
        public Пакет Пакет { get; private set; }

        /// <summary>
        /// Возвращает фон
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [XmlIgnore]
        public virtual Brush Background
        {
            // Builds a new brush on every read from two fixed RGB values chosen by gender, or uses
            // the shared LightGray brush when the gender is neither value. OnPropertyChanged
            // raises "Background" when either set of personal data changes.
            get
            {
                switch (ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол)
                {
                    case Пол.Мужской:
                        return new SolidColorBrush(Color.FromRgb(0, 170, 255));
                    case Пол.Женский:
                        return new SolidColorBrush(Color.FromRgb(255, 107, 107));
                    default:
                        return Brushes.LightGray;
                }
            }
        }

        /// <summary>
        /// Представляет собой метаданные свойства IsSelected
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(Справка),
                                        new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Возвращает или задает флаг IsSelected
        /// </summary>
        [XmlIgnore]
        public Boolean IsSelected
        {
            // When this becomes true, the OnPropertyChanged override makes this form the owning
            // package's ТекущаяСправка.
            get { return (Boolean)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Возвращает суммарную декларированную стоимость ценных бумаг
        /// </summary>
        public decimal СуммарнаяДекларированнаяСтоимостьЦенныхБумаг
        {
            // Adds the totals of both securities collections, counting a null ОбщаяСтоимость as
            // zero.
            get
            {
                // Starts from zero with a scale of two decimal places, so an empty result is 0.00.
                // Decimal addition keeps the larger scale: 0.00 + 100.5 + 20 gives 120.50.
                decimal сумма = new decimal(0, 0, 0, false, 2);
                // ReSharper disable LoopCanBeConvertedToQuery
                foreach (УчастиеВКоммерческихОрганизацияхИФондах item in ЦенныеБумаги)
                {
                    // Rows with no cost contribute nothing instead of making the total null.
                    сумма += item.ОбщаяСтоимость ?? 0;
                }
                foreach (ЦеннаяБумага item in ИныеЦенныеБумаги)
                {
                    сумма += item.ОбщаяСтоимость ?? 0;
                    // ReSharper restore LoopCanBeConvertedToQuery
                }
                // The collection handlers raise this property's name whenever either securities
                // collection changes. Edits inside a row are not covered by those handlers.
                return сумма;
            }
        }

        /// <summary>
        /// Возвращает изображение
        /// </summary>
        [XmlIgnore]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual ControlTemplate Изображение
        {
            // Looks up a ControlTemplate in the application resources by a key chosen from the
            // gender. The result depends on what those resources hold under the key.
            get
            {
                switch (ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол)
                {
                    case Пол.Мужской:
                        return (ControlTemplate)Application.Current.Resources["MaleImage"];
                    case Пол.Женский:
                        return (ControlTemplate)Application.Current.Resources["FemaleImage"];
                    default:
                        return (ControlTemplate)Application.Current.Resources["Пусто"];
                }
            }
        }

        /// <summary>
        /// Разделы справки (страница и секция)
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Раздел[] SectionsInternal =
            {
                new Раздел("Информация о лице, представляющем сведения", "/БК;component/Страницы/ИнформацияОЗаявителе.xaml", "Изображение:Заявитель", "Раздел:ИнформацияОЗаявителе"),
                new Раздел("Раздел 1. Сведения о доходах", "/БК;component/Страницы/Доходы.xaml", "Изображение:Доходы", "Раздел:СведенияОДоходах"),
                new Раздел("Раздел 2. Сведения о расходах", "/БК;component/Страницы/Расходы.xaml", "Изображение:СведенияОРасходах", "Раздел:СведенияОРасходах"),
                new Раздел("Раздел 3. Сведения об имуществе", "/БК;component/Страницы/Имущество.xaml", "Изображение:СведенияОИмуществе", "Раздел:СведенияОбИмуществе")
                    {
                        new Раздел("3.1. Недвижимое имущество", "/БК;component/Страницы/НедвижимоеИмущество.xaml","Изображение:НедвижимоеИмущество","Раздел:НедвижимоеИмущество"),
                        new Раздел("3.2. Транспортные средства", "/БК;component/Страницы/ТранспортныеСредства.xaml","Изображение:ТранспортныеСредства","Раздел:ТранспортныеСредства")
                    },
                new Раздел(Resources.СведенияОСчетахВБанкахИИныхКредитныхОрганизациях, "/БК;component/Страницы/СведенияОСчетахВБанкахИИныхКредитныхОрганизациях.xaml", "Изображение:СведенияОСчетахВБанкахИИныхКредитныхОрганизациях", "Раздел:СведенияОСчетахВБанкахИИныхКредитныхОрганизациях"),
                new Раздел("Раздел 5. Сведения о ценных бумагах", "/БК;component/Страницы/СведенияОЦенныхБумагах.xaml","Изображение:СведенияОЦенныхБумагах",null)
                    {
                        new Раздел("5.1 Акции и иное участие в коммерческих организациях и фондах", "/БК;component/Страницы/АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах.xaml", "Изображение:Акции", "Раздел:АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах"),
                        new Раздел("5.2 Иные ценные бумаги", "/БК;component/Страницы/ИныеЦенныеБумаги.xaml", "Изображение:ИныеЦенныеБумаги", "Раздел:СведенияОЦенныхБумагах")
                    },
                new Раздел("Раздел 6. Сведения об обязательствах имущественного характера", "/БК;component/Страницы/Обязательства.xaml","Изображение:Обязательства",null)
                    {
                        new Раздел("6.1. Объекты недвижимого имущества, находящиеся в пользовании", "/БК;component/Страницы/Пользование.xaml", "Изображение:Пользование", "Раздел:ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании"),
                        new Раздел("6.2. Срочные обязательства финансового характера", "/БК;component/Страницы/СрочныеОбязательстваФинансовогоХарактера.xaml", "Изображение:СрочныеОбязательстваФинансовогоХарактера", "Раздел:СрочныеОбязательстваФинансовогоХарактера")
                    },
                new Раздел("Приложение", "/БК;component/Страницы/Приложение.xaml", "Изображение:Приложение",null)
            };

        /// <summary>
        /// Инициализирует экземпляр класса СПРАВКА
        /// </summary>
        public Справка(Пакет package)
        {
            // Sections is virtual and is read before the rest of the constructor runs.
            // SectionsInternal is a field initializer, and C# runs those before the constructor
            // body, so the array already exists here.
            ТекущийРаздел = Sections.FirstOrDefault();
            // The null check comes after the section lookup but before any use of package.
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            // Stamped once, at creation.
            МеткаВремени = DateTime.Now;
            Пакет = package;
            Расходы = new ObservableCollection<БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>>();
            // The Расходы handler is attached right after creation, so every later addition raises
            // "Расходы".
            Расходы.CollectionChanged += Расходы_CollectionChanged;
            Доходы = new ObservableCollection<Доход>();
            // Attached before the five default incomes below are added, so each Add raises
            // "Доходы".
            Доходы.CollectionChanged += Доходы_CollectionChanged;
            НедвижимоеИмущество = new ObservableCollection<Собственность<НедвижимоеИмущество>>();
            ТранспортныеСредства = new ObservableCollection<Собственность<ТранспортноеСредство>>();
            Счета = new ObservableCollection<Счет>();
            ЦенныеБумаги = new ObservableCollection<УчастиеВКоммерческихОрганизацияхИФондах>();
            ИныеЦенныеБумаги = new ObservableCollection<ЦеннаяБумага>();
            НедвижимоеИмуществоВПользовании = new ObservableCollection<Пользование<НедвижимоеИмущество>>();
            СрочныеОбязательства = new ObservableCollection<СрочноеОбязательство>();
            Приложения = new ObservableCollection<Приложение>();
            // Assigning through the dependency property runs its callback, which subscribes this
            // form to the new PersonalInfo.
            ЛичныеДанные = new PersonalInfo();
            // On any change to the attachments, the appendix count becomes the sum of their
            // sheets. An empty list gives 0, not null.
            Приложения.CollectionChanged +=
                (sender, args) => КоличествоЛистовПриложения =
                                  (uint?)Приложения.Sum(s => s.КоличествоЛистов);
            // Uses the package's declarant data when present, otherwise a fresh PersonalInfo. The
            // property callback subscribes to whichever object is stored.
            ЛичныеДанныеЗаявителя = package.ЛичныеДанныеЗаявителя ?? new PersonalInfo();
            CanEditDeclarantPrivateInfo = true;
            CanEditSexKindForApplicant = true;
            // Copies the package value once; later changes on the package are not followed.
            НаименованиеКадровогоПодразделения = package.НаименованиеКадровогоПодразделения;
            // Seeds one zero-valued row per standard income kind. LoadFromXml passes AddOrReplace
            // a predicate that matches a row of the same ВидДохода, so a loaded row of one of
            // these kinds is matched against the seeded one.
            Доходы.Add(new Доход { ВидДохода = ВидДохода.ДоходПоОсновномуМестуРаботы, ВеличинаДохода = 0 });
            Доходы.Add(new Доход { ВидДохода = ВидДохода.ДоходОтПедагогическойИНаучнойДеятельности, ВеличинаДохода = 0 });
            Доходы.Add(new Доход { ВидДохода = ВидДохода.ДоходОтИнойТворческойДеятельности, ВеличинаДохода = 0 });
            Доходы.Add(new Доход { ВидДохода = ВидДохода.ДоходОтВкладовВБанкахИИныхКредитныхОрганизациях, ВеличинаДохода = 0 });
            Доходы.Add(new Доход { ВидДохода = ВидДохода.ДоходОтЦенныхБумагИДолейУчастияВКоммерческихОрганизациях, ВеличинаДохода = 0 });
            // These three handlers are attached last, after all collections exist, so the Счета
            // handler can read КоличествоЛистовПриложения and the securities totals.
            ЦенныеБумаги.CollectionChanged += ЦенныеБумаги_CollectionChanged;
            ИныеЦенныеБумаги.CollectionChanged += ИныеЦенныеБумаги_CollectionChanged;
            Счета.CollectionChanged += Счета_CollectionChanged;
        }

        /// <summary>
        /// Keeps the appendix count at least as large as the statement sheets of the accounts. It
        /// takes the maximum with the current count: statements 3 and count 1 give 3, statements 2
        /// and count 5 give 5, and both 0 give null. Removing accounts therefore never lowers the
        /// count.
        /// </summary>
        void Счета_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            uint количество =
                Math.Max(КоличествоЛистовПриложенияПоРазделуСведенияОСчетахВБанкахИИныхКредитныхОрганизациях,
                         КоличествоЛистовПриложения ?? 0);
            КоличествоЛистовПриложения = количество != 0 ? количество : (uint?)null;
            // Raises the name of the private statement-sheet property. Anything bound to that name
            // rereads it after every account change.
            OnPropertyChanged("КоличествоЛистовПриложенияПоРазделуСведенияОСчетахВБанкахИИныхКредитныхОрганизациях");
        }

        /// <summary>
        /// Raises both the collection name and the total, because the total is computed on read and
        /// has no change notification of its own.
        /// </summary>
        void ИныеЦенныеБумаги_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("ИныеЦенныеБумаги");
            OnPropertyChanged("СуммарнаяДекларированнаяСтоимостьЦенныхБумаг");
        }

        /// <summary>
        /// Same pair of notifications for the other securities collection.
        /// </summary>
        void ЦенныеБумаги_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("ЦенныеБумаги");
            OnPropertyChanged("СуммарнаяДекларированнаяСтоимостьЦенныхБумаг");
        }

        /// <summary>
        /// Обрабатывает событие Доходы_CollectionChanged
        /// </summary>
        /// <param name="sender">
        /// Источник события
        /// </param>
        /// <param name="e">
        /// Аргументы события
        /// </param>
        void Доходы_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender check ensures the notification is raised only for events from this form's
            // own Доходы collection.
            if (ReferenceEquals(sender, Доходы))
            {
                OnPropertyChanged("Доходы");
            }
        }

        /// <summary>
        /// Обрабатывает событие Расходы_CollectionChanged
        /// </summary>
        /// <param name="sender">
        /// Источник события
        /// </param>
        /// <param name="e">
        /// Аргументы события
        /// </param>
        void Расходы_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same sender check for Расходы.
            if (ReferenceEquals(sender, Расходы))
            {
                OnPropertyChanged("Расходы");
            }
        }

        /// <summary>
        /// Возвращает заголовок отчета
        /// </summary>
        [XmlIgnore]
        public string ComputedTitle
        {
            // The base heading plus the phrase from ToString(FillingFor). When the identity
            // document exists, the three name parts follow in parentheses, and a null name part
            // formats as empty. With no identity document only the heading and phrase are
            // returned.
            get
            {
                return string.Format("СПРАВКА о доходах, расходах, об имуществе и обязательствах имущественного характера {0}{1}", ToString(FillingFor),
                                     ЛичныеДанные.ДокументУдостоверяющийЛичность != null
                                         ? string.Format(" ({0} {1} {2})", ЛичныеДанные.ДокументУдостоверяющийЛичность.Фамилия,
                                                         ЛичныеДанные.ДокументУдостоверяющийЛичность.Имя,
                                                         ЛичныеДанные.ДокументУдостоверяющийЛичность.Отчество)
                                         : "");
            }
        }

        /// <summary>
        /// Возвращает краткий заголовок отчета
        /// </summary>
        [XmlIgnore]
        public string ComputedShortTitle
        {
            get
            {
                // Without an identity document this falls back to the FillingFor phrase alone.
                // Otherwise it joins surname, name and patronymic with spaces.
                return ЛичныеДанные.ДокументУдостоверяющийЛичность == null ?
                    ToString(FillingFor) :
                    string.Format("{0} {1} {2}", ЛичныеДанные.ДокументУдостоверяющийЛичность.Фамилия, ЛичныеДанные.ДокументУдостоверяющийЛичность.Имя, ЛичныеДанные.ДокументУдостоверяющийЛичность.Отчество);
            }
        }

        #region Методы экземпляра

        /// <summary>
        /// Создает необходимую указанному типу справку
        /// </summary>
        public static Справка Create(FillingFor type, Пакет package)
        {
            // Factory keyed by FillingFor. Each of the three listed values creates the matching
            // derived form, and any other value returns null, so callers must handle a null
            // result.
            switch (type)
            {
                case FillingFor.НаСебя:
                    return new СправкаНаСебя(package);
                case FillingFor.НаСупругаИлиСупругу:
                    return new СправкаНаСупругаИлиСупругу(package);
                case FillingFor.НаНесовершеннолетнегоРебенка:
                    return new СправкаНаНесовершеннолетнегоРебенка(package);
                default:
                    return null;

            }
        }

        /// <summary>
        /// Возвращает разделы справки (страница и секция)
        /// </summary>
        [XmlIgnore]
        public virtual Раздел[] Sections
        {
            // Returns the instance array itself, not a copy. Callers share the Раздел objects.
            get { return SectionsInternal; }
        }

        /// <summary>
        /// Private static overload taking a FillingFor. An unlisted value gives an empty string.
        /// </summary>
        static string ToString(FillingFor value)
        {
            switch (value)
            {
                case FillingFor.НаСебя:
                    return "на себя";
                case FillingFor.НаСупругаИлиСупругу:
                    return "на супругу (супруга)";
                case FillingFor.НаНесовершеннолетнегоРебенка:
                    return "на несовершеннолетнего ребенка";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Находит раздел по указанному URI
        /// </summary>
        internal Раздел FindSectionByUri(Uri uri)
        {
            // A null uri returns null at once. Otherwise the top-level sections are searched in
            // order, each through its own FindSectionByUri, and the first non-null result wins.
            if (uri != null)
            {
                for (int i = 0; i < Sections.Length; i++)
                {
                    Раздел раздел = Sections[i].FindSectionByUri(uri);
                    if (раздел != null)
                    {
                        return раздел;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Receives PropertyChanged from both PersonalInfo objects and from any other source
        /// subscribed to it. The lock on this serializes handlers that may be raised from different
        /// threads.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            lock (this)
            {
                // Forwards the raw property name first, through the string overload, which also
                // raises ПризнакЗаполненияОсновныхДанных when the sender is the identity document.
                OnPropertyChanged(sender, e.PropertyName);
                // For the form's own personal data, raises the property itself and every getter
                // that reads it: short title, image, background and both phrases.
                if (ReferenceEquals(sender, ЛичныеДанные))
                {
                    OnPropertyChanged(СвойствоЛичныеДанные.Name);

                    OnPropertyChanged("ComputedShortTitle");
                    OnPropertyChanged("Изображение");
                    OnPropertyChanged("Background");
                    OnPropertyChanged("SubmitForWhomInDative");
                    OnPropertyChanged("SubmitForWhomInGenetive");
                }
                else if (ReferenceEquals(sender, ЛичныеДанныеЗаявителя))
                {
                    // The same derived names are raised for the declarant's data, even though
                    // those getters read ЛичныеДанные.
                    OnPropertyChanged(ЛичныеДанныеЗаявителяProperty.Name);
                    OnPropertyChanged("ComputedShortTitle");
                    OnPropertyChanged("Изображение");
                    OnPropertyChanged("Background");
                    OnPropertyChanged("SubmitForWhomInDative");
                    OnPropertyChanged("SubmitForWhomInGenetive");
                }

                // Runs CheckForErrors after every nested change, inside the lock, so validation
                // state follows each edit.
                CheckForErrors();
            }
        }

        /// <summary>
        /// Calls the base notification first and then adds the completeness flag when the change
        /// came from the identity document of ЛичныеДанные.
        /// </summary>
        protected override void OnPropertyChanged(object sender, string propertyName)
        {
            base.OnPropertyChanged(sender, propertyName);
            if (ReferenceEquals(sender, ЛичныеДанные.ДокументУдостоверяющийЛичность))
            {
                OnPropertyChanged("ПризнакЗаполненияОсновныхДанных");
            }
        }

        /// <summary>
        /// Вызывает OnPropertyChanged
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handling comes first. Afterwards, selecting a form makes it the package's
            // current form, while deselecting changes nothing on the package.
            base.OnPropertyChanged(e);
            if (ReferenceEquals(e.Property, IsSelectedProperty))
            {
                if (Пакет != null && (bool)e.NewValue)
                {
                    Пакет.ТекущаяСправка = this;
                }
            }
        }

        #region Десериализация

        #region LoadFromXml

        /// <summary>
        /// Читает данные справки из XML-документа
        /// </summary>
        public override void LoadFromXml(XmlDocument xml)
        {
            // Each call looks only at the root element. Its local name chooses the target
            // collection, and an unknown name or a missing root leaves the form unchanged.
            var xmlElement = xml.DocumentElement;
            if (xmlElement != null)
            {
                // For an expense, the asset type comes from the first attribute found, tried in
                // this order: ВидНедвижимогоИмущества, then ВидИмущества, then ВидАктива. The
                // plain Имущество asset is the fallback.
                if (string.Equals(xmlElement.LocalName, "Расход"))
                {
                    БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> expense = null;
                    // Атрибут children are matched by their Имя XML attribute, and their trimmed
                    // inner text is converted to the enum through EnumConverter.
                    var node = xmlElement.SelectSingleNode("Атрибут[@Имя=\"ВидНедвижимогоИмущества\"]");
                    if (node != null)
                    {
                        // Text the conversion cannot map reaches the switch's default branch only
                        // if EnumConverter returns a value outside the listed cases.
                        var type = (ВидНедвижимогоИмущества)EnumConverter.Convert(node.InnerText.Trim(), typeof(ВидНедвижимогоИмущества), null);
                        switch (type)
                        {
                            case ВидНедвижимогоИмущества.Гараж:
                                expense = new БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> { Актив = new БК.МодельДанных.Имущество.Гараж() };
                                break;
                            case ВидНедвижимогоИмущества.Иное:
                            // Иное and any unlisted kind both get a generic НедвижимоеИмущество
                            // asset.
                            default:
                                expense = new БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> { Актив = new НедвижимоеИмущество() };
                                break;
                            case ВидНедвижимогоИмущества.ЗемельныйУчасток:
                                expense = new БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> { Актив = new БК.МодельДанных.Имущество.ЗемельныйУчасток() };
                                break;
                            case ВидНедвижимогоИмущества.Квартира:
                                expense = new БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> { Актив = new БК.МодельДанных.Имущество.Квартира() };
                                break;
                            case ВидНедвижимогоИмущества.Дача:
                                expense = new БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> { Актив = new БК.МодельДанных.Имущество.Дача() };
                                break;
                            case ВидНедвижимогоИмущества.ЖилойДом:
                                expense = new БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> { Актив = new БК.МодельДанных.Имущество.ЖилойДом() };
                                break;
                            case ВидНедвижимогоИмущества.ЖилойДомИлиДача:
                                expense = new БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> { Актив = new БК.МодельДанных.Имущество.ЖилойДомИлиДача() };
                                break;
                        }
                    }
                    else
                    {
                        var nodeKindOfProperty = xmlElement.SelectSingleNode("Атрибут[@Имя=\"ВидИмущества\"]");
                        if (nodeKindOfProperty != null)
                        {
                            var kindOfProperty =
                                (ВидИмущества)
                                EnumConverter.Convert(nodeKindOfProperty.InnerText.Trim(), typeof(ВидИмущества), null);
                            switch (kindOfProperty)
                            {
                                case ВидИмущества.ТранспортноеСредство:
                                    expense = new БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>
                                        {
                                            Актив = new ТранспортноеСредство()
                                        };
                                    break;
                                default:
                                    // A ВидИмущества other than ТранспортноеСредство is logged as
                                    // possibly from an older file format. The literal text
                                    // "ЦенныеБумаги" is still mapped to a security asset, and
                                    // anything else falls to the generic asset below.
                                    Logger.WarnFormat(
                                        "Десериализация:\"{0}\":Ощибка десериализации:Значение свойства \"ВидИмущества\" \"{1}\" не опознан. Возможно, используется старый формат файла.",
                                        xmlElement.LocalName, nodeKindOfProperty.InnerText);
                                    if (nodeKindOfProperty.InnerText == "ЦенныеБумаги")
                                    {
                                        expense = new Приобретение<Актив>
                                            {
                                                Актив = new ЦеннаяБумага()
                                            };
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            var nodeKindOfAsset = xmlElement.SelectSingleNode("Атрибут[@Имя=\"ВидАктива\"]");
                            if (nodeKindOfAsset != null)
                            {
                                // The last attribute tried: a security or a share in a company.
                                // The share is built with a processing filter type passed to its
                                // constructor.
                                var kindOfAsset =
                                    (ВидАктива)EnumConverter.Convert(nodeKindOfAsset.InnerText.Trim(), typeof(ВидАктива),
                                                                     null);
                                switch (kindOfAsset)
                                {
                                    case ВидАктива.ЦенныеБумаги:
                                        expense = new Приобретение<Актив>
                                        {
                                            Актив = new ЦеннаяБумага()
                                        };
                                        break;
                                    case ВидАктива.УчастиеВКоммерческихОрганизацияхИФондах:
                                        expense = new Приобретение<Актив>
                                            {
                                                Актив =
                                                    new УчастиеВКоммерческихОрганизацияхИФондах(
                                                    typeof(ФильтрОбработкиУчастияВКоммерческихОрганизацияхИФондахКакРасход))
                                            };
                                        break;
                                }
                            }
                        }
                    }
                    // The generic asset ensures ReadXml always has a target, whatever the
                    // attributes said.
                    if (expense == null)
                    {
                        expense = new Приобретение<Актив> { Актив = new БК.МодельДанных.Имущество.Имущество() };
                    }
                    // The row is added before its content is read, so the CollectionChanged event
                    // that raises "Расходы" sees the row still empty.
                    Расходы.Add(expense);
                    using (var sr = new StringReader(xmlElement.OuterXml))
                    {
                        // Wraps the element's OuterXml in a fresh reader. Read() moves onto the
                        // root element, and the row's ReadXml then consumes it. An empty reader
                        // skips ReadXml.
                        using (var reader = XmlReader.Create(sr))
                        {
                            if (reader.Read())
                            {
                                ((IXmlSerializable)expense).ReadXml(reader);
                            }
                        }
                    }
                    return;
                }
                if (string.Equals(xmlElement.LocalName, "Доход"))
                {
                    Доход income = null;
                    // For incomes the main kind is ВидДохода. Only ИнойДоход looks further at
                    // ВидИногоДохода, and only СлужебныйНазваниеПринтера gets its own type. Every
                    // other kind becomes a plain Доход.
                    var node = xmlElement.SelectSingleNode("Атрибут[@Имя=\"ВидДохода\"]");
                    if (node != null)
                    {
                        var kindOfIncome = (ВидДохода)EnumConverter.Convert(node.InnerText.Trim(), typeof(ВидДохода), null);
                        if (kindOfIncome == ВидДохода.ИнойДоход)
                        {
                            var nodeKindOfOtherIncome = xmlElement.SelectSingleNode("Атрибут[@Имя=\"ВидИногоДохода\"]");
                            if (nodeKindOfOtherIncome != null)
                            {
                                var kindOfOtherIncome =
                                    (ВидИногоДохода)
                                    EnumConverter.Convert(nodeKindOfOtherIncome.InnerText.Trim(), typeof(ВидИногоДохода), null);
                                switch (kindOfOtherIncome)
                                {
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиГаража:
                                        income = new ДоходПолученныйОтПродажиГаража();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиДолиВУставномКапитале:
                                        income = new ДоходПолученныйОтПродажиДолиВУставномКапитале();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиНедвижимогоИмущества:
                                        income = new БК.МодельДанных.Доходы.ДоходПолученныйОтПродажиИногоНедвижимогоИмущества();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиЗемельногоУчастка:
                                        income = new ДоходПолученныйОтПродажиЗемельногоУчастка();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиЖилогоДома:
                                        income = new БК.МодельДанных.Доходы.ДоходПолученныйОтПродажиЖилогоДома();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиЖилогоДомаСУчастком:
                                        income = new БК.МодельДанных.Доходы.ДоходПолученныйОтПродажиЖилогоДомаСУчастком();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиКвартиры:
                                        income = new ДоходПолученныйОтПродажиКвартиры();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиТранспортногоСредства:
                                        income = new ДоходПолученныйОтПродажиТранспортногоСредства();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиЦенныхБумаг:
                                        income = new ДоходПолученныйОтПродажиЦенныхБумаг();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтПродажиИмущества:
                                        income = new ДоходПолученныйОтПродажиИмущества();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтСдачиКвартирыВАренду:
                                        income = new ДоходПолученныйОтСдачиКвартирыВАренду();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтСдачиИмуществаВАренду:
                                        // Rent of property is split further: if a
                                        // ВидТранспортногоСредства attribute is present, the row
                                        // becomes a vehicle rental, otherwise general property
                                        // rental.
                                        if (xmlElement.SelectSingleNode("Атрибут[@Имя=\"ВидТранспортногоСредства\"]") != null)
                                        {
                                            income = new ДоходПолученныйОтСдачиТранспортногоСредстваВАренду();
                                        }
                                        else
                                        {
                                            income = new ДоходПолученныйОтСдачиИмуществаВАренду();
                                        }
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду:
                                        income = new БК.МодельДанных.Доходы.ДоходПолученныйОтСдачиИногоНедвижимогоИмуществаВАренду();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйОтСдачиТранспортногоСредстваВАренду:
                                        income = new ДоходПолученныйОтСдачиТранспортногоСредстваВАренду();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйВПорядкеДарения:
                                        income = new БК.МодельДанных.Доходы.ДоходПолученныйВПорядкеДарения();
                                        break;
                                    case ВидИногоДохода.ДоходПолученныйВПорядкеНаследования:
                                        income = new БК.МодельДанных.Доходы.ДоходПолученныйВПорядкеНаследования();
                                        break;
                                    case ВидИногоДохода.ИнойДоходПолученныйОтФизическогоЛица:
                                        income = new БК.МодельДанных.Доходы.ИнойДоходПолученныйОтФизическогоЛица();
                                        break;
                                    case ВидИногоДохода.ИнойДоход:
                                        income = new БК.МодельДанных.Доходы.ИнойДоходПрочее();
                                        break;
                                    default:
                                        // Unlisted other-income text is logged. One older spelling
                                        // is still mapped to apartment rental, and anything else
                                        // ends up as ИнойДоходПрочее below.
                                        Logger.WarnFormat(
                                            "Десериализация:\"{0}\":Ощибка десериализации:Значение свойства \"ВидИногоДохода\" \"{1}\" не опознан. Возможно, используется старый формат файла.",
                                            xmlElement.LocalName, nodeKindOfOtherIncome.InnerText.Trim());
                                        if (nodeKindOfOtherIncome.InnerText.Trim() == "ДоходПолученныйОтСдачиВАрендуКвартиры")
                                        {
                                            income = new ДоходПолученныйОтСдачиКвартирыВАренду();
                                        }
                                        break;
                                }
                            }
                            // Also covers an ИнойДоход element with no ВидИногоДохода attribute,
                            // which leaves income null at this point.
                            if (income == null)
                            {
                                income = new БК.МодельДанных.Доходы.ИнойДоходПрочее();
                            }
                        }
                        else if (kindOfIncome == ВидДохода.СлужебныйНазваниеПринтера)
                        {
                            // This row is read below but never added to Доходы.
                            income = new СлужебныйНазваниеПринтера();
                        }
                        else
                        {
                            // Logged at info level, since a plain Доход is expected for the
                            // standard income kinds.
                            Logger.InfoFormat("Десериализация:\"{0}\":ВидДохода:\"{1}\"", xmlElement.LocalName, node.InnerText);
                            income = new Доход();
                        }
                    }
                    else
                    {
                        income = new Доход();
                    }
                    // Unlike expenses, the income is read before it is placed in the collection,
                    // so the ВидДохода used for matching below is the loaded one.
                    using (var sr = new StringReader(xmlElement.OuterXml))
                    {
                        using (var reader = XmlReader.Create(sr))
                        {
                            if (reader.Read())
                            {
                                ((IXmlSerializable)income).ReadXml(reader);
                            }
                        }
                    }
                    // After reading, the share-sale income's Собственность is set to null whatever
                    // the element contained.
                    if (income is ДоходПолученныйОтПродажиДолиВУставномКапитале)
                    {
                        ((ДоходПолученныйОтПродажиДолиВУставномКапитале)income).Собственность = null;
                    }
                    // The index is computed only for the debug log line that follows.
                    var index = Доходы.IndexOf(i => i.ВидДохода == income.ВидДохода);
                    Logger.DebugFormat("{0}:{1}", income.ВидДохода, index);
                    if (income.ВидДохода != ВидДохода.СлужебныйНазваниеПринтера)
                    {
                        // The predicate matches an existing row of the same kind, except that no
                        // row of kind ИнойДоход matches. With the seeded rows, a loaded main-job
                        // income matches the seeded main-job row, while two other incomes both
                        // stay as separate rows.
                        Доходы.AddOrReplace(income,i => i.ВидДохода == income.ВидДохода && !(i.ВидДохода==ВидДохода.ИнойДоход));
                    }
                    return;
                }
                if (string.Equals(xmlElement.LocalName, "Собственность"))
                {
                    // A vehicle is recognised from ВидИмущества. Any other kind needs
                    // ВидНедвижимогоИмущества as well, and an element with neither attribute
                    // yields no row and reads nothing.
                    var node = xmlElement.SelectSingleNode("Атрибут[@Имя=\"ВидИмущества\"]");
                    object ownership = null;
                    if (node != null)
                    {
                        var kindOfProperty = (ВидИмущества)EnumConverter.Convert(node.InnerText.Trim(), typeof(ВидИмущества), null);
                        if (kindOfProperty == ВидИмущества.ТранспортноеСредство)
                        {
                            var s =
                                new Собственность<ТранспортноеСредство> { Имущество = new ТранспортноеСредство() };
                            ownership = s;
                            // Added before reading, like expenses, so ТранспортныеСредства
                            // notifies with an unread row.
                            ТранспортныеСредства.Add(s);
                        }
                        else
                        {
                            var propertyType = xmlElement.SelectSingleNode("Атрибут[@Имя=\"ВидНедвижимогоИмущества\"]");
                            if (propertyType != null)
                            {
                                Собственность<НедвижимоеИмущество> s = null;
                                var type = (ВидНедвижимогоИмущества)EnumConverter.Convert(propertyType.InnerText.Trim(), typeof(ВидНедвижимогоИмущества), null);
                                switch (type)
                                {
                                    case ВидНедвижимогоИмущества.Гараж:
                                        s = new Собственность<НедвижимоеИмущество> { Имущество = new БК.МодельДанных.Имущество.Гараж() };
                                        break;
                                    case ВидНедвижимогоИмущества.ЗемельныйУчасток:
                                        s = new Собственность<НедвижимоеИмущество> { Имущество = new БК.МодельДанных.Имущество.ЗемельныйУчасток() };
                                        break;
                                    case ВидНедвижимогоИмущества.Квартира:
                                        s = new Собственность<НедвижимоеИмущество> { Имущество = new БК.МодельДанных.Имущество.Квартира() };
                                        break;
                                    case ВидНедвижимогоИмущества.ЖилойДомИлиДача:
                                        s = new Собственность<НедвижимоеИмущество> { Имущество = new БК.МодельДанных.Имущество.ЖилойДомИлиДача() };
                                        break;
                                    case ВидНедвижимогоИмущества.ЖилойДом:
                                        s = new Собственность<НедвижимоеИмущество> { Имущество = new ЖилойДом() };
                                        break;
                                    case ВидНедвижимогоИмущества.Дача:
                                        s = new Собственность<НедвижимоеИмущество> { Имущество = new Дача() };
                                        break;
                                    case ВидНедвижимогоИмущества.Иное:
                                        s = new Собственность<НедвижимоеИмущество> { Имущество = new БК.МодельДанных.Имущество.НедвижимоеИмущество() };
                                        break;
                                }
                                // Kinds the switch does not list, such as any kind not named in
                                // it, are logged as errors and still kept as generic real estate,
                                // so the data is not dropped.
                                if (s == null)
                                {
                                    Logger.ErrorFormat("Ошибка десериализации тэга \"Собственность\":ВидНедвижимогоИмущества(\"{0}\") не опознан", type);
                                    s = new Собственность<НедвижимоеИмущество> { Имущество = new БК.МодельДанных.Имущество.НедвижимоеИмущество() };
                                }
                                // Each real-estate ownership row gets a new
                                // ФильтрСвойствНедвижимогоИмущества instance as its FilterObject.
                                // Vehicle rows get none here.
                                s.FilterObject = Activator.CreateInstance(
                                    typeof(ФильтрСвойствНедвижимогоИмущества));
                                ownership = s;
                                НедвижимоеИмущество.Add(s);
                            }
                        }
                    }
                    using (var sr = new StringReader(xmlElement.OuterXml))
                    {
                        using (var reader = XmlReader.Create(sr))
                        {
                            // Reads only when a row was created. Otherwise the reader is opened
                            // and discarded.
                            if (ownership != null && reader.Read())
                            {
                                ((IXmlSerializable)ownership).ReadXml(reader);
                            }
                        }
                    }
                    return;
                }

                if (string.Equals(xmlElement.LocalName, "Счет"))
                {
                    // Accounts are read before being added. When Счета_CollectionChanged
                    // recomputes the appendix count, this row's statement sheets and
                    // СуммаНеПревышаетОбщийДоход are already loaded.
                    var item = new Счет();
                    using (var sr = new StringReader(xmlElement.OuterXml))
                    {
                        using (var reader = XmlReader.Create(sr))
                        {
                            if (reader.Read())
                            {
                                ((IXmlSerializable)item).ReadXml(reader);
                            }
                        }
                    }
                    Счета.Add(item);
                    return;
                }
                if (string.Equals(xmlElement.LocalName, "УчастиеВКоммерческихОрганизацияхИФондах"))
                {
                    // Read before being added, so the ЦенныеБумаги handler raises the total with
                    // this row's cost already loaded.
                    var item = new УчастиеВКоммерческихОрганизацияхИФондах();
                    using (var sr = new StringReader(xmlElement.OuterXml))
                    {
                        using (var reader = XmlReader.Create(sr))
                        {
                            if (reader.Read())
                            {
                                ((IXmlSerializable)item).ReadXml(reader);
                            }
                        }
                    }
                    ЦенныеБумаги.Add(item);
                    return;
                }
                if (string.Equals(xmlElement.LocalName, "ЦеннаяБумага"))
                {
                    var item = new ЦеннаяБумага();
                    using (var sr = new StringReader(xmlElement.OuterXml))
                    {
                        using (var reader = XmlReader.Create(sr))
                        {
                            if (reader.Read())
                            {
                                ((IXmlSerializable)item).ReadXml(reader);
                            }
                        }
                    }
                    // The filter is attached after reading and before adding, so the row already
                    // carries it when the collection change is raised.
                    item.FilterObject = Activator.CreateInstance(typeof(ФильтрСброситьВсеСноски));
                    ИныеЦенныеБумаги.Add(item);
                    return;
                }
                if (string.Equals(xmlElement.LocalName, "Пользование"))
                {
                    Пользование<НедвижимоеИмущество> s = null;
                    // Without a ВидНедвижимогоИмущества attribute no usage row is created and
                    // nothing is read. Unlisted kinds become generic real estate through the
                    // default branch.
                    var node = xmlElement.SelectSingleNode("Атрибут[@Имя=\"ВидНедвижимогоИмущества\"]");
                    if (node != null)
                    {
                        var type = (ВидНедвижимогоИмущества)EnumConverter.Convert(node.InnerText.Trim(), typeof(ВидНедвижимогоИмущества), null);
                        switch (type)
                        {
                            case ВидНедвижимогоИмущества.ЗемельныйУчасток:
                                s = new Пользование<НедвижимоеИмущество> { Имущество = new ЗемельныйУчасток() };
                                break;
                            case ВидНедвижимогоИмущества.Квартира:
                                s = new Пользование<НедвижимоеИмущество> { Имущество = new Квартира() };
                                break;
                            case ВидНедвижимогоИмущества.Гараж:
                                s = new Пользование<НедвижимоеИмущество> { Имущество = new Гараж() };
                                break;
                            case ВидНедвижимогоИмущества.ЖилойДом:
                                s = new Пользование<НедвижимоеИмущество> { Имущество = new ЖилойДом() };
                                break;
                            case ВидНедвижимогоИмущества.Дача:
                                s = new Пользование<НедвижимоеИмущество> { Имущество = new Дача() };
                                break;
                            case ВидНедвижимогоИмущества.ДачныйДом:
                                s = new Пользование<НедвижимоеИмущество> { Имущество = new ДачныйДом() };
                                break;
                            default:
                                s = new Пользование<НедвижимоеИмущество> { Имущество = new НедвижимоеИмущество() };
                                break;
                        }
                        НедвижимоеИмуществоВПользовании.Add(s);
                    }
                    using (var sr = new StringReader(xmlElement.OuterXml))
                    {
                        using (var reader = XmlReader.Create(sr))
                        {
                            if (s != null && reader.Read())
                            {
                                ((IXmlSerializable)s).ReadXml(reader);
                            }
                        }
                    }
                    return;
                }
                if (string.Equals(xmlElement.LocalName, "СрочноеОбязательство"))
                {
                    // Read first, then added. This branch has no return, but the checks that
                    // follow compare the same local name with other values and do not match.
                    var item = new СрочноеОбязательство();
                    using (var sr = new StringReader(xmlElement.OuterXml))
                    {
                        using (var reader = XmlReader.Create(sr))
                        {
                            if (reader.Read())
                            {
                                ((IXmlSerializable)item).ReadXml(reader);
                            }
                        }
                    }
                    СрочныеОбязательства.Add(item);
                }
                if (string.Equals(xmlElement.LocalName, "Приложение"))
                {
                    // Adding the attachment triggers the constructor's Приложения handler, which
                    // replaces the appendix count with the sheet sum.
                    var item = new Приложение();
                    using (var sr = new StringReader(xmlElement.OuterXml))
                    {
                        using (var reader = XmlReader.Create(sr))
                        {
                            if (reader.Read())
                            {
                                ((IXmlSerializable)item).ReadXml(reader);
                            }
                        }
                    }
                    Приложения.Add(item);
                }
            }
        }

        #endregion LoadFromXml

        /// <summary>
        /// Применяет правила проверки к справке
        /// </summary>
        /// <param name="context">Контекст разрешения</param>
        public override System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            // Every finding below has the Attention state, a message, the name of the dependency
            // property it concerns and this form as its source. The results of both personal data
            // validations come first.
            var errors = new List<System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>>();

            // Either set of personal data may be null and is then skipped. Their findings are
            // added unchanged.
            if (ЛичныеДанные != null)
            {
                errors.AddRange(ЛичныеДанные.Validate(context));
            }

            if (ЛичныеДанныеЗаявителя != null)
            {
                errors.AddRange(ЛичныеДанныеЗаявителя.Validate(context));
            }

            // Validation of Период
            if (ОтчетныйПериодНачало.Month != 1 || ОтчетныйПериодНачало.Day != 1)
            {
                // The period must start on 1 January. The year is checked only against the end
                // date below.
                errors.Add(Tuple.Create(DataErrorInfoState.Attention, "Проверьте правильность указания даты.\nОтчетным периодом для указания сведений о доходах и расходах является календарный год (с 1 января по 31 декабря), предшествующий году подачи справки.", СвойствоОтчетныйПериодНачало.Name,(object)this));
            }
            // The end must be 31 December. Only when it is does the same-year check run. For
            // example, 1 January Y to 31 December Y+1 produces the year message, while a period
            // ending 30 December produces only the day message.
            if (ОтчетныйПериодКонец.Month != 12 || ОтчетныйПериодКонец.Day != 31)
            {
                errors.Add(Tuple.Create(DataErrorInfoState.Attention, "Проверьте правильность указания даты.\nОтчетным периодом для указания сведений о доходах и расходах является календарный год (с 1 января по 31 декабря), предшествующий году подачи справки.", СвойствоОтчетныйПериодКонец.Name,(object)this));
            }
            else if (ОтчетныйПериодКонец.Year != ОтчетныйПериодНачало.Year)
            {
                errors.Add(Tuple.Create(DataErrorInfoState.Attention, "Проверьте правильность указания года.\nОтчетным периодом для указания сведений о доходах и расходах является календарный год (с 1 января по 31 декабря), предшествующий году подачи справки.", СвойствоОтчетныйПериодКонец.Name,(object)this));
            }

            // Validation of дата отчета
            if (ОснованиеПодачиСправки == ОснованиеПодачиСправки.ВРамкахДекларационнойКомпании)
            {
                // Campaign forms need a report date of 31 December of any year. The candidate
                // basis checks only that the day is 1, and the Иное basis has no report-date rule.
                if (ДатаОтчета.Day != 31 || ДатаОтчета.Month != 12)
                {
                    errors.Add(Tuple.Create(DataErrorInfoState.Attention,"Проверьте правильность указания даты.\nДля справок, подаваемых в рамках декларационной кампании, отчетная дата должна быть 31 декабря года, предшествующего году подачи справки (года отчетного периода).", СвойствоДатаОтчета.Name,(object)this));
                }
            }
            else if (ОснованиеПодачиСправки == ОснованиеПодачиСправки.ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность)
            {
                // Only the day is checked, so 1 March passes even if the form is signed in June.
                if (ДатаОтчета.Day != 1)
                {
                    errors.Add(Tuple.Create(DataErrorInfoState.Attention, "Проверьте правильность указания даты.\nДля справок, подаваемых в ином случае, нежели в рамках декларационной кампании, отчётная дата должна быть первое число месяца, предшествующего месяцу подачи справки.", СвойствоДатаОтчета.Name,(object)this));
                }
            }

            // Validation of Дата подачи
            if (ДатаПодписи < DateTime.Parse("2000-01-01"))
            {
                // A signature date below a fixed lower bound is flagged, which catches
                // DateTime.MinValue and other unset values. The bound is parsed from a literal
                // string on every call.
                errors.Add(Tuple.Create(DataErrorInfoState.Attention, "Укажите корректную дату заполнения справки.", СвойствоДатаПодписи.Name,(object)this));
            }
            {
                // Independent of the check above: a signature date earlier than the period end is
                // flagged too, so one date can produce two findings.
                if (ОтчетныйПериодКонец > ДатаПодписи)
                {
                    errors.Add(Tuple.Create(DataErrorInfoState.Attention,
                                     "Дата заполнения указана раньше даты конца отчетного периода. Рекомендуется проверить правильность указания отчетного периода и даты заполнения.", СвойствоДатаПодписи.Name,(object)this));
                }
            }

            // Campaign signing months: after April always fails, and April itself fails only for a
            // primary form. A form signed on 10 April passes if Уточнение is true and is flagged
            // otherwise.
            if (ОснованиеПодачиСправки == ОснованиеПодачиСправки.ВРамкахДекларационнойКомпании)
            {
                // The check uses only the month, so the year of signing is not compared with the
                // reporting year here.
                if (ДатаПодписи.Month > 4)
                {
                    errors.Add(Tuple.Create(DataErrorInfoState.Attention,
                                     "Дата заполнения указана позже апреля месяца, что недопустимо для справки, подаваемой в рамках декларационной кампании.", СвойствоДатаПодписи.Name,(object)this));
                }
                else if (!Уточнение)
                {
                    if (ДатаПодписи.Month > 3)
                    {
                        errors.Add(Tuple.Create(DataErrorInfoState.Attention,
                                         "Дата заполнения указана позже марта месяца, что недопустимо для основной (не уточняющей) справки, подаваемой в рамках декларационной кампании.", СвойствоДатаПодписи.Name,(object)this));
                    }
                }
            }

            // Appendix sheets must cover the bank statements. A count of 2 against statements of 3
            // is flagged, and so is a null count whenever any statement sheets exist.
            uint листовВыписок = КоличествоЛистовПриложенияПоРазделуСведенияОСчетахВБанкахИИныхКредитныхОрганизациях;
            // Validation Количество листов приложения
            if ((КоличествоЛистовПриложения ?? 0) < листовВыписок)
            {
                errors.Add(Tuple.Create(DataErrorInfoState.Attention,
                                         string.Format(
                                             "Количество листов приложения не может быть меньше суммарного количества листов выписок{0}по разделу \"{1}\".",
                                             "\n",
                                             Resources.СведенияОСчетахВБанкахИИныхКредитныхОрганизациях),
                                         СвойствоКоличествоЛистовПриложения.Name,(object)this));
            }

// ReSharper disable CoVariantArrayConversion
            return errors.ToArray();
// ReSharper restore CoVariantArrayConversion
        }

        /// <summary>
        /// Writes the whole form to the given path through WriteXml, indented with two spaces and
        /// encoded as UTF-16 (Encoding.Unicode). The using block disposes the writer, which flushes
        /// and closes the file, including when WriteXml throws.
        /// </summary>
        internal void Save(string filename)
        {
            // Сохраняем данные
            using (XmlWriter writer = XmlWriter.Create(filename,
                                                       new XmlWriterSettings
                                                           {
                                                               Indent = true,
                                                               IndentChars = "  ",
                                                               NewLineOnAttributes = false,
                                                               Encoding = Encoding.Unicode
                                                           }))
            {
                WriteXml(writer, false);
            }
        }

        /// <summary>
        /// Копирует данные из указанной справки
        /// </summary>
        public void CopyFrom(Справка source)
        {
            // Copies only the registration address from the source's personal data, as a clone.
            // Other personal fields and Доходы are not copied.
            ЛичныеДанные.Регистрация = (Адрес)SerializableObject.Clone(source.ЛичныеДанные.Регистрация);
            // Each collection receives clones appended after its current items. Nothing is cleared
            // first, so copying into a form that already has rows keeps them, and each AddRange
            // raises that collection's handlers.
            Расходы.AddRange(
                source.Расходы.Select(
                    i => (БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>)i.Clone()));
            НедвижимоеИмущество.AddRange(
                source.НедвижимоеИмущество.Select(
                    i => (Собственность<НедвижимоеИмущество>)i.Clone()));
            НедвижимоеИмуществоВПользовании.AddRange(
                source.НедвижимоеИмуществоВПользовании.Select(
                    i => (Пользование<НедвижимоеИмущество>)i.Clone()));
            ТранспортныеСредства.AddRange(
                source.ТранспортныеСредства.Select(
                    i => (Собственность<ТранспортноеСредство>)i.Clone()));
            Счета.AddRange(
                source.Счета.Select(
                    i => (Счет)i.Clone()));
            ЦенныеБумаги.AddRange(
                                                                source.ЦенныеБумаги.Select(
                                                                                i => (УчастиеВКоммерческихОрганизацияхИФондах)i.Clone()));
            ИныеЦенныеБумаги.AddRange(
                                                                source.ИныеЦенныеБумаги.Select(
                                                                                i => (ЦеннаяБумага)i.Clone()));
            СрочныеОбязательства.AddRange(
                source.СрочныеОбязательства.Select(
                    i => (СрочноеОбязательство)i.Clone()));
            Приложения.AddRange(
                source.Приложения.Select(
                    i => (Приложение)i.Clone()));
        }

        bool isEmpty(string value)
        {
            // Whitespace-only strings count as empty, like null.
            return value == null || value.Trim().Length == 0;
        }

        internal IEnumerable<Раздел> РазделыВПлоскомВиде
        {
            // Flattens the tree by concatenating each top-level section's own flattened list, in
            // section order.
            get { return Sections.SelectMany(раздел => раздел.РазделыВПлоскомВиде); }
        }

        internal Раздел ТекущийРаздел { get; set; }

        #region ИнтерфейсСтатусЗаполненностиОбязательныхПолей

        /// <summary>
        /// Получает статус заполненности обязательных полей
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override СтатусПолей СтатусЗаполненностиОбязательныхПолей
        {
            // Builds a status tree. The root is the base result or a new bold node, titled with
            // ComputedTitle. Workplace, occupation and claimed-position checks are added first,
            // then one node per section. Null is returned when nothing was added.
            get
            {
                // The base object, when present, is modified in place: its Источник is overwritten
                // and child nodes are added to it.
                СтатусПолей statusFilled = base.СтатусЗаполненностиОбязательныхПолей;
                if (statusFilled == null)
                {
                    statusFilled = new СтатусПолей { FontWeight = FontWeights.Bold };
                }
                statusFilled.Источник = ComputedTitle;
                {
                    // Место работы заявителя
                    if ((isEmpty(ЛичныеДанныеЗаявителя.МестоРаботы.НазваниеОрганизации)
                         || isEmpty(ЛичныеДанныеЗаявителя.МестоРаботы.Должность)) && ЛичныеДанныеЗаявителя.МестоРаботы.IsHasJob)
                    {
                        //Источник
                        var state = new СтатусПолей
                        {
                            Источник = "Место работы заявителя",
                            FontWeight = FontWeights.Bold
                        };
                        // Only the missing fields get red child entries. The group node itself is
                        // added only when the job flag is set and at least one of the two fields
                        // is blank.
                        if (isEmpty(ЛичныеДанныеЗаявителя.МестоРаботы.НазваниеОрганизации))
                        {
                            state.Add(new СтатусПолей
                            {
                                Источник = "Название организации",
                                Поле = "",
                                Статус = "Незаполнено обязательное значение",
                                Значение = "(Пусто)",
                                Foreground = Brushes.DarkRed
                            });
                        }
                        if (isEmpty(ЛичныеДанныеЗаявителя.МестоРаботы.Должность))
                        {
                            state.Add(new СтатусПолей
                            {
                                Источник = "Занимаемая (замещаемая) должность",
                                Поле = "",
                                Статус = "Незаполнено обязательное значение",
                                Значение = "(Пусто)",
                                Foreground = Brushes.DarkRed
                            });
                        }
                        statusFilled.Add(state);
                    }
                }
                // Род занятий заявителя
                if (!ЛичныеДанныеЗаявителя.МестоРаботы.IsHasJob &&
                    isEmpty(ЛичныеДанныеЗаявителя.МестоРаботы.РодЗанятий))
                {
                    // Without a job, the occupation must be filled instead. The two branches test
                    // opposite values of IsHasJob, so at most one of them adds a node.
                    var state = new СтатусПолей
                        {
                            Источник = "Род занятий заявителя",
                            FontWeight = FontWeights.Bold
                        };
                    state.Add(new СтатусПолей
                        {
                            Источник = "Род занятий",
                            Поле = "",
                            Статус = "Незаполнено обязательное значение",
                            Значение = "(Пусто)",
                            Foreground = Brushes.DarkRed
                        });
                    statusFilled.Add(state);
                }

                {
                    // Должность, на замещение которой претендует заявитель
                    if (ОснованиеПодачиСправки == ОснованиеПодачиСправки.ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность
                        && isEmpty(ЛичныеДанныеЗаявителя.МестоРаботы.ДолжностьПретендуемая))
                    {
                        //Источник
                        var state = new СтатусПолей { Источник = "Должность, на замещение которой претендует гражданин", FontWeight = FontWeights.Bold };

                        // Required only for the candidate basis. The check reads the enum, not the
                        // boolean flag.
                        state.Add(new СтатусПолей { Источник = "Должность, на замещение которой претендует гражданин", Поле = "", Статус = "Незаполнено обязательное значение", Значение = "(Пусто)", Foreground = Brushes.DarkRed });

                        statusFilled.Add(state);
                    }

                    // For a spouse or child form, the same workplace and occupation rules are
                    // applied to ЛичныеДанные. For the form filed on oneself, only the declarant's
                    // data is checked.
                    if (FillingFor!=FillingFor.НаСебя)
                    { // Родственник заполняющего
                        if ((isEmpty(ЛичныеДанные.МестоРаботы.НазваниеОрганизации) || isEmpty(ЛичныеДанные.МестоРаботы.Должность)) && ЛичныеДанные.МестоРаботы.IsHasJob)
                        {
                            //Источник
                            var state = new СтатусПолей { Источник = "Место работы", FontWeight = FontWeights.Bold };
                            if (isEmpty(ЛичныеДанные.МестоРаботы.НазваниеОрганизации))
                            {
                                state.Add(new СтатусПолей { Источник = "Название организации", Поле = "", Статус = "Незаполнено обязательное значение", Значение = "(Пусто)", Foreground = Brushes.DarkRed });
                            }
                            if (isEmpty(ЛичныеДанные.МестоРаботы.Должность))
                            {
                                state.Add(new СтатусПолей { Источник = "Занимаемая (замещаемая) должность", Поле = "", Статус = "Незаполнено обязательное значение", Значение = "(Пусто)", Foreground = Brushes.DarkRed });
                            }
                            statusFilled.Add(state);
                        }
                       // Род занятий родственника
                        if (!ЛичныеДанные.МестоРаботы.IsHasJob &&
                            isEmpty(ЛичныеДанные.МестоРаботы.РодЗанятий))
                        {
                            var state = new СтатусПолей
                                {
                                    Источник = "Род занятий",
                                    FontWeight = FontWeights.Bold
                                };
                            state.Add(new СтатусПолей
                                {
                                    Источник = "Род занятий",
                                    Поле = "",
                                    Статус = "Незаполнено обязательное значение",
                                    Значение = "(Пусто)",
                                    Foreground = Brushes.DarkRed
                                });
                            statusFilled.Add(state);
                        }
                    }
                }
                // Доходы
                statusFilled.AddIfNotNull(ПолучитьСтатусЗаполненностиОбязательныхПолей(
                    Доходы, "Раздел 1. Сведения о доходах"));
                // Приобретенное имущество
                statusFilled.AddIfNotNull(ПолучитьСтатусЗаполненностиОбязательныхПолей(
                                                                Расходы, "Раздел 2. Сведения о расходах"));
                {
                    // Имущество
                    var state = new СтатусПолей { Источник = "Раздел 3. Сведения об имуществе", FontWeight = FontWeights.Bold };
                    // Sections with subsections get a bold group node, which is attached only if
                    // at least one subsection returned a non-null status. Empty groups therefore
                    // never appear in the tree.
                    state.AddIfNotNull(ПолучитьСтатусЗаполненностиОбязательныхПолей(
                                           НедвижимоеИмущество, "3.1. Недвижимое имущество"));
                    state.AddIfNotNull(ПолучитьСтатусЗаполненностиОбязательныхПолей(
                                           ТранспортныеСредства, "3.2. Транспортные средства"));
                    // Count is the number of child nodes added to the group, so zero means every
                    // subsection was complete.
                    if (state.Count > 0)
                    {
                        statusFilled.Add(state);
                    }
                    // Счета
                    statusFilled.AddIfNotNull(ПолучитьСтатусЗаполненностиОбязательныхПолей(
                                                                Счета, "Раздел 4. Сведения о счетах в банках и иных кредитных организациях"));
                    {
                        // ЦенныеБумаги
                        var securitiesState = new СтатусПолей
                         {
                             Источник = "Раздел 5. Сведения о ценных бумагах",
                             FontWeight = FontWeights.Bold
                         };
                        securitiesState.AddIfNotNull(ПолучитьСтатусЗаполненностиОбязательныхПолей(
                                                                        ЦенныеБумаги, "5.1. Акции и иное участие в коммерческих организациях и фондах"));
                        securitiesState.AddIfNotNull(ПолучитьСтатусЗаполненностиОбязательныхПолей(
                                                                                                ИныеЦенныеБумаги, "5.2. Иные ценные бумаги"));
                        if (securitiesState.Count > 0)
                        {
                            statusFilled.Add(securitiesState);
                        }
                        {
                            //Обязательства
                            var obligationsState = new СтатусПолей { Источник = "Раздел 6. Сведения об обязательствах имущественного характера", FontWeight = FontWeights.Bold };
                            // Same grouping for usage rights and financial obligations.
                            obligationsState.AddIfNotNull(ПолучитьСтатусЗаполненностиОбязательныхПолей(НедвижимоеИмуществоВПользовании, "6.1. Объекты недвижимого имущества, находящиеся в пользовании"));
                            obligationsState.AddIfNotNull(ПолучитьСтатусЗаполненностиОбязательныхПолей(СрочныеОбязательства, "6.2. Срочные обязательства финансового характера"));
                            if (obligationsState.Count > 0)
                            {
                                statusFilled.Add(obligationsState);
                            }
                            // Null signals that no item anywhere, nor the base, reported a
                            // problem. A non-empty tree is returned with the title set.
                            return statusFilled.Count != 0 ? statusFilled : null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a bold node titled with the given note and adds each item's non-null status. A
        /// null source, an empty source or one where every item returns null gives null, so callers
        /// can use AddIfNotNull.
        /// </summary>
        static СтатусПолей ПолучитьСтатусЗаполненностиОбязательныхПолей<T>(IEnumerable<T> источник, string примечание)
            where T : ИнтерфейСтатусЗаполненностиОбязательныхПолей
        {
            var statusFilled = new СтатусПолей { Источник = примечание, FontWeight = FontWeights.Bold };
            if (источник != null)
            {
                foreach (T i in источник)
                {
                    statusFilled.AddIfNotNull(
                        i.СтатусЗаполненностиОбязательныхПолей);
                }
            }
            return statusFilled.Count != 0 ? statusFilled : null;
        }

        #endregion


        #region ИнтерфейсКлассифицированныйАдрес

        /// <summary>
        /// Получает классифицированный адрес
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override СтатусПолей КлассифицированныйАдрес
        {
            // Chooses the root page for the form's general information by FillingFor. A FillingFor
            // the switch does not list keeps whatever Root already holds.
            get
            {
                switch (FillingFor)
                {
                    case FillingFor.НаСебя:
                        Root = new Uri("/БК;component/Страницы/ИнформацияОЗаявителе.xaml", UriKind.Relative);
                        break;
                    case FillingFor.НаСупругаИлиСупругу:
                        Root = new Uri("/БК;component/Страницы/GeneralInformation_ForSpouse.xaml", UriKind.Relative);
                        break;
                    case FillingFor.НаНесовершеннолетнегоРебенка:
                        Root = new Uri("/БК;component/Страницы/GeneralInformation_ForUnderage.xaml", UriKind.Relative);
                        break;
                }
                // The chosen root is copied to the base before the base property is read, so
                // base.КлассифицированныйАдрес builds its entries against this page.
                base.Root = Root;
                // As with the completeness status, the base object is reused and modified when
                // present. Otherwise a new bold root is created.
                СтатусПолей statusFilled = base.КлассифицированныйАдрес;
                if (statusFilled == null)
                {
                    statusFilled = new СтатусПолей { FontWeight = FontWeights.Bold };
                }
                statusFilled.Источник = ComputedTitle;
                // Each section is passed its page URI, and the helper stamps that URI on every row
                // before asking for the row's address. The entries can then point to the page
                // where the row is edited.
                statusFilled.AddIfNotNull(ПолучитьКлассифицированныеАдреса(
                    Доходы, "Раздел 1. Сведения о доходах", "/БК;component/Страницы/Доходы.xaml"));
                statusFilled.AddIfNotNull(ПолучитьКлассифицированныеАдреса(
                    Расходы,
                    "Раздел 2. Сведения о расходах",
                    "/БК;component/Страницы/Расходы.xaml"));
                {
                    var state = new СтатусПолей { Источник = "Раздел 3. Сведения об имуществе", FontWeight = FontWeights.Bold };
                    state.AddIfNotNull(ПолучитьКлассифицированныеАдреса(
                                           НедвижимоеИмущество, "3.1. Недвижимое имущество", "/БК;component/Страницы/НедвижимоеИмущество.xaml"));
                    state.AddIfNotNull(ПолучитьКлассифицированныеАдреса(
                                           ТранспортныеСредства, "3.2. Транспортные средства",
                                           "/БК;component/Страницы/ТранспортныеСредства.xaml"));
                    // The property section is attached only when one of its subsections produced
                    // entries.
                    if (state.Count > 0)
                    {
                        statusFilled.Add(state);
                    }
                    statusFilled.AddIfNotNull(ПолучитьКлассифицированныеАдреса(
                                                                Счета, "Раздел 4. Сведения о счетах в банках и иных кредитных организациях",
                                                                "/БК;component/Страницы/СведенияОСчетахВБанкахИИныхКредитныхОрганизациях.xaml"));
                    {
                        var securitiesState = new СтатусПолей { Источник = "Раздел 5. Сведения о ценных бумагах", FontWeight = FontWeights.Bold };
                        securitiesState.AddIfNotNull(ПолучитьКлассифицированныеАдреса(
                                                                        ЦенныеБумаги, "5.1. Акции и иное участие в коммерческих организациях и фондах",
                                                                        "/БК;component/Страницы/АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах.xaml"));

                        securitiesState.AddIfNotNull(ПолучитьКлассифицированныеАдреса(ИныеЦенныеБумаги,
                                                                          "5.2. Иные ценные бумаги",
                                                                          "/БК;component/Страницы/ИныеЦенныеБумаги.xaml"));
                        if (securitiesState.Count > 0)
                        {
                            statusFilled.Add(securitiesState);
                        }
                        {
                            var obligationsState = new СтатусПолей
                            {
                                Источник =
                                    "Раздел 6. Сведения об обязательствах имущественного характера",
                                FontWeight = FontWeights.Bold
                            };
                            obligationsState.AddIfNotNull(ПолучитьКлассифицированныеАдреса(
                                                                                НедвижимоеИмуществоВПользовании,
                                                                                "6.1. Объекты недвижимого имущества, находящиеся в пользовании",
                                                                                "/БК;component/Страницы/Пользование.xaml"));
                            obligationsState.AddIfNotNull(ПолучитьКлассифицированныеАдреса(СрочныеОбязательства,
                                                                                "6.2. Срочные обязательства финансового характера",
                                                                                "/БК;component/Страницы/СрочныеОбязательстваФинансовогоХарактера.xaml"));
                            if (obligationsState.Count > 0)
                            {
                                statusFilled.Add(obligationsState);
                            }
                            // Null when neither the base nor any section produced an entry.
                            return statusFilled.Count != 0 ? statusFilled : null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one relative Uri for the page and assigns it to each item's Root before reading
        /// КлассифицированныйАдрес. The order matters, because the address is read after Root is
        /// set. All items share the same Uri instance, and a null source or no entries gives null.
        /// </summary>
        static СтатусПолей ПолучитьКлассифицированныеАдреса<T>(IEnumerable<T> источник, string примечание, string pageUrl)
            where T : class, ИнтерфейсКлассифицированныйАдрес
        {
            var statusFilled = new СтатусПолей { Источник = примечание, FontWeight = FontWeights.Bold };
            if (источник != null)
            {
                Uri root = new Uri(pageUrl, UriKind.Relative);
                foreach (T i in источник)
                {
                    i.Root = root;
                    statusFilled.AddIfNotNull(
                        i.КлассифицированныйАдрес);
                }
            }
            return statusFilled.Count != 0 ? statusFilled : null;
        }
        #endregion

        #endregion

        #endregion
    }
}
