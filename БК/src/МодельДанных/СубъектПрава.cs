/*
 * Models the parties that can hold rights: a base class with a name that its display name follows,
 * and an abstract legal entity that adds a legal form and a registered address. The entity builds
 * its printed texts by joining the form, the name and the address. It also infers from the form
 * text whether it is a joint-stock company. Validating an entity also validates its address, so
 * address errors are reported together with the entity's own errors.
 */
using System.ComponentModel;
using БК.МодельДанных.Управление;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;

namespace БК.МодельДанных.Счета
{
    using System.Collections.Generic;
    using System.ObjectModel.DataProcessing;

    /// <summary>
    /// Субъект права: физическое лицо, орган власти или организация
    /// </summary>
    [DisplayMemberPath("DisplayName")]
    public abstract class СубъектПрава : SerializableObject
    {
        /// <summary>
        /// Представляет собой метаданные свойства Имя
        /// </summary>
        public static readonly DependencyProperty СвойствоИмя = DependencyProperty.Register(
            "Имя", typeof(string), typeof(СубъектПрава), new PropertyMetadata(null));

        /// <summary>
        /// Возвращает или задает имя (наименование)
        /// </summary>
        [DisplayName("Наименование")]
        [DispId(50)]
        public virtual string Имя
        {
            get { return (string)GetValue(СвойствоИмя); }
            set { SetValue(СвойствоИмя, value); }
        }

        /// <summary>
        /// Возвращает отображаемое имя
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public virtual string DisplayName
        {
            // The base class returns Имя unchanged; subclasses may override this to build a
            // different display text.
            get { return Имя; }
        }

        /// <summary>
        /// DisplayName has no dependency property of its own. Without this relay, a change to Имя
        /// would not notify bindings on DisplayName, and anything showing it would keep the old
        /// text.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (ReferenceEquals(e.Property, СвойствоИмя))
            {
                OnPropertyChanged("DisplayName");
            }
        }
    }

    /// <summary>
    /// Юридическое лицо
    /// </summary>
    public abstract class ЮридическоеЛицо : СубъектПрава
    {
        /// <summary>
        /// Представляет собой метаданные свойства ОрганизационноПравоваяФорма
        /// </summary>
        public static readonly DependencyProperty СвойствоОрганизационноПравоваяФорма = DependencyProperty.Register(
            "ОрганизационноПравоваяФорма", typeof(string), typeof(ЮридическоеЛицо), new PropertyMetadata(null));

        /// <summary>
        /// Представляет собой метаданные свойства ЮридическийАдрес
        /// </summary>
        public static readonly DependencyProperty СвойствоЮридическийАдрес = DependencyProperty.Register(
            "ЮридическийАдрес", typeof(Адрес), typeof(ЮридическоеЛицо), new PropertyMetadata(null));

        /// <summary>
        /// Возвращает или задает организационно-правовую форму
        /// </summary>
        [DisplayName("Организационно-правовая форма")]
        [DispId(51)]
        [RefreshProperties(RefreshProperties.All)]
        [UpdateSourceTrigger(System.Windows.Data.UpdateSourceTrigger.LostFocus)]
        public string ОрганизационноПравоваяФорма
        {
            get { return (string)GetValue(СвойствоОрганизационноПравоваяФорма); }
            set { SetValue(СвойствоОрганизационноПравоваяФорма, value); }
        }

        /// <summary>
        /// Возвращает или задает юридический адрес
        /// </summary>
        [DisplayName("Юридический адрес")]
        [DispId(52)]
        public Адрес ЮридическийАдрес
        {
            get { return (Адрес)GetValue(СвойствоЮридическийАдрес); }
            set { SetValue(СвойствоЮридическийАдрес, value); }
        }

        /// <summary>
        /// Возвращает признак акционерного общества (АО, ОАО, ЗАО, ПАО, НАО)
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool АкционерноеОбщество
        {
            get
            {
                // Null becomes an empty string so the checks never see null, and trimming plus
                // upper-casing let "пао " match. For example, "ЗАО" ends with "АО" and
                // "Акционерное общество" contains "АКЦИОНЕРН", so both give true, while "ООО"
                // gives false.
                var форма = (ОрганизационноПравоваяФорма ?? string.Empty).Trim().ToUpperInvariant();
                return форма.EndsWith("АО") || форма.Contains("АКЦИОНЕРН");
            }
        }

        /// <summary>
        /// Возвращает наименование с организационно-правовой формой для печати
        /// </summary>
        [Хранение(false)]
        [Browsable(false)]
        public virtual string НаименованиеИОрганизационноПравоваяФормаДляПечати
        {
            // With form "ООО" and name "Альфа" the result is "ООО Альфа". A null form leaves a
            // leading space, which Trim removes, giving "Альфа".
            get { return string.Format("{0} {1}", ОрганизационноПравоваяФорма, Имя).Trim(); }
        }

        /// <summary>
        /// Возвращает наименование и местонахождение для печати
        /// </summary>
        [Хранение(false)]
        [Browsable(false)]
        public virtual string НаименованиеДляПечати
        {
            get
            {
                // The static Адрес.ToString overload formats the address, and the comma is added
                // only when that text is non-empty. An entity without an address therefore prints
                // just its form and name.
                var адрес = Адрес.ToString(ЮридическийАдрес);
                return string.IsNullOrEmpty(адрес)
                    ? НаименованиеИОрганизационноПравоваяФормаДляПечати
                    : string.Format("{0}, {1}", НаименованиеИОрганизационноПравоваяФормаДляПечати, адрес);
            }
        }

        /// <summary>
        /// Collects the base results first, then appends the address's own results using the same
        /// context. A null address adds nothing, and each call returns a new array.
        /// </summary>
        public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            var result = new List<Tuple<DataErrorInfoState, string, string, object>>(base.Validate(context));
            if (ЮридическийАдрес != null)
            {
                result.AddRange(ЮридическийАдрес.Validate(context));
            }
            return result.ToArray();
        }
    }
}
