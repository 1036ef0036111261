/*
 * Holds an identity document's series, number, name parts, dates of issue and birth, sex and
 * issuing body. Most of these values live in dependency properties, read and written through
 * GetValue and SetValue. Subclasses supply the document Тип and may override the series and number
 * check hooks. The copy constructor and the static Equals both pass strings through TrimIfNotNull,
 * so values that differ only in what it strips are treated alike. Changes to the three name parts
 * also raise a change for the computed full name, which the debugger display uses and which
 * ToString builds on together with the type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using log4net;
using БК.МодельДанных.Управление;
using System.ObjectModel.DataProcessing.Converters;

namespace БК
{
    using System.ObjectModel.DataProcessing;

    /// <summary>
    /// The debugger shows the computed full name wrapped in literal braces; the nq specifier drops
    /// the surrounding quotes.
    /// </summary>
    [DebuggerDisplay("\\{{ФамилияИмяОтчество,nq}\\}")]
    public abstract class ДокументУдостоверяющийЛичность : Документ, IEquatable<ДокументУдостоверяющийЛичность>
    {
        /// <summary>
        /// The logger is named by the short name of the declaring type, not its namespace-qualified
        /// name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// Ключ свойства, содержащего серию документа
        /// </summary>
        public static readonly DependencyProperty СвойствоСерия =
            DependencyProperty.Register("Серия", typeof(string), typeof(ДокументУдостоверяющийЛичность),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Ключ свойства, содержащего номер документа
        /// </summary>
        public static readonly DependencyProperty СвойствоНомер =
            DependencyProperty.Register("Номер", typeof(string), typeof(ДокументУдостоверяющийЛичность),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Ключ свойства, содержащего фамилию 
        /// </summary>
        public static readonly DependencyProperty СвойствоФамилия =
            DependencyProperty.Register("Фамилия", typeof(string), typeof(ДокументУдостоверяющийЛичность),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Ключ свойства, содержащего имя
        /// </summary>
        public static readonly DependencyProperty СвойствоИмя =
            DependencyProperty.Register("Имя", typeof(string), typeof(ДокументУдостоверяющийЛичность),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Ключ свойства, содержащего отчество
        /// </summary>
        public static readonly DependencyProperty СвойствоОтчество =
            DependencyProperty.Register("Отчество", typeof(string), typeof(ДокументУдостоверяющийЛичность),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Ключ свойства, содержащего дату выдачи
        /// </summary>
        public static readonly DependencyProperty СвойствоДатаВыдачи =
            DependencyProperty.Register("ДатаВыдачи", typeof(DateTime), typeof(ДокументУдостоверяющийЛичность),
            new FrameworkPropertyMetadata(default(DateTime)));

        /// <summary>
        /// Ключ свойства, содержащего дату рождения
        /// </summary>
        public static readonly DependencyProperty СвойствоДатаРождения =
            DependencyProperty.Register("ДатаРождения", typeof(DateTime), typeof(ДокументУдостоверяющийЛичность),
            new FrameworkPropertyMetadata(default(DateTime)));

        /// <summary>
        /// Ключ свойства, содержащего пол
        /// </summary>
        public static DependencyProperty СвойствоПол =
            DependencyProperty.Register("Пол", typeof(Пол?), typeof(ДокументУдостоверяющийЛичность),
            new FrameworkPropertyMetadata(default(Пол?)));

        /// <summary>
        /// Whitespace-only or null input is returned untouched, without trimming. Anything else is
        /// trimmed, and only its first character is uppercased with the current culture. For
        /// example, "  иванов " becomes "Иванов".
        /// </summary>
        public String FirstLetterToUpperCase(String value)
        {
            if (value == null || value.Trim().Length == 0)
            {
                return value;
            }


            value = value.Trim();
            value = value[0].ToString().ToUpper() + value.Substring(1);
            return value;
        }

        /// <summary>
        /// Возвращает тип документа
        /// </summary>
        public abstract ТипДокументаУдостоверяющегоЛичность Тип { get; }

        /// <summary>
        /// Организация, выдавшая документ
        /// </summary>
        [DispId(301)]
        [DisplayName("Орган, выдавший документ")]
        public string ОрганВыдавшийДокумент { get; set; }

        /// <summary>
        /// Серия документа
        /// </summary>
        [DispId(201)]
        [XmlElement("Серия")]
        public string Серия
        {
            get { return (string)GetValue(СвойствоСерия); }
            set
            {
                SetValue(СвойствоСерия, value);
            }
        }

        /// <summary>
        /// Hook for subclasses; the base version reports no problems by returning an empty array.
        /// </summary>
        protected virtual IList<Tuple<DataErrorInfoState, string, string, object>> ПроверитьСерию(string value)
        {
            return new Tuple<DataErrorInfoState, string, string, object>[0];
        }

        /// <summary>
        /// Номер документа
        /// </summary>
        [DispId(202)]
        public string Номер
        {
            get { return (string)GetValue(СвойствоНомер); }
            set
            {
                SetValue(СвойствоНомер, value);
            }
        }

        /// <summary>
        /// Same empty-result hook as the series check, here for the number.
        /// </summary>
        protected virtual IList<Tuple<DataErrorInfoState, string, string, object>> ПроверитьНомер(string value)
        {
            return new Tuple<DataErrorInfoState, string, string, object>[0];
        }

        /// <summary>
        /// Фамилия
        /// </summary>
        [DispId(101)]
        [XmlElement("Фамилия")]
        [DisplayName("Фамилия")]
        public string Фамилия
        {
            get { return (string)GetValue(СвойствоФамилия); }
            set
            {
                SetValue(СвойствоФамилия, value);
            }
        }

        /// <summary>
        /// Имя
        /// </summary>
        [DispId(102)]
        [XmlElement("Имя")]
        [DisplayName("Имя")]
        public string Имя
        {
            get { return (string)GetValue(СвойствоИмя); }
            set
            {
                SetValue(СвойствоИмя, value);
            }
        }

        /// <summary>
        /// Отчество
        /// </summary>
        [DispId(103)]
        [XmlElement("Отчество")]
        [DisplayName("Отчество")]
        public string Отчество
        {
            get { return (string)GetValue(СвойствоОтчество); }
            set
            {
                SetValue(СвойствоОтчество, value);
            }
        }

        /// <summary>
        /// Дата выдачи документа
        /// </summary>
        [DispId(302)]
        [XmlDateTime("yyyy-MM-dd")]
        [TypeConverter(typeof(DateConverter))]
        [DisplayName("Дата выдачи")]
        public DateTime ДатаВыдачи
        {
            get { return (DateTime)GetValue(СвойствоДатаВыдачи); }
            set
            {
                SetValue(СвойствоДатаВыдачи, value);
            }
        }

        /// <summary>
        /// Дата рождения
        /// </summary>
        [DispId(104)]
        [XmlDateTime("yyyy-MM-dd")]
        [TypeConverter(typeof(DateConverter))]
        [DisplayName("Дата рождения")]
        public DateTime ДатаРождения
        {
            get { return (DateTime)GetValue(СвойствоДатаРождения); }
            set
            {
                SetValue(СвойствоДатаРождения, value);
            }
        }

        /// <summary>
        /// Пол
        /// </summary>
        [DispId(105)]
        [XmlElement("Пол")]
        [TypeConverter(typeof(EnumConverter))]
        [DisplayName("Пол")]
        [Browsable(true)]
        public Пол? Пол
        {
            get { return (Пол?)GetValue(СвойствоПол); }
            set
            {
                SetValue(СвойствоПол, value);
            }
        }

        /// <summary>
        /// Computed from the three name parts and excluded from XML. Changes reach listeners
        /// through the OnPropertyChanged override below.
        /// </summary>
        [XmlIgnore]
        public string ФамилияИмяОтчество
        {
            get
            {
                const string spaceStr = " ";
                // Parts that are empty after TrimIfNotNull are dropped, but the kept parts are
                // joined as stored. For example, Фамилия "Иванов", Имя null and Отчество
                // "Петрович" give "Иванов Петрович".
                var args = (new[] { Фамилия, Имя, Отчество }).Where(i => !String.IsNullOrEmpty(i.TrimIfNotNull()));
                return String.Join(spaceStr, args.ToArray());
            }
        }

        /// <summary>
        /// Sorted by key with the default string comparer. Each instance gets its own dictionary,
        /// and the copy constructor does not carry it over.
        /// </summary>
        protected IDictionary<string, IList<Tuple<DataErrorInfoState, string>>> LastErrorState = new SortedDictionary<string, IList<Tuple<DataErrorInfoState, string>>>();

        public ДокументУдостоверяющийЛичность()
        {
        }

        /// <summary>
        /// Copies every stored value from source, trimming the strings. Тип is not copied because
        /// each subclass defines it.
        /// </summary>
        public ДокументУдостоверяющийЛичность(ДокументУдостоверяющийЛичность source)
        {
            if (source == null)
            {
                // A null source is rejected up front, before any property is touched.
                throw new ArgumentNullException("source");
            }

            this.Серия = source.Серия.TrimIfNotNull();
            this.Номер = source.Номер.TrimIfNotNull();
            this.Фамилия = source.Фамилия.TrimIfNotNull();
            this.Имя = source.Имя.TrimIfNotNull();
            this.Отчество = source.Отчество.TrimIfNotNull();
            this.ДатаВыдачи = source.ДатаВыдачи;
            this.ДатаРождения = source.ДатаРождения;
            this.ОрганВыдавшийДокумент = source.ОрганВыдавшийДокумент.TrimIfNotNull();
            this.Пол = source.Пол;
        }

        /// <summary>
        /// Compares field by field after TrimIfNotNull on both sides; strings use ordinal,
        /// case-sensitive string.Equals.
        /// </summary>
        public static bool Equals(ДокументУдостоверяющийЛичность x, ДокументУдостоверяющийЛичность y)
        {
            // Covers the same instance and also the case where both arguments are null, which
            // counts as equal.
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }

            return
                string.Equals(x.Фамилия.TrimIfNotNull(), y.Фамилия.TrimIfNotNull()) &&
                string.Equals(x.Имя.TrimIfNotNull(), y.Имя.TrimIfNotNull()) &&
                string.Equals(x.Отчество.TrimIfNotNull(), y.Отчество.TrimIfNotNull()) &&
                x.ДатаРождения == y.ДатаРождения &&
                x.ДатаВыдачи == y.ДатаВыдачи &&
                string.Equals(x.ОрганВыдавшийДокумент.TrimIfNotNull(), y.ОрганВыдавшийДокумент.TrimIfNotNull()) &&
                x.Тип == y.Тип &&
                string.Equals(x.Серия.TrimIfNotNull(), y.Серия.TrimIfNotNull()) &&
                string.Equals(x.Номер.TrimIfNotNull(), y.Номер.TrimIfNotNull()) &&
                x.Пол.GetValueOrDefault() == y.Пол.GetValueOrDefault() &&
                x.Пол.HasValue == y.Пол.HasValue;
        }

        /// <summary>
        /// Delegates to the static comparison, so a null other yields false.
        /// </summary>
        public bool Equals(ДокументУдостоверяющийЛичность other)
        {
            return Equals(this, other);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handler runs first; after that, a change to any name part is reported under
            // the full-name property.
            base.OnPropertyChanged(e);
            if (object.ReferenceEquals(e.Property, ДокументУдостоверяющийЛичность.СвойствоФамилия) ||
                object.ReferenceEquals(e.Property, ДокументУдостоверяющийЛичность.СвойствоИмя) ||
                object.ReferenceEquals(e.Property, ДокументУдостоверяющийЛичность.СвойствоОтчество))
            {
                // The full name has no dependency property of its own, so this explicit notice is
                // its only change signal.
                OnPropertyChanged(this, "ФамилияИмяОтчество");
            }
        }

        public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            // Adds no checks of its own and returns a new array holding the base results. A null
            // result from the base would make the LINQ query throw ArgumentNullException.
            var result = (from di in base.Validate(context)
                          select di).ToList();
            return result.ToArray();
        }

        public override string ToString()
        {
            // Produces "Тип:Фамилия Имя Отчество". Null parts format as empty strings, and
            // TrimIfNotNull is applied only to the name block's ends, so a missing Имя leaves two
            // spaces inside, as in "Иванов  Петрович".
            return String.Format("{0}:{1}", this.Тип, String.Format("{0} {1} {2}", Фамилия, Имя, Отчество).TrimIfNotNull());
        }
    }
}
