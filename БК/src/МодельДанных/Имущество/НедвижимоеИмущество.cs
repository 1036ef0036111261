/*
 * Models a real-estate asset whose location, area, kind and "area not applicable" flag are kept in
 * WPF dependency properties, while its name and explanation are plain auto-properties. Several
 * read-only, non-stored properties combine the name, explanation, formatted area and address text
 * into strings or TextBlocks for display and printing. Changing the kind rewrites the name from
 * the kind's nominative description and raises change notifications. Setting the flag removes the
 * area descriptor from GetProperties. Validation merges base errors with the address's own errors.
 * Four internal subclasses pin the kind to a fixed value, and most also re-declare the location to
 * hide address fields that do not apply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using БК.Converters;
using БК.МодельДанных.Управление;
using CladrBrowser;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.ObjectModel.DataProcessing;

namespace БК.МодельДанных.Имущество
{
    /// <summary>
    /// Base real-estate asset. Its kind defaults to Иное through the dependency property metadata,
    /// so a plain instance reports that kind until the property is set. ВидАктива reports
    /// НедвижимоеИмущество for this class and for the four subclasses below.
    /// </summary>
    [Description("Иное недвижимое имущество")]
    public class НедвижимоеИмущество : Имущество
    {

        #region CladrGenerator

        /// <summary>
        /// Зависимое свойство МестонахождениеИмущества
        /// </summary>
        public static readonly DependencyProperty СвойствоМестонахождениеИмущества =
            DependencyProperty.Register
            (
                "МестонахождениеИмущества",
                typeof(Адрес),
                typeof(НедвижимоеИмущество),
                new FrameworkPropertyMetadata
                    (
                      default(Адрес),
                      null
                    )
            );

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Свойтсво зависимости для свойства Имущество/Площадь
        /// </summary>
        private static readonly DependencyProperty СвойствоПлощадь =
            DependencyProperty.Register("Площадь", typeof(decimal?), typeof(НедвижимоеИмущество),
                                        new PropertyMetadata(new decimal?(), null));

        /// <summary>
        /// Свойтсво зависимости для свойства Имущество/ВидНедвижимогоИмущества
        /// </summary>
        private static readonly DependencyProperty СвойствоВидНедвижимогоИмущества =
            DependencyProperty.Register("ВидНедвижимогоИмущества", typeof(ВидНедвижимогоИмущества),
                                        typeof(НедвижимоеИмущество),
                                        new PropertyMetadata(ВидНедвижимогоИмущества.Иное, null));

        /// <summary>
        /// Свойтсво зависимости для свойства Имущество/НеПредусмотреноУказаниеПлощади
        /// </summary>
        public static readonly DependencyProperty СвойствоНеПредусмотреноУказаниеПлощади =
            DependencyProperty.Register("НеПредусмотреноУказаниеПлощади", typeof (bool), typeof (НедвижимоеИмущество),
                                        new PropertyMetadata(false, null));

        #endregion

        #region ДоменныеСвойства

       
        /// <summary>
        /// Location is stored in a public dependency property whose default is default(Адрес). The
        /// property is virtual so subclasses can re-declare it only to attach different attributes,
        /// such as which address fields are hidden.
        /// </summary>
        [XmlElement("МестонахождениеИмущества")]
        [Сноска("Поле, рекомендуемое для заполнения")]
        [DisplayName("Местонахождение имущества")]
        [DispId(500)]
        public virtual Адрес МестонахождениеИмущества
        {
            get { return (Адрес) GetValue(СвойствоМестонахождениеИмущества); }
            set { SetValue(СвойствоМестонахождениеИмущества, value); }
        }

        /// <summary>
        /// Величина площади объекта недвижимости
        /// </summary>
        [Печать(false)]
        [Код("площадь")]
        [Сноска("Поле, рекомендуемое для заполнения")]
        [XmlElement("Площадь")]
        [DisplayName("Площадь (кв.м)")]
        [DispId(501)]
        public decimal? Площадь
        {
            // Reads the nullable area from its dependency property. Null, the registered default,
            // means no area was entered, and the display text then omits it.
            get { return (decimal?) GetValue(СвойствоПлощадь); }
            set { SetValue(СвойствоПлощадь, value); }
        }

        /// <summary>
        /// Вид недвижимого имущества
        /// </summary>
        [Печать(false)]
        [Browsable(false)]
        public virtual ВидНедвижимогоИмущества ВидНедвижимогоИмущества
        {
            // Subclasses override this with a fixed getter and a throwing setter, so for them the
            // dependency property and the name update in OnPropertyChanged are not reached through
            // this property.
            get { return (ВидНедвижимогоИмущества)GetValue(СвойствоВидНедвижимогоИмущества); }
            set { SetValue(СвойствоВидНедвижимогоИмущества, value); }
        }

        /// <summary>
        /// Наименование недвижимости
        /// </summary>
        [DisplayName("Наименование недвижимого имущества")]
        public virtual string НаименованиеНедвижимогоИмущества { get; set; }

        /// <summary>
        /// Not stored; it is built on each read by joining the name and the explanation with one
        /// space and passing the result to TrimIfNotNull. For name Гараж and no explanation, the
        /// format yields "Гараж " before that call.
        /// </summary>
        [Хранение(false)]
        [Browsable(false)]
        [Печать]
        public virtual string НаименованиеНедвижимогоИмуществаСПояснением
        {
            get { return string.Format("{0} {1}", НаименованиеНедвижимогоИмущества, Пояснения).TrimIfNotNull(); }
        }

        /// <summary>
        /// Printed name: the name, then a space and the explanation only when it is non-empty, then
        /// the address in parentheses only when its text is non-empty. For name Гараж, explanation
        /// кирпичный and address text А, the result is "Гараж кирпичный (А)".
        /// </summary>
        [Печать]
        [Browsable(false)]
        [Хранение(false)]
        public override string НаименованиеИмущества
        {
            get
            {
                return НаименованиеНедвижимогоИмущества
                       +
                       (string.IsNullOrEmpty(Пояснения) ? string.Empty : string.Format(" {0}", Пояснения))
                       +
                       (string.IsNullOrEmpty(Адрес.ToString(МестонахождениеИмущества))
                            ? ""
                            : " (" + Адрес.ToString(МестонахождениеИмущества) + ")");
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public override TextBlock  НаименованиеИмуществаДляОтображения
        {
            get
            {
                // A new TextBlock is built on every read. The name block is nested as an inline
                // element, so the explanation and area shown here come from
                // НаименованиеНедвижимогоИмуществаДляОтображения.
                var tb = new TextBlock { Inlines = { НаименованиеНедвижимогоИмуществаДляОтображения } };
                // The address is appended as a separate run in parentheses, or as an empty run
                // when the address text is empty.
                tb.Inlines.Add(new Run(string.IsNullOrEmpty(Адрес.ToString(МестонахождениеИмущества))
                            ? ""
                            : " (" + Адрес.ToString(МестонахождениеИмущества) + ")"));
                        
                return tb;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public virtual TextBlock НаименованиеНедвижимогоИмуществаДляОтображения
        {
            get
            {
                // Joins name, explanation and area with single spaces and trims the ends. The area
                // is included only when it has a value and the flag is not set. It is formatted
                // with one decimal and the кв.м. suffix, so 45 becomes "45.0 кв.м." with the
                // current culture's decimal separator. The text wraps within the block.
                return new TextBlock
                       {
                           Text = (НаименованиеНедвижимогоИмущества + " " + (Пояснения ?? string.Empty) + " " +
                                   (Площадь.HasValue && !НеПредусмотреноУказаниеПлощади
                                        ? Площадь.Value.ToString("#0.0 'кв.м.'").TrimIfNotNull()
                                        : string.Empty))
                                 .TrimIfNotNull(),
                           TextWrapping = TextWrapping.Wrap
                       };
            }
        }

        /// <summary>
        /// Fixed asset category for this class; none of the subclasses below override it.
        /// </summary>
        [Browsable(false)]
        public override ВидАктива ВидАктива
        {
            get
            {
                return
                   ВидАктива.НедвижимоеИмущество;
            }
        }

        /// <summary>
        /// Not stored; returns only the raw name, without explanation, area or address, for printed
        /// output.
        /// </summary>
        [Хранение(false)]
        [Browsable(false)]
        [Печать]
        public string НаименованиеИмуществаБезАдреса
        {
            get
            {
                return НаименованиеНедвижимогоИмущества;
            }
        }

        /// <summary>
        /// Пояснения
        /// </summary>
        [Сноска("Поле, необязательное для заполнения")]
        [DispId(30000)]
        public virtual string Пояснения { get; set; }

        /// <summary>
        /// Для данного вида недвижимого имущества не предусмотрено указание площади
        /// </summary>
        [DispId(501)]
        [RefreshProperties(RefreshProperties.All)]
        [TypeConverter(typeof(БК.Converters.BooleanConverter))]
        [DisplayName("Для данного вида недвижимого имущества не предусмотрено указание площади")]
        [Browsable(false)]
        public bool НеПредусмотреноУказаниеПлощади
        {
            // When true, the area is dropped from the display text, replaced by a fixed sentence
            // in the print output, and its descriptor is removed in GetProperties.
            // RefreshProperties.All makes a property grid re-query descriptors after this changes.
            get { return (bool) GetValue(СвойствоНеПредусмотреноУказаниеПлощади); }
            set { SetValue(СвойствоНеПредусмотреноУказаниеПлощади, value); }
        }

        /// <summary>
        /// Площадь для отображения в печатной справке
        /// </summary>
        [Browsable(false)]
        [Хранение(false)]
        public string ПлощадьДляПечати
        {
            // Print form of the area: the flag wins over any stored value. Otherwise a value is
            // formatted with one decimal place (12 becomes "12.0"), and a null area gives an empty
            // string.
            get
            {
                if (!НеПредусмотреноУказаниеПлощади)
                    return Площадь.HasValue ? string.Format("{0:0.0}", Площадь) : string.Empty;
                else
                    return "Для данного вида недвижимого имущества не предусмотрено указание площади";
            }
        }

        /// <summary>
        /// Наименование
        /// </summary>
        [ReadOnly(true)]
        [Хранение(false)]
        [Browsable(false)]
        public override string Наименование
        {
            // Computed the same way as the display TextBlock text, so the list name and the
            // on-screen name agree. A value passed to the setter goes to the base class and is not
            // read back by this getter.
            get { return (НаименованиеНедвижимогоИмущества + " " + (Пояснения ?? string.Empty) + " " + (Площадь.HasValue && !НеПредусмотреноУказаниеПлощади? Площадь.Value.ToString("#0.0 'кв.м.'").TrimIfNotNull(): string.Empty)).TrimIfNotNull(); }
            set
            {
                base.Наименование = value;
            }
        }

        #endregion ДоменныеСвойства

        #region ЗависимыеСвойства

        /// <summary>
        /// Переопределение механизма отслеживания изменений свойств
        /// </summary>
        /// <param name="e">Аргументы события</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handler runs first, so its own reactions to any property change happen
            // before the name is rewritten.
            base.OnPropertyChanged(e);
            if (ReferenceEquals(e.Property, СвойствоВидНедвижимогоИмущества))
            {
                // Looks up the description attribute for the nominative case on the enum value. If
                // the kind has none, the existing name is left as it is, but the notifications
                // below are still raised.
                var attrNameType =
                    ВидНедвижимогоИмущества.GetCustomAttributes<ОписаниеAttribute>().FirstOrDefault(
                        i => i.Падеж == Падеж.Именительный);

                if (attrNameType != null)
                {
                    // The name is an ordinary auto-property, not a dependency property, so the two
                    // notifications below are what let bound views see the new name and the
                    // derived НаименованиеИмущества.
                    НаименованиеНедвижимогоИмущества = string.Format("{0}", attrNameType.Описание.ToUpLetrString());
                }

                OnPropertyChanged("НаименованиеНедвижимогоИмущества");
                OnPropertyChanged("НаименованиеИмущества");
            }
        }

        #endregion ЗависимыеСвойства

       
        #region IdenedObject

        /// <summary>
        /// Builds the descriptor list from the base class and removes the area descriptor while the
        /// flag is set, so editors built from these descriptors do not offer the area field.
        /// </summary>
        public override IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
        {
            IList<PropertyDescriptor> descriptors = base.GetProperties(attributes);

            if (НеПредусмотреноУказаниеПлощади)
            {
                RemoveDescriptor(descriptors, СвойствоПлощадь.Name);
            }
            return descriptors;
        }

        /// <summary>
        /// Gathers base-class errors first, then the location's own errors when a location is set;
        /// an absent location adds nothing. The combined list is returned as a new array, and the
        /// context is passed unchanged to both calls.
        /// </summary>
        public override System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>[] Validate(
           Context<IDataErrorInfoProvider, System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            var lErrList =
                new List
                    <
                    System.ObjectModel.DataProcessing.Tuple
                        <DataErrorInfoState, string, string, object>>();

            lErrList.AddRange(base.Validate(context));


            if (МестонахождениеИмущества != null)
            {

                lErrList.AddRange(МестонахождениеИмущества.Validate(context));
            }


            return lErrList.ToArray();

        }

        #endregion
    }

    /// <summary>
    /// Дача
    /// </summary>
    [Description("Дача")]
    internal class Дача : НедвижимоеИмущество
    {
        /// <summary>
        /// Вид недвижимого имущества
        /// </summary>
        [Печать(false)]
        [ReadOnly(true)]
        [Хранение]
        [Browsable(false)]
        public override ВидНедвижимогоИмущества ВидНедвижимогоИмущества
        {
            // The kind is fixed to Дача. Assigning it throws NotSupportedException, so code that
            // sets the kind generically must skip this class.
            get { return ВидНедвижимогоИмущества.Дача; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Re-declared only to carry attributes. The NonBrowableCladrFields flags hide the house,
        /// building and flat fields of the address for a dacha, while storage stays in the base
        /// dependency property.
        /// </summary>
        [XmlElement("МестонахождениеИмущества")]
        [NonBrowableCladrFields(ПоляАдреса.Дом | ПоляАдреса.Корпус | ПоляАдреса.Квартира)]
        [DisplayName("Местонахождение имущества")]
        [DispId(500)]
        public override Адрес МестонахождениеИмущества
        {
            get { return base.МестонахождениеИмущества; }
            set { base.МестонахождениеИмущества = value; }
        }

    }

    /// <summary>
    /// Catch-all in the "residential houses and dachas" category. It fixes its kind, keeps the base
    /// location attributes, and is the base of ДачныйДом and ЖилойДом.
    /// </summary>
    [Description("Иное (в категории \"Жилые дома, дачи\")")]
    internal class ЖилойДомИлиДача : НедвижимоеИмущество
    {
        [Печать(false)]
        [Хранение]
        [ReadOnly(true)]
        [Browsable(false)]
        public override ВидНедвижимогоИмущества ВидНедвижимогоИмущества
        {
            get { return ВидНедвижимогоИмущества.ЖилойДомИлиДача; }
            set { throw new NotSupportedException(); }
        }
    }

    [Description("Дачный дом")]
    internal class ДачныйДом : ЖилойДомИлиДача
    {

        /// <summary>
        /// Вид недвижимого имущества
        /// </summary>
        [Печать(false)]
        [Хранение]
        [ReadOnly(true)]
        [Browsable(false)]
        public override ВидНедвижимогоИмущества ВидНедвижимогоИмущества
        {
            // Replaces the parent's fixed kind with ДачныйДом; setting it still throws.
            get { return ВидНедвижимогоИмущества.ДачныйДом; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// As in Дача, hides the house, building and flat fields of the address.
        /// </summary>
        [XmlElement("МестонахождениеИмущества")]
        [NonBrowableCladrFields(ПоляАдреса.Дом | ПоляАдреса.Корпус | ПоляАдреса.Квартира)]
        [DisplayName("Местонахождение имущества")]
        [DispId(500)]
        public override Адрес МестонахождениеИмущества
        {
            get { return base.МестонахождениеИмущества; }
            set { base.МестонахождениеИмущества = value; }
        }

    }

    [Description("Жилой дом")]
    internal class ЖилойДом : ЖилойДомИлиДача
    {
        /// <summary>
        /// A residential house hides only the flat field, so the house and building numbers stay
        /// editable.
        /// </summary>
        [XmlElement("МестонахождениеИмущества")]
        [NonBrowableCladrFields(ПоляАдреса.Квартира)]
        [DisplayName("Местонахождение имущества")]
        [DispId(500)]
        public override Адрес МестонахождениеИмущества
        {
            get { return base.МестонахождениеИмущества; }
            set { base.МестонахождениеИмущества = value; }
        }


        /// <summary>
        /// Вид недвижимого имущества
        /// </summary>
        [Печать(false)]
        [Хранение]
        [ReadOnly(true)]
        [Browsable(false)]
        public override ВидНедвижимогоИмущества ВидНедвижимогоИмущества
        {
            // Fixed kind ЖилойДом; the setter throws, as in the other subclasses.
            get { return ВидНедвижимогоИмущества.ЖилойДом; }
            set { throw new NotSupportedException(); }
        }

    }
}
