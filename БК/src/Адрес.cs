/*
 * Defines the address model and a binding converter that turns any ИнтерфейсАдреса into it. Адрес
 * keeps eleven text parts, plus a descriptor, a stored hash and validity flags, as WPF dependency
 * properties. It caches its display text and drops the cache on any property change. Comparison
 * trims each text part and ignores case. Validation starts an address check through
 * Cladr.CladrBrowser and reports a bad address later through the context callback, not through its
 * return value. The converter passes existing Адрес objects through unchanged and copies other
 * ИнтерфейсАдреса implementations into a new Адрес.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using CladrBrowser;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК
{
    using System.ObjectModel.DataProcessing;

    public sealed class Адрес : SerializableObject, CladrBrowser.ИнтерфейсАдреса, IEquatable<Адрес>
    {
        /// <summary>
        /// Shared by all instances, and not readonly, so any code can reassign it; the alpha byte
        /// of 0xFF makes it fully opaque.
        /// </summary>
        public static System.Windows.Media.Color InvalidAddressColor = Color.FromArgb(0xFF, 0xFF, 0xFF, 0xC1);

        /// <summary>
        /// Cache for ТекстАдреса. A null value means the text must be rebuilt; OnPropertyChanged
        /// resets it.
        /// </summary>
        private string _text;
        [XmlIgnore]
        public string ТекстАдреса
        {
            get
            {
                // Builds the text only on the first read after a change and stores it, so repeated
                // reads reuse one MakeAddressText result.
                return _text ?? (_text = Cladr.CladrBrowser.MakeAddressText(this));
            }
        }

        [Печать]
        [Хранение(false)]
        public string ДляПечати { get { return ТекстАдреса; } }

        /// <summary>
        /// Every dependency property change clears the cached text, including changes to Invalid,
        /// Checking and HashCode. The next ТекстАдреса read then reflects the current parts.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            _text = null;
            base.OnPropertyChanged(e);
        }

        #region Изменяемые свойства
        /// <summary>Свойство "Страна".</summary> 
        public static readonly DependencyProperty СвойствоСтрана = DependencyProperty.Register("Страна", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Индекс".</summary> 
        public static readonly DependencyProperty СвойствоИндекс = DependencyProperty.Register("Индекс", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Регион".</summary> 
        public static readonly DependencyProperty СвойствоРегион = DependencyProperty.Register("Регион", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Район".</summary> 
        public static readonly DependencyProperty СвойствоРайон = DependencyProperty.Register("Район", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Город".</summary> 
        public static readonly DependencyProperty СвойствоГород = DependencyProperty.Register("Город", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Улица".</summary> 
        public static readonly DependencyProperty СвойствоУлица = DependencyProperty.Register("Улица", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Дом".</summary> 
        public static readonly DependencyProperty СвойствоДом = DependencyProperty.Register("Дом", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Корпус".</summary> 
        public static readonly DependencyProperty СвойствоКорпус = DependencyProperty.Register("Корпус", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Строение".</summary> 
        public static readonly DependencyProperty СвойствоСтроение = DependencyProperty.Register("Строение", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Квартира".</summary> 
        public static readonly DependencyProperty СвойствоКвартира = DependencyProperty.Register("Квартира", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "ДополнительнаяИнформация".</summary> 
        public static readonly DependencyProperty СвойствоДополнительнаяИнформация = DependencyProperty.Register("ДополнительнаяИнформация", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Дескриптор".</summary> 
        public static readonly DependencyProperty СвойствоДескриптор = DependencyProperty.Register("Дескриптор", typeof(string), typeof(Адрес), new FrameworkPropertyMetadata(null));
        /// <summary>Свойство "Invalid".</summary> 
        public static readonly DependencyProperty СвойствоInvalid = DependencyProperty.Register("Invalid", typeof(bool), typeof(Адрес),
            new FrameworkPropertyMetadata((o, args) => { }, (o,value) => {
                // Coercion: a true value stays true only while at least one text part is
                // non-blank. Setting Invalid on an empty address yields false. The
                // property-changed callback above does nothing.
                var адрес = (Адрес)o;
                return (bool)value && !адрес.IsEmpty;
                }));

        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Страна { get { return (string)base.GetValue(СвойствоСтрана); } set { base.SetValue(СвойствоСтрана, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Индекс { get { return (string)base.GetValue(СвойствоИндекс); } set { base.SetValue(СвойствоИндекс, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Регион { get { return (string)base.GetValue(СвойствоРегион); } set { base.SetValue(СвойствоРегион, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Район { get { return (string)base.GetValue(СвойствоРайон); } set { base.SetValue(СвойствоРайон, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Город { get { return (string)GetValue(СвойствоГород); } set { SetValue(СвойствоГород, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Улица { get { return (string)GetValue(СвойствоУлица); } set { SetValue(СвойствоУлица, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Дом { get { return (string)GetValue(СвойствоДом); } set { SetValue(СвойствоДом, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Корпус { get { return (string)GetValue(СвойствоКорпус); } set { SetValue(СвойствоКорпус, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Строение { get { return (string)GetValue(СвойствоСтроение); } set { SetValue(СвойствоСтроение, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string Квартира { get { return (string)GetValue(СвойствоКвартира); } set { SetValue(СвойствоКвартира, value); } }
        [Сноска("Поле, рекомендуемое для заполнения")]
        [Хранение]
        public string ДополнительнаяИнформация { get { return (string)GetValue(СвойствоДополнительнаяИнформация); } set { SetValue(СвойствоДополнительнаяИнформация, value); } }
        /// <summary>
        /// Not marked [Хранение], hidden from property grids and skipped by XML serialization,
        /// unlike the eleven address parts above.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string Дескриптор { get { return (string)GetValue(СвойствоДескриптор); } set { SetValue(СвойствоДескриптор, value); } }
        #endregion

        #region Проверка валидности адреса
        /// <summary>
        /// Null, "" and whitespace-only strings such as "  " all count as empty.
        /// </summary>
        private bool isEmpty(string value)
        {
            return value == null || value.Trim().Length == 0;
        }

        [XmlIgnore]
        public bool IsEmpty
        {
            get
            {
                // True only when all eleven text parts are blank. Дескриптор and HashCode are not
                // checked, so an address with only a descriptor still counts as empty.
                return isEmpty(Страна) &&
              isEmpty(Индекс) &&
              isEmpty(Регион) &&
              isEmpty(Район) &&
              isEmpty(Город) &&
              isEmpty(Улица) &&
              isEmpty(Дом) &&
              isEmpty(Корпус) &&
              isEmpty(Строение) &&
              isEmpty(Квартира) &&
              isEmpty(ДополнительнаяИнформация);
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool Invalid
        {
            get { return (bool)GetValue(СвойствоInvalid); }
            set { SetValue(СвойствоInvalid, value); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool Checking
        {
            get { return (bool)GetValue(СвойствоChecking); }
            set { SetValue(СвойствоChecking, value); }
        }

        public static readonly DependencyProperty СвойствоChecking = DependencyProperty.Register("Checking", typeof(bool), typeof(Адрес));

        /// <summary>
        /// Plain CLR property, not a dependency property, so setting it does not raise
        /// OnPropertyChanged or clear the cached text.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public ИнтерфейсАдреса Link { get; set; }
        #endregion

        [Browsable(false)]
        [Хранение]
        public uint HashCode { get { return (uint)base.GetValue(СвойствоHashCode); } set { base.SetValue(СвойствоHashCode, value); } }
        /// <summary>Свойство "Хэш-код". </summary>
        public static readonly DependencyProperty СвойствоHashCode = DependencyProperty.Register("HashCode", typeof(uint), typeof(Адрес), new FrameworkPropertyMetadata());

        public static string ToString(Адрес source)
        {
            // Static null-tolerant variant: a null address gives null instead of throwing, as
            // calling the instance ToString on null would.
            if (source == null)
            {
                return null;
            }
            else
            {
                return source.ДляПечати;
            }
        }

        public override string ToString()
        {
            return ДляПечати;
        }

        private static bool StrEqu(string x, string y)
        {
            // Null and empty are treated as the same value, so null vs "" is equal. Otherwise the
            // comparison is ordinal and ignores case, so "Москва" equals "МОСКВА".
            if (String.IsNullOrEmpty(x) && String.IsNullOrEmpty(y))
            {
                return true;
            }
            return String.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public static bool Equals(ИнтерфейсАдреса x, ИнтерфейсАдреса y)
        {
            // The same reference, including both null, is equal. Exactly one null is unequal.
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            // Compares all eleven text parts after TrimIfNotNull, using StrEqu. Дескриптор,
            // HashCode, Invalid and Link play no part. So " Тверь" vs "тверь" in Город, with all
            // other parts matching, gives true.
            return
                (StrEqu(x.Страна.TrimIfNotNull(), y.Страна.TrimIfNotNull())) && (StrEqu(x.Индекс.TrimIfNotNull(), y.Индекс.TrimIfNotNull())) && (StrEqu(x.Город.TrimIfNotNull(), y.Город.TrimIfNotNull())) && (StrEqu(x.Дом.TrimIfNotNull(), y.Дом.TrimIfNotNull())) && (StrEqu(x.Квартира.TrimIfNotNull(), y.Квартира.TrimIfNotNull())) && (StrEqu(x.Корпус.TrimIfNotNull(), y.Корпус.TrimIfNotNull())) && (StrEqu(x.Район.TrimIfNotNull(), y.Район.TrimIfNotNull())) && (StrEqu(x.Регион.TrimIfNotNull(), y.Регион.TrimIfNotNull())) && (StrEqu(x.Строение.TrimIfNotNull(), y.Строение.TrimIfNotNull())) && (StrEqu(x.ДополнительнаяИнформация.TrimIfNotNull(), y.ДополнительнаяИнформация.TrimIfNotNull()))
                && (StrEqu(x.Улица.TrimIfNotNull(), y.Улица.TrimIfNotNull()));
        }

        public bool Equals(Адрес other)
        {
            // The casts pick the static two-interface overload rather than calling this method
            // again.
            return Equals((ИнтерфейсАдреса)this, (ИнтерфейсАдреса)other);
        }

        public override Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>[]> context = null)
        {
            // Re-entry guard: while an earlier check is still pending, no new CheckAddress starts,
            // and only the base result is returned.
            if (validating)
            {
                return base.Validate(context);
            }
            validating = true;
            // The callback clears the guard and, if the checked address came back Invalid and the
            // caller supplied a callback, reports one "Неверный адрес" warning for this object.
            // The warning therefore arrives outside the array this method returns.
            Cladr.CladrBrowser.CheckAddress(this, 
                        (адрес) => {
                            validating = false;
                            if (адрес.Invalid && context != null && context.Callback != null)
                            {
                                context.Callback(context.Obj, new[] { Tuple.Create(DataErrorInfoState.Warning, "Неверный адрес", "", (object)this) });
                            }
                        }
                , true, this.Dispatcher);

            // Returned right after CheckAddress is called, so it carries only the base class
            // results.
            return base.Validate(context);
        }

        /// <summary>
        /// Volatile because this method writes it and the CheckAddress callback clears it, possibly
        /// at a different time, so each read must see the latest write.
        /// </summary>
        private volatile bool validating;

        #region Создание объектов класса.

        /// <summary>
        /// The argument must be non-null because its members are read directly. Дескриптор and Link
        /// are not copied.
        /// </summary>
        public static Адрес GetInstance(ИнтерфейсАдреса адрес)
        {
            // Invalid is assigned last in the initializer. By then the text parts are filled, so
            // the coercion on СвойствоInvalid tests the copied address rather than an empty one.
            return new Адрес
            {
                Город = адрес.Город,
                Дом = адрес.Дом,
                Индекс = адрес.Индекс,
                Квартира = адрес.Квартира,
                Корпус = адрес.Корпус,
                Район = адрес.Район,
                Регион = адрес.Регион,
                Страна = адрес.Страна,
                Строение = адрес.Строение,
                Улица = адрес.Улица,
                ДополнительнаяИнформация = адрес.ДополнительнаяИнформация,
                HashCode = адрес.HashCode,
                Invalid = адрес.Invalid
            };
        }

        #endregion

        #region Данные логгера.

        /// <summary>
        /// Данные логгера.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        #endregion
    }

    /// <summary>
    /// Конвертер кладра в регистрационный адрес и обратно.
    /// </summary>
    public class ИнтерфейсАдреса2Регистрация : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Null maps to null. An Адрес is returned as the same instance. Any other ИнтерфейсАдреса
        /// is copied into a new Адрес. Any other value type throws NotSupportedException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Адрес)
            {
                return value;
            }
            var адрес = value as ИнтерфейсАдреса;
            if (адрес != null)
            {
                return Адрес.GetInstance(адрес);
            }
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For an interface target, any implementing value passes through unchanged. For an
            // Адрес target, the same rules as Convert apply. Every other target throws.
            if (targetType == typeof (ИнтерфейсАдреса) && value is ИнтерфейсАдреса)
            {
                return value;
            }
            if (targetType == typeof (Адрес))
            {
                return Convert(value, targetType, parameter, culture);
            }
            throw new NotSupportedException();
        }
    }
}
