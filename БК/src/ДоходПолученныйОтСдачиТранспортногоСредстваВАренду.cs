/*
 * Models income from renting out a vehicle, with the vehicle's name, brand, model, year and kind
 * as editable fields; all but the name are dependency properties registered here. Read-only
 * properties combine these into a printable name-and-brand line and then a full property name with
 * the year. GetProperties reshapes the property-grid descriptor list by vehicle kind, and because
 * the kind carries RefreshProperties.All, a change of kind makes the grid query again. Validate
 * collects the year error, then base errors, then the income check, then the owned property's
 * errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК
{
    using System.ObjectModel.DataProcessing;

    [Description("Доход, полученный от сдачи транспортного средства в аренду")]
    [XmlRoot("Доход")]
    class ДоходПолученныйОтСдачиТранспортногоСредстваВАренду
        : ДоходПолученныйОтСдачиИмуществаВАренду
    {
        /// <summary>
        /// Наименование транспортного средства
        /// </summary>
        [DisplayName("Наименование транспортного средства")]
        public string НаименованиеТранспортногоСредства { get; set; }

        [Browsable(false)]
        [DisplayName("Наименование и марка транспортного средства")]
        [Хранение(false)]
        [Код("марка")]
        public string НаименованиеИМаркаТранспортногоСредстваДляПечати
        {
            get
            {
                // There are four cases, depending on which of name and model are non-empty. Name
                // "Прицеп", brand "A" and model "B" give "Прицеп A B"; without a model the result
                // is "Прицеп A". The brand is not checked, so a null brand leaves a trailing
                // space.
                if (!string.IsNullOrEmpty(НаименованиеТранспортногоСредства))
                {
                    if (!string.IsNullOrEmpty(МодельТранспортногоСредства))
                    {
                        return string.Format("{0} {1} {2}", НаименованиеТранспортногоСредства, МаркаТранспортногоСредства, МодельТранспортногоСредства);
                    }
                    else
                    {
                        return string.Format("{0} {1}", НаименованиеТранспортногоСредства, МаркаТранспортногоСредства);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(МодельТранспортногоСредства))
                    {
                        // The placeholders are swapped so the brand still precedes the model:
                        // brand "A" and model "B" give "A B".
                        return string.Format("{1} {0}", МодельТранспортногоСредства, МаркаТранспортногоСредства);
                    }
                    else
                    {
                        // With neither name nor model, only the brand is returned, and it may be
                        // null.
                        return МаркаТранспортногоСредства;
                    }
                }
            }
        }
        /// <summary>
        /// Empty metadata gives a null default, so the model is unset on a new record.
        /// </summary>
        private static DependencyProperty СвойствоМодельТранспортногоСредства =
            DependencyProperty.Register(
                "МодельТранспортногоСредства",
                typeof(string),
                                typeof(ДоходПолученныйОтСдачиТранспортногоСредстваВАренду),
                                new PropertyMetadata());
        /// <summary>
        /// Модель транспортного средства
        /// </summary>
        [Код("марка")]
        [DisplayName("Модель транспортного средства")]
        [DispId(52)]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public string МодельТранспортногоСредства
        {
            get { return (string)GetValue(СвойствоМодельТранспортногоСредства); }
            set { SetValue(СвойствоМодельТранспортногоСредства, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default is null. GetProperties uses this field's
        /// Name to locate the brand descriptor.
        /// </summary>
        private static DependencyProperty СвойствоМаркаТранспортногоСредства =
            DependencyProperty.Register(
                "МаркаТранспортногоСредства",
                typeof(string),
                                typeof(ДоходПолученныйОтСдачиТранспортногоСредстваВАренду));


        /// <summary>
        /// Марка транспортного средства
        /// </summary>
        [Код("марка")]
        [DisplayName("Марка транспортного средства")]
        [DispId(51)]
        [Классификатор("МаркаТранспортногоСредства")]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public string МаркаТранспортногоСредства
        {
            get { return (string)GetValue(СвойствоМаркаТранспортногоСредства); }
            set { SetValue(СвойствоМаркаТранспортногоСредства, value); }
        }

        /// <summary>
        /// Nullable year with a null default; both the name builder and validation treat null as no
        /// year given.
        /// </summary>
        private static DependencyProperty СвойствоГодВыпуска =
            DependencyProperty.Register(
                "ГодВыпуска",
                typeof(uint?),
                typeof(ДоходПолученныйОтСдачиТранспортногоСредстваВАренду), new PropertyMetadata());

        /// <summary>
        /// Год выпуска транспортного средства
        /// </summary>
        [Классификатор("ГодИзготовления")]
        [Код("год")]
        [DisplayName("Год изготовления")]
        [DispId(53)]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public uint? ГодВыпуска
        {
            get { return (uint?)GetValue(СвойствоГодВыпуска); }
            set { SetValue(СвойствоГодВыпуска, value); }
        }

        [Browsable(false)]
        [Код("категория")]
        [ReadOnly(true)]
        public override string КатегорияДохода
        {
            get
            {
                return string.Format("Доход, полученный от сдачи транспортного средства в аренду");
            }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Defaults to passenger car, so a new record gets the car layout from GetProperties.
        /// </summary>
        private static DependencyProperty СвойствоВидТранспортногоСредства
            = DependencyProperty.Register(
                "ВидТранспортногоСредства",
                typeof(ВидТранспортногоСредства),
                                typeof(ДоходПолученныйОтСдачиТранспортногоСредстваВАренду),
                                new PropertyMetadata(ВидТранспортногоСредства.ЛегковойАвтомобиль));

        /// <summary>
        /// Вид транспортного средства
        /// </summary>
        [XmlPriority(0)]
        [DisplayName("Вид транспортного средства")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual ВидТранспортногоСредства ВидТранспортногоСредства
        {
            // RefreshProperties.All on this property makes the property grid re-read all
            // descriptors after a change, so GetProperties runs again and hides or shows the name
            // field.
            get { return (ВидТранспортногоСредства)GetValue(СвойствоВидТранспортногоСредства); }
            set { SetValue(СвойствоВидТранспортногоСредства, value); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public override Inline КатегорияДоходаДляОтображения
        {
            get
            {
                return new Span()
                {
                    Inlines =
                        {
                            new Run("Доход, полученный от "),
                            new Bold(new Run("сдачи транспортного средства в аренду"))
                        }
                };
            }
        }

        [Browsable(false)]
        [Код("иной")]
         [ReadOnly(true)]        
        public override ВидИногоДохода ВидИногоДохода
        {
            get { return ВидИногоДохода.ДоходПолученныйОтСдачиТранспортногоСредстваВАренду; }
        }

        [Browsable(false)]
        [XmlIgnore]
        [ReadOnly(true)]
        public override string НаименованиеИмущества
        {
            get
            {
                // The year suffix is added only when a year is set: "A B" with year 2010 becomes
                // "A B, 2010 г.".
                if (ГодВыпуска == null)
                {
                    return НаименованиеИМаркаТранспортногоСредстваДляПечати;
                }
                return string.Format("{0}, {1} г.", НаименованиеИМаркаТранспортногоСредстваДляПечати, ГодВыпуска);
            }
            set { throw new NotSupportedException(); }
        }

        public override IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
        {
            // Starts from the base descriptor list and edits it in place before returning it.
            IList<PropertyDescriptor> list = base.GetProperties(attributes);
            if (ВидТранспортногоСредства == ВидТранспортногоСредства.ГрузовойАвтомобиль)
            {
                // Trucks and cars drop the free-text name field and point the brand lookup at the
                // truck or car classifier. Any other kind keeps the name field and sets an empty
                // classifier name.
                RemoveDescriptor(list, "НаименованиеТранспортногоСредства");
                UpdateClassifierName(list, СвойствоМаркаТранспортногоСредства.Name, "МаркаГрузовиков");
            }
            else if (ВидТранспортногоСредства == ВидТранспортногоСредства.ЛегковойАвтомобиль)
            {
                RemoveDescriptor(list, "НаименованиеТранспортногоСредства");
                UpdateClassifierName(list, СвойствоМаркаТранспортногоСредства.Name, "МаркаТранспортногоСредства");
            }
            else
            {
                // Uses the literal property name, which matches
                // СвойствоМаркаТранспортногоСредства.Name.
                UpdateClassifierName(list, "МаркаТранспортногоСредства", string.Empty);
            }
            return list;
        }

        public ДоходПолученныйОтСдачиТранспортногоСредстваВАренду()
        {
        }
        public ДоходПолученныйОтСдачиТранспортногоСредстваВАренду(Type filter)
            : base(filter)
        {            
        }
        public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider,Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            var результат = new List<Tuple<DataErrorInfoState, string, string, object>>();
            // Lifted comparisons with null are false, so a missing year passes. A year of 1869 or
            // any year after the current one fails, and the current year is read at each
            // validation.
            if (ГодВыпуска < 1870 || ГодВыпуска > DateTime.Today.Year)
            {
                результат.Add(Tuple.Create(DataErrorInfoState.Error, "Недопустимое значение", "ГодВыпуска", (object)this));
            }

            // Base errors follow the year error, so the year error always comes first in the
            // result.
            результат.AddRange(base.Validate(context));

            // Zero or negative income is reported as an error against ВеличинаДохода.
            if (this.ВеличинаДохода <= 0)
            {
                результат.Add(Tuple.Create(DataErrorInfoState.Error, "Недопустимое значение", "ВеличинаДохода", (object)this));
            }

            // The owned property object is validated only when it is a SerializableObject; null or
            // other types add no errors.
            var собственность = Собственность as SerializableObject;
            if (собственность != null)
            {
                результат.AddRange(собственность.Validate(context));
            }

            // A new array is returned on each call.
            return результат.ToArray();
        }
    }
}
