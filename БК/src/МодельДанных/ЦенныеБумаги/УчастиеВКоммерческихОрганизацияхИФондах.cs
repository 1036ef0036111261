/*
 * Models a holding in a КоммерческаяОрганизация as an Актив dependency object, with share fields
 * and a ДоляУчастия figure, and builds printable text from them. When the organization is
 * replaced, OnPropertyChanged caches its property descriptors and moves the PropertyChanged
 * subscription to the new instance. GetProperties then merges four of those cached descriptors
 * into this object's list, and GetPropertyOwner sends edits on them to the organization.
 * ОбщаяСтоимость is recomputed whenever the share count, nominal price, ДоляУчастия or the
 * organization's joint-stock flag changes. A small descriptor filter at the end runs
 * UpdateСноскаName over every descriptor it receives.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using log4net;
using БК.МодельДанных.Счета;
using БК.МодельДанных.Управление;
using БК.МодельДанных.Имущество;
using System.Text;
using System.Xml.Serialization;
using БК.МодельДанных.Расходы;

namespace БК.МодельДанных.ЦенныеБумаги
{
    using System.ObjectModel.DataProcessing;

    /// <summary>
    /// Участие в коммерческих организациях и фондах
    /// </summary>
    [Description("Участие в коммерческих организациях и фондах")]
    [XmlElementTypeSelector(typeof(УчастиеВКоммерческихОрганизацияхИФондах), "УчастиеВКоммерческихОрганизацияхИФондах[@Фильтр=\"ФильтрОбработкиУчастияВКоммерческихОрганизацияхИФондахКакРасход\"]", typeof(ФильтрОбработкиСвойстваКредиторИлиДолжник))]
    public sealed class УчастиеВКоммерческихОрганизацияхИФондах : Актив
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(УчастиеВКоммерческихОрганизацияхИФондах).Name);

        /// <summary>
        /// Имущество
        /// </summary>
        private static readonly DependencyProperty СвойствоКоммерческаяОрганизация =
            DependencyProperty.Register("КоммерческаяОрганизация", typeof(КоммерческаяОрганизация), typeof(УчастиеВКоммерческихОрганизацияхИФондах));

        [XmlElementTypeSelector(typeof(КоммерческаяОрганизация), "Атрибут[(@Имя=\"ОрганизационноПравоваяФорма\")]", new Type[] { })]
        [DisplayName("Коммерческая организация")]
        [Browsable(false)]
        public КоммерческаяОрганизация КоммерческаяОрганизация
        {
            get { return (КоммерческаяОрганизация)GetValue(СвойствоКоммерческаяОрганизация); }
            set { SetValue(СвойствоКоммерческаяОрганизация, value); }
        }


        private static readonly DependencyProperty СвойствоДоляУчастия =
            DependencyProperty.Register("ДоляУчастия", typeof(decimal?), typeof(УчастиеВКоммерческихОрганизацияхИФондах));

        [DispId(100)]
        [DisplayName("Доля участия (%)")]
        public decimal? ДоляУчастия
        {
            get { return (decimal?)GetValue(СвойствоДоляУчастия); }
            set { SetValue(СвойствоДоляУчастия, value); }
        }

        /// <summary>
        /// Вид акции
        /// </summary>
        private static readonly DependencyProperty СвойствоВидАкции =
            DependencyProperty.Register("ВидАкции", typeof(string), typeof(УчастиеВКоммерческихОрганизацияхИФондах), new PropertyMetadata("Простая акция"));

        [DispId(99)]
        [Классификатор("ВидАкции")]
        [DisplayName("Вид акции")]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public string ВидАкции
        {
            get { return (string)GetValue(СвойствоВидАкции); }
            set { SetValue(СвойствоВидАкции, value); }
        }

        /// <summary>
        /// Номинальная стоимость акции
        /// </summary>
        private static readonly DependencyProperty СвойствоНоминальнаяСтоимостьАкции =
            DependencyProperty.Register("НоминальнаяСтоимостьАкции", typeof(decimal?), typeof(УчастиеВКоммерческихОрганизацияхИФондах));

        [DispId(100)]
        [DisplayName("Номинальная стоимость акции (руб.)")]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public decimal? НоминальнаяСтоимостьАкции
        {
            get { return (decimal?)GetValue(СвойствоНоминальнаяСтоимостьАкции); }
            set { SetValue(СвойствоНоминальнаяСтоимостьАкции, value); }
        }

        /// <summary>
        /// Количество акций
        /// </summary>
        private static readonly DependencyProperty СвойствоКоличествоАкций =
            DependencyProperty.Register("КоличествоАкций", typeof(decimal?), typeof(УчастиеВКоммерческихОрганизацияхИФондах));

        [DispId(101)]
        [DisplayName("Количество акций")]
        public decimal? КоличествоАкций
        {
            get { return (decimal?)GetValue(СвойствоКоличествоАкций); }
            set { SetValue(СвойствоКоличествоАкций, value); }
        }

        /// <summary>
        /// Общая стоимость
        /// </summary>
        internal static readonly DependencyProperty СвойствоОбщаяСтоимость =
            DependencyProperty.Register("ОбщаяСтоимость", typeof(decimal?), typeof(УчастиеВКоммерческихОрганизацияхИФондах));

        [DispId(102)]
        [DisplayName("Общая стоимость")]
        public decimal? ОбщаяСтоимость
        {
            get { return (decimal?)GetValue(СвойствоОбщаяСтоимость); }
            set { SetValue(СвойствоОбщаяСтоимость, value); }
        }

        /// <summary>
        /// Picks the Russian plural form from the last two digits. 11 to 20 always give "акций".
        /// Otherwise the last digit decides: 1 gives "акция", 2 to 4 give "акции", and 0 or 5 to 9
        /// give "акций". For example, 21 leaves 21 % 100 = 21, outside 11..20, and 21 % 10 = 1, so
        /// the result is "21 акция". 112 leaves 12, so it is "112 акций".
        /// </summary>
        private string КоличествоАкцийДляПечати
        {
            get
            {
                var простоеВыражение = "";
                if (!КоличествоАкций.HasValue) return "(Количество акций не указано)";
                // The int casts drop fractions, so 2.5 counts as 2. A negative count gives a
                // negative remainder that matches no case, which leaves the word empty.
                if ((int)(КоличествоАкций.Value % 100) > 10 && (int)(КоличествоАкций.Value % 100) <= 20) простоеВыражение = "акций";
                else
                    switch ((int)(КоличествоАкций.Value % 10))
                    {
                        case 0: case 5: case 6: case 7: case 8: case 9: простоеВыражение = "акций"; break;
                        case 1: простоеВыражение = "акция"; break;
                        case 2: case 3: case 4: простоеВыражение = "акции"; break;
                    }
                // The decimal is printed with its stored scale and the current culture, so a value
                // entered as 5.00 prints as "5.00 акций".
                return string.Format("{0} {1}", КоличествоАкций, простоеВыражение);
            }
        }
        #region


        /// <summary>
        /// Доля участия
        /// </summary>
        [Хранение(false)]
        [Browsable(false)]
        public string ДоляУчастияДляПечати
        {
            // Joint-stock organizations get a share sentence. Every other case, including a null
            // organization or form, falls back to ДоляУчастия plus "%", and a null ДоляУчастия
            // yields just "%".
            get
            {
                string предложение;
                if (КоммерческаяОрганизация != null &&
                    КоммерческаяОрганизация.ОрганизационноПравоваяФорма != null && КоммерческаяОрганизация.АкционерноеОбщество)
                {
                    if (!КоличествоАкций.HasValue) return "(Не указано количество акций)";
                    var простоеВыражение = "";
                    // The count is already known to be non-null here, so the ?? 0 fallbacks never
                    // take effect. The word choice follows the same rules as
                    // КоличествоАкцийДляПечати.
                    if ((int)((КоличествоАкций ?? 0) % 100) > 10 && (int)((КоличествоАкций ?? 0) % 100) <= 20) простоеВыражение = "акций";
                    else
                        switch ((int)((КоличествоАкций ?? 0) % 10))
                        {
                            case 0: case 5: case 6: case 7: case 8: case 9: простоеВыражение = "акций"; break;
                            case 1: простоеВыражение = "акция"; break;
                            case 2: case 3: case 4: простоеВыражение = "акции"; break;
                        }

                    var долиУчастия = "";
                    // A zero or missing capital is caught first, so the division below never
                    // divides by zero.
                    if (!КоммерческаяОрганизация.УставнойКапитал.HasValue || КоммерческаяОрганизация.УставнойКапитал == 0)
                        долиУчастия = "(Не указан уставной капитал)";
                    else
                    {
                        // The percentage is count × nominal × 100 / capital. For example, 100
                        // shares at 10 with capital 5000 give 1000 × 100 / 5000 = 20, so the text
                        // is "20 %". A null nominal makes the lifted product null, which formats
                        // as empty, and the text becomes just " %".
                        долиУчастия = string.Format("{0}", (КоличествоАкций * НоминальнаяСтоимостьАкции) * 100 / КоммерческаяОрганизация.УставнойКапитал.Value);
                        // Cuts long decimal quotients to 17 characters before the percent sign is
                        // added.
                        if (долиУчастия.Length > 17) долиУчастия = долиУчастия.Substring(0, 17);
                        долиУчастия += " %";
                    }
                    // With a nominal price, the percentage goes on its own first line, followed by
                    // count, price and total. Without one, the percentage is left out entirely.
                    // The currency format's "р." is removed because the template adds "руб."
                    // itself.
                    if (НоминальнаяСтоимостьАкции.HasValue)
                        предложение = string.Format("{4}\n{0} {1} по {2} руб. на сумму {3} руб.", КоличествоАкций, простоеВыражение,
                            НоминальнаяСтоимостьАкции.Value.ToString("C").Replace("р.", string.Empty),
                            (ОбщаяСтоимость.HasValue) ? ОбщаяСтоимость.Value.ToString("C").Replace("р.", string.Empty) : "(не указана общая стоимость)", долиУчастия);
                    else предложение = string.Format("{0} {1} на сумму {2} руб.", КоличествоАкций, простоеВыражение,
                                                                (ОбщаяСтоимость.HasValue) ? ОбщаяСтоимость.Value.ToString("C").Replace("р.", string.Empty) : "(не указана общая стоимость)");

                }
                else предложение = ДоляУчастия + "%";
                return предложение;

            }
        }
        public static readonly DependencyProperty СвойствоОснованиеУчастия =
            DependencyProperty.Register("ОснованиеУчастия", typeof(string), typeof(УчастиеВКоммерческихОрганизацияхИФондах));

        [DispId(102)]
        [DisplayName("Основание участия")]
        public string ОснованиеУчастия
        {
            get { return (string)GetValue(СвойствоОснованиеУчастия); }
            set { SetValue(СвойствоОснованиеУчастия, value); }
        }

        #endregion

        /// <summary>
        /// Composes the display name in this order: organization name and form, then a
        /// parenthesised part, then a period. The parenthesised part holds the address and capital,
        /// joined by ", ", with empty parts dropped and omitted when both are empty. Joint-stock
        /// holdings then add type, count and price, and the rest add ДоляУчастия. The value is
        /// computed only and is not stored.
        /// </summary>
        [Browsable(false)]
        [Хранение(false)]
        [ReadOnly(true)]
        public override string Наименование
        {
            get
            {
                // Reads the organization without a null check, so it depends on the instance the
                // constructor assigns.
                StringBuilder наименование = new StringBuilder(КоммерческаяОрганизация.НаименованиеИОрганизационноПравоваяФормаДляПечати.TrimIfNotNull());
                const string separator = ", ";
                string sufix = String.Join(separator,
                    new[] { Адрес.ToString(КоммерческаяОрганизация.ЮридическийАдрес).TrimIfNotNull(),
                КоммерческаяОрганизация.УставнойКапитал.HasValue ? String.Format("Уставной капитал: {0}", КоммерческаяОрганизация.УставнойКапитал.Value.ToString("### ### ###\u00A0##0.00 'руб.'").TrimIfNotNull()) : String.Empty
                }.Where(i => !String.IsNullOrEmpty(i)).ToArray()).TrimIfNotNull();

                if (!String.IsNullOrEmpty(sufix))
                {
                    наименование.Append(" (" + sufix + ")");
                }
                наименование.Append(".");
                if (КоммерческаяОрганизация.АкционерноеОбщество)
                {
                    наименование = наименование.AppendFormat(" Вид акции: {0}.", ВидАкции);
                    наименование.AppendFormat(" {0}", КоличествоАкцийДляПечати);
                    // With a nominal price, the text ends " по X руб." with no closing period.
                    // Without one, it ends with ".".
                    наименование.AppendFormat("{0}", НоминальнаяСтоимостьАкции.HasValue ? String.Format(" по {0}", НоминальнаяСтоимостьАкции.Value.ToString("### ### ###\u00A0##0.00 'руб.'").TrimIfNotNull()) : ".");

                }
                else
                {
                    наименование.AppendFormat(" Доля участия: {0}", ДоляУчастия + "%");
                }


                return наименование.ToString();
            }
            set
            {
                // The name is derived, so assignment is rejected.
                throw new NotSupportedException();
            }

        }

        [XmlIgnore]
        [Browsable(false)]
        public override TextBlock НаименованиеДляОтображения
        {
            get
            {
                // Builds a new wrapping TextBlock on every read, so each caller gets its own
                // element. Like any WPF element, it must be created on an STA thread.
                return new TextBlock() { TextWrapping = TextWrapping.Wrap, Text = this.Наименование };
            }
        }
        [Browsable(false)]
        public override ВидАктива ВидАктива
        {
            get { return ВидАктива.УчастиеВКоммерческихОрганизацияхИФондах; }
        }

        /// <summary>
        /// The organization is assigned before its form is set. The assignment runs
        /// OnPropertyChanged, which fills NestedProperties and attaches the change handler, so the
        /// later form change can already be observed.
        /// </summary>
        public УчастиеВКоммерческихОрганизацияхИФондах()
        {
            КоммерческаяОрганизация = new КоммерческаяОрганизация();
            КоммерческаяОрганизация.ОрганизационноПравоваяФорма = "ОАО";
        }

        /// <summary>
        /// The filter type is instantiated through Activator and needs a public parameterless
        /// constructor. A null filter leaves FilterObject untouched.
        /// </summary>
        public УчастиеВКоммерческихОрганизацияхИФондах(Type filter)
            : this()
        {
            if (filter != null)
            {
                FilterObject = Activator.CreateInstance(filter);
            }
        }

        /// <summary>
        /// Descriptors of the current organization. They are refreshed only when a different
        /// organization instance is assigned.
        /// </summary>
        private IList<System.ComponentModel.PropertyDescriptor> NestedProperties;
        /// <summary>
        /// The last joint-stock flag seen from the organization. It lets the handler below
        /// recompute the total only when the flag actually flips. It starts false.
        /// </summary>
        private bool АкционерноеОбщество;

        /// <summary>
        /// Appends the organization's name, form, address and capital descriptors after this
        /// object's own. It then hides ДоляУчастия for joint-stock organizations, and hides the
        /// three share fields for all others. NestedProperties must already be filled, which the
        /// constructor ensures.
        /// </summary>
        public override IList<System.ComponentModel.PropertyDescriptor> GetProperties(Attribute[] attributes)
        {
            var baseProperties = base.GetProperties(attributes);
            baseProperties.AddRange(NestedProperties.Where(i => i.Name == СубъектПрава.СвойствоИмя.Name
                || i.Name == ЮридическоеЛицо.СвойствоОрганизационноПравоваяФорма.Name
                || i.Name == ЮридическоеЛицо.СвойствоЮридическийАдрес.Name
                || i.Name == КоммерческаяОрганизация.СвойствоУставнойКапитал.Name));

            if (КоммерческаяОрганизация != null && КоммерческаяОрганизация.ОрганизационноПравоваяФорма != null && КоммерческаяОрганизация.АкционерноеОбщество)
                baseProperties.RemoveDescriptor(УчастиеВКоммерческихОрганизацияхИФондах.СвойствоДоляУчастия.Name);

            else
            {
                baseProperties.RemoveDescriptor(УчастиеВКоммерческихОрганизацияхИФондах.СвойствоКоличествоАкций.Name);
                baseProperties.RemoveDescriptor(УчастиеВКоммерческихОрганизацияхИФондах.СвойствоНоминальнаяСтоимостьАкции.Name);
                baseProperties.RemoveDescriptor(УчастиеВКоммерческихОрганизацияхИФондах.СвойствоВидАкции.Name);

            }
            return baseProperties;
        }

        protected override object GetPropertyOwner(System.ComponentModel.PropertyDescriptor pd)
        {
            // Descriptors from the cached organization list are owned by the organization, so
            // grids write those values to it rather than to this object.
            if (NestedProperties != null && NestedProperties.IndexOf(pd) != -1)
            {
                return КоммерческаяОрганизация;
            }
            return base.GetPropertyOwner(pd);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (object.ReferenceEquals(e.Property, СвойствоКоммерческаяОрганизация))
            {
                if (!object.ReferenceEquals(e.NewValue, e.OldValue))
                {
                    // Recaches the descriptors from the new value. The subscription then moves
                    // from the old instance to the new one, so form changes on a replaced
                    // organization stop reaching this object.
                    NestedProperties = TypeDescriptor.GetProperties(e.NewValue).Cast<System.ComponentModel.PropertyDescriptor>().ToList();

                    if (e.OldValue is System.ComponentModel.INotifyPropertyChanged)
                        ((System.ComponentModel.INotifyPropertyChanged)e.OldValue).PropertyChanged -= OnPropertyChanged;
                    if (e.NewValue is System.ComponentModel.INotifyPropertyChanged)
                        ((System.ComponentModel.INotifyPropertyChanged)e.NewValue).PropertyChanged += OnPropertyChanged;
                    OnPropertyChanged("ДоляУчастияДляПечати");
                }
            }
            else if (object.ReferenceEquals(e.Property, СвойствоКоличествоАкций) || object.ReferenceEquals(e.Property, СвойствоНоминальнаяСтоимостьАкции))
            {
                // A null count or nominal counts as zero, so 100 shares with no nominal give 0 and
                // not null. Setting ОбщаяСтоимость re-enters this method, but that property
                // matches no branch, so it does not loop.
                ОбщаяСтоимость = (КоличествоАкций ?? 0) * (НоминальнаяСтоимостьАкции ?? 0);
                OnPropertyChanged("ДоляУчастияДляПечати");
            }
            else if (object.ReferenceEquals(e.Property, СвойствоДоляУчастия))
            {
                // The total is share percentage × capital / 100, for example 25 × 4000 / 100 =
                // 1000. A null capital makes the lifted result null. This branch and the one above
                // both run regardless of the joint-stock flag, so the last edited field sets the
                // total.
                ОбщаяСтоимость = ((ДоляУчастия ?? 0) * КоммерческаяОрганизация.УставнойКапитал) / 100;
                OnPropertyChanged("ДоляУчастияДляПечати");
            }
        }

        private void OnPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to form changes on the current organization. It re-raises that change
            // under this object's name and refreshes the print text.
            if (Object.ReferenceEquals(sender, КоммерческаяОрганизация)
                && e.PropertyName == ЮридическоеЛицо.СвойствоОрганизационноПравоваяФорма.Name)
            {
                OnPropertyChanged(ЮридическоеЛицо.СвойствоОрганизационноПравоваяФорма.Name);
                if (АкционерноеОбщество != КоммерческаяОрганизация.АкционерноеОбщество)
                {
                    АкционерноеОбщество = КоммерческаяОрганизация.АкционерноеОбщество;
                    // After a flip, the total is rebuilt with the formula for the new kind: count
                    // × nominal for joint-stock, or share × capital / 100 otherwise.
                    if (АкционерноеОбщество)
                        ОбщаяСтоимость = (КоличествоАкций ?? 0) * (НоминальнаяСтоимостьАкции ?? 0);
                    else
                        ОбщаяСтоимость = ((ДоляУчастия ?? 0) * КоммерческаяОрганизация.УставнойКапитал) / 100;
                }
                OnPropertyChanged("ДоляУчастияДляПечати");
            }
        }

        protected override void OnPropertyChanged(object sender, string propertyName)
        {
            base.OnPropertyChanged(sender, propertyName);
        }

        /// <summary>
        /// Combines this asset's errors with the nested organization's, so faults in organization
        /// fields surface here. A null organization contributes nothing.
        /// </summary>
        public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            List<Tuple<DataErrorInfoState, string, string, object>> ошибки = new List<Tuple<DataErrorInfoState, string, string, object>>();
            ошибки.AddRange(base.Validate(context));
            if (КоммерческаяОрганизация != null)
                ошибки.AddRange(КоммерческаяОрганизация.Validate(context));
            return ошибки.ToArray();
        }
        public override string getFrendlyName()
        {
            // Appends the computed Наименование in parentheses, so it inherits that property's
            // reliance on a non-null organization.
            return String.Format("{0} ({1})", base.getFrendlyName(), Наименование);


        }

    }

    /// <summary>
    /// Descriptor filter that runs SerializableObject.UpdateСноскаName with an empty value for each
    /// descriptor name. It returns the same list instance it received.
    /// </summary>
    class ФильтрСброситьВсеСноски : IDecriptorFilter
    {
        #region Implementation of IDecriptorFilter

        public IList<System.ComponentModel.PropertyDescriptor> GetProperties(IList<System.ComponentModel.PropertyDescriptor> source, Attribute[] attributes, object component)
        {
            for (int j = 0; j < source.Count; j++)
            {
                SerializableObject.UpdateСноскаName(source, source[j].Name, "");
            }
            return source;
        }

        #endregion

    }
}
