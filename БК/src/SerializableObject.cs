/*
 * Forms the base of the data model. Values are held as dependency properties, and every change is
 * raised as PropertyChanged. Editors and bindings receive a per-class cached list of property
 * descriptors, narrowed by FilterObject and the DescriptorFilter event. Descriptors that belong to
 * nested objects are wrapped so that values are read and written on the nested owner. WriteXml
 * writes each property as an Атрибут element in XmlPriority order. Reading looks up descriptors by
 * name for each child element and picks nested classes from a Класс attribute or XPath selectors.
 * Clone first clones the nested owners, then copies the remaining values by round-tripping through
 * ToXml.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using log4net;
using БК.МодельДанных.Управление;

namespace БК
{
    using System.ObjectModel.DataProcessing;

    /// <summary>
    /// Основа модели данных: уведомление об изменениях, описание свойств для редакторов и привязок,
    /// проверка данных и XML-представление пакета.
    /// <para>Объект записывается элементом с именем из [XmlRoot] (иначе — именем класса), каждое свойство —
    /// дочерним элементом &lt;Атрибут Имя="…"&gt; со значением, вложенным объектом или элементами коллекции.</para>
    /// </summary>
    public abstract class SerializableObject : DependencyObject, INotifyPropertyChanged, IXmlSerializable, ICustomTypeDescriptor, ICloneable,
        IDataErrorInfoProvider, ИнтерфейСтатусЗаполненностиОбязательныхПолей, ИнтерфейсКлассифицированныйАдрес
    {
        /// <summary>
        /// Used during XML reading to report elements that were not read and property names that
        /// were not found.
        /// </summary>
        static readonly ILog Logger = LogManager.GetLogger(typeof(SerializableObject).Name);

        /// <summary>
        /// Описатели открытых свойств каждого класса модели
        /// </summary>
        static readonly ConcurrentDictionary<Type, PropertyDescriptor[]> ОписателиКлассов = new ConcurrentDictionary<Type, PropertyDescriptor[]>();

        /// <summary>
        /// Описатели, выданные редакторам и привязкам последними; после изменения свойства по ним решается, изменился ли набор свойств
        /// </summary>
        PropertyDescriptor[] ВыданныеОписатели;

        /// <summary>
        /// Представляет собой метаданные свойства HasError
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register(
            "HasError", typeof(bool), typeof(SerializableObject), new PropertyMetadata(false));

        /// <summary>
        /// Происходит при изменении свойства
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Происходит при выдаче описателей свойств: обработчик может изменить список описателей
        /// </summary>
        public event DecriptorFilterEventHandler DescriptorFilter;

        /// <summary>
        /// Возвращает или задает признак ошибок, найденных последней проверкой
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        /// <summary>
        /// Возвращает или задает фильтр описателей свойств (<see cref="IDecriptorFilter"/>); записывается в XML атрибутом Фильтр
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public object FilterObject { get; set; }

        /// <summary>
        /// Возвращает или задает адрес страницы, на которой вводится объект
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public Uri Root { get; set; }

        #region Уведомление об изменениях

        /// <summary>
        /// Every dependency property change, HasError included, goes through the string overload
        /// with this object as sender, which also triggers the descriptor refresh check.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            OnPropertyChanged(this, e.Property.Name);
        }

        /// <summary>
        /// Сообщает об изменении свойства от имени указанного источника (вложенного объекта или самого объекта)
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, string propertyName)
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(sender, new PropertyChangedEventArgs(propertyName));
            }
            // Descriptors are refreshed only for changes of this object's own properties, and only
            // after GetProperties(null) has handed out a set. Changes reported on behalf of nested
            // objects only raise the event.
            var выданные = ВыданныеОписатели;
            if (выданные != null && ReferenceEquals(sender, this))
            {
                var подготовленные = PrepareDescriptors(выданные, propertyName);
                // PrepareDescriptors returns the same array when the set of properties is
                // unchanged. A new array replaces the cached one, and TypeDescriptor.Refresh makes
                // bound editors ask for descriptors again.
                if (!ReferenceEquals(подготовленные, выданные))
                {
                    ВыданныеОписатели = подготовленные;
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Сообщает об изменении свойства объекта
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(this, propertyName);
        }

        #endregion

        #region Описатели свойств

        /// <summary>
        /// Возвращает описатели открытых свойств объекта, подходящих под атрибуты (null — все свойства).
        /// Наследники добавляют описатели свойств вложенных объектов; их владельца возвращает <see cref="GetPropertyOwner(PropertyDescriptor)"/>
        /// </summary>
        public virtual IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
        {
            // Each requested attribute must Match the descriptor's attribute of the same type. For
            // example, with {Browsable(true)}, a property marked [Browsable(false)] is dropped,
            // while one with no BrowsableAttribute matches the default Yes and is kept.
            return ОписателиКласса(GetType())
                .Where(i => attributes == null || attributes.All(a => a.Match(i.Attributes[a.GetType()])))
                .ToList();
        }

        static PropertyDescriptor[] ОписателиКласса(Type type)
        {
            // Built once per runtime type. Indexers are skipped, and so are properties declared
            // outside SerializableObject's hierarchy, such as DependencyObject's own. Properties
            // hidden with new share one name, and GroupBy keeps a single descriptor for them.
            return ОписателиКлассов.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(i => i.GetIndexParameters().Length == 0 && typeof(SerializableObject).IsAssignableFrom(i.DeclaringType))
                .GroupBy(i => i.Name)
                .Select(i => TypeDescriptor.CreateProperty(t, i.Key, i.First().PropertyType))
                .ToArray());
        }

        /// <summary>
        /// Возвращает объект, свойство которого описывает описатель (для описателей вложенного объекта — вложенный объект)
        /// </summary>
        protected virtual object GetPropertyOwner(PropertyDescriptor pd)
        {
            // The base class owns all of its descriptors. Subclasses that expose a nested object's
            // properties return that nested object for those descriptors.
            return this;
        }

        /// <summary>
        /// Возвращает объект, к которому применяется описатель свойства объекта owner (с учётом вложенных объектов)
        /// </summary>
        public static object GetPropertyOwner(object owner, PropertyDescriptor pd)
        {
            // Non-model owners are returned unchanged.
            var объект = owner as SerializableObject;
            if (объект == null)
            {
                return owner;
            }
            var владелец = объект.GetPropertyOwner(pd);
            var копия = pd as ОписательСвойства;
            // Copies resolve in two steps. This object first names the owner of the copy, and that
            // owner then resolves the wrapped descriptor, which may itself be a copy one level
            // deeper.
            return копия != null ? GetPropertyOwner(владелец, копия.Исходный) : владелец;
        }

        /// <summary>
        /// Изменяет атрибуты класса (например, описание, которое служит заголовком окна редактирования)
        /// </summary>
        protected virtual IList<Attribute> FilterAttributes(IList<Attribute> attributes)
        {
            return attributes;
        }

        /// <summary>
        /// Возвращает описатели после изменения свойства propertyName: новый набор, если изменение меняет состав свойств
        /// (свойство с [RefreshProperties(All)]), иначе прежний
        /// </summary>
        protected virtual PropertyDescriptor[] PrepareDescriptors(PropertyDescriptor[] descriptors, string propertyName)
        {
            // Only a property whose RefreshProperties value is All triggers a rebuild.
            // TypeDescriptor.GetProperties(this) goes back through
            // ICustomTypeDescriptor.GetProperties(null) and always returns a new array, so the
            // caller always refreshes in that case.
            var описатель = descriptors.FirstOrDefault(i => i.Name == propertyName);
            return описатель != null && RefreshPropertiesAttribute.All.Equals(описатель.Attributes[typeof(RefreshPropertiesAttribute)])
                ? TypeDescriptor.GetProperties(this).Cast<PropertyDescriptor>().ToArray()
                : descriptors;
        }

        /// <summary>
        /// Возвращает копию описателя с добавленными (заменёнными) атрибутами
        /// </summary>
        public static PropertyDescriptor UpdateDescriptor(PropertyDescriptor pd, params Attribute[] attributes)
        {
            // The given attributes are appended after the existing ones. The copy keeps pd as its
            // source, so values still pass through pd.
            return CreateDescriptor(pd, pd.Attributes.Cast<Attribute>().Concat(attributes).ToList());
        }

        /// <summary>
        /// Возвращает копию описателя с указанными атрибутами вместо прежних
        /// </summary>
        public static PropertyDescriptor CreateDescriptor(PropertyDescriptor pd, IList<Attribute> attributes)
        {
            // Wrapping a descriptor that is already a copy nests the wrappers, and
            // GetPropertyOwner unwraps them one level at a time.
            return new ОписательСвойства(pd, attributes.ToArray());
        }

        /// <summary>
        /// Удаляет описатели свойства с указанным именем
        /// </summary>
        protected static void RemoveDescriptor(IList<PropertyDescriptor> descriptors, string name)
        {
            descriptors.RemoveDescriptor(name);
        }

        /// <summary>
        /// Меняет классификатор свойства (пустое имя — свойство без классификатора)
        /// </summary>
        protected static void UpdateClassifierName(IList<PropertyDescriptor> descriptors, string property, string classifier)
        {
            // A null or empty classifier only removes the existing КлассификаторAttribute.
            ЗаменитьАтрибут<КлассификаторAttribute>(descriptors, property, string.IsNullOrEmpty(classifier) ? null : new КлассификаторAttribute(classifier));
        }

        /// <summary>
        /// Меняет текст сноски свойства; пустой текст делает поле обязательным для заполнения
        /// </summary>
        public static void UpdateСноскаName(IList<PropertyDescriptor> descriptors, string name, string text = "")
        {
            // With the default empty text, the СноскаAttribute no longer exempts the field from
            // the required-field check in СтатусЗаполненностиОбязательныхПолей.
            ЗаменитьАтрибут<СноскаAttribute>(descriptors, name, new СноскаAttribute(text));
        }

        /// <summary>
        /// Every descriptor with the given name is replaced in place, not only the first, so the
        /// list must be writable. Attributes of type T or any subclass are removed first, and a
        /// null attribute only removes.
        /// </summary>
        static void ЗаменитьАтрибут<T>(IList<PropertyDescriptor> descriptors, string name, T attribute) where T : Attribute
        {
            for (var i = 0; i < descriptors.Count; i++)
            {
                if (descriptors[i].Name == name)
                {
                    var attributes = descriptors[i].Attributes.Cast<Attribute>().Where(a => !(a is T)).ToList();
                    if (attribute != null)
                    {
                        attributes.Add(attribute);
                    }
                    descriptors[i] = CreateDescriptor(descriptors[i], attributes);
                }
            }
        }

        /// <summary>
        /// Возвращает описание (DescriptionAttribute) объекта
        /// </summary>
        internal static string GetDescriptionForObject(object o)
        {
            // When a type has no DescriptionAttribute, the collection indexer returns the default
            // instance, whose Description is empty. The attributes pass through FilterAttributes,
            // so subclasses can change the text.
            return o == null ? null : ((DescriptionAttribute)TypeDescriptor.GetAttributes(o)[typeof(DescriptionAttribute)]).Description;
        }

        /// <summary>
        /// Возвращает имя объекта для списков
        /// </summary>
        public virtual string getFrendlyName()
        {
            var описание = GetDescriptionForObject(this);
            // ДоходПолученныйОтПродажиГаража returns "Доход, полученный от продажи гаража". A
            // class without a description falls back to its type name.
            return string.IsNullOrEmpty(описание) ? GetType().Name : описание;
        }

        /// <summary>
        /// Проверяет, пусто ли значение свойства (null, пустая строка, пустая дата, пустая коллекция, пустой адрес)
        /// </summary>
        public static bool IsNullOrEmpty(object component, PropertyDescriptor pd)
        {
            // The value is read from the resolved owner, so nested descriptors work. For example,
            // "  " and DateTime.MinValue count as empty, while 0 and false do not.
            var значение = pd.GetValue(GetPropertyOwner(component, pd));
            return значение == null
                   || (значение is string && ((string)значение).Trim().Length == 0)
                   || (значение is DateTime && (DateTime)значение == DateTime.MinValue)
                   || (значение is ICollection && ((ICollection)значение).Count == 0)
                   || (значение is Адрес && ((Адрес)значение).IsEmpty);
        }

        /// <summary>
        /// Проверяет, равно ли значение свойства значению по умолчанию ([DefaultValue] или значению типа по умолчанию)
        /// </summary>
        public static bool IsDefaultValue(object component, PropertyDescriptor pd)
        {
            var поУмолчанию = Атрибут<DefaultValueAttribute>(pd);
            // Without a [DefaultValue], an int property is compared with 0 and a string property
            // with null, so "" is not the default. Equals compares boxed values, so 0 equals 0.
            return Equals(pd.GetValue(GetPropertyOwner(component, pd)),
                поУмолчанию != null ? поУмолчанию.Value : pd.PropertyType.IsValueType ? Activator.CreateInstance(pd.PropertyType) : null);
        }

        static T Атрибут<T>(PropertyDescriptor pd) where T : Attribute
        {
            // Returns null when the attribute is missing, unlike the AttributeCollection indexer,
            // which returns a default instance.
            return pd.Attributes.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Копия описателя свойства со своими атрибутами; значение берётся у владельца свойства
        /// </summary>
        sealed class ОписательСвойства : PropertyDescriptor
        {
            /// <summary>
            /// The descriptor that was wrapped; it may itself be an ОписательСвойства.
            /// </summary>
            internal readonly PropertyDescriptor Исходный;

            /// <summary>
            /// Keeps the source's Name, so name-based lookups in Прочитать and ЗаменитьАтрибут
            /// still find the copy, while the attributes are only the ones given here.
            /// </summary>
            public ОписательСвойства(PropertyDescriptor исходный, Attribute[] attributes)
                : base(исходный.Name, attributes)
            {
                Исходный = исходный;
            }

            public override Type ComponentType
            {
                get { return Исходный.ComponentType; }
            }

            public override Type PropertyType
            {
                get { return Исходный.PropertyType; }
            }

            public override bool IsReadOnly
            {
                get { return Исходный.IsReadOnly; }
            }

            public override object GetValue(object component)
            {
                // The component may be the outer object; the value is read from whichever object
                // resolves as the owner of the source descriptor.
                return Исходный.GetValue(SerializableObject.GetPropertyOwner(component, Исходный));
            }

            public override void SetValue(object component, object value)
            {
                Исходный.SetValue(SerializableObject.GetPropertyOwner(component, Исходный), value);
                // ValueChanged is raised for the outer component, so subscribers of this
                // descriptor are notified even though the nested object changed.
                OnValueChanged(component, EventArgs.Empty);
            }

            public override bool CanResetValue(object component)
            {
                // Copies do not support reset, and ShouldSerializeValue reports every value as
                // worth saving.
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return true;
            }
        }

        #endregion

        #region ICustomTypeDescriptor

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            // Passing true for noCustomTypeDesc makes TypeDescriptor skip this interface, which
            // would otherwise recurse. The result then passes through FilterAttributes.
            return new AttributeCollection(FilterAttributes(TypeDescriptor.GetAttributes(this, true).Cast<Attribute>().ToList()).ToArray());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // The parameterless request is the unfiltered one, so it also records
            // ВыданныеОписатели.
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        /// <summary>
        /// Описатели для редакторов и привязок: <see cref="GetProperties(Attribute[])"/>, затем фильтр <see cref="FilterObject"/>
        /// и событие <see cref="DescriptorFilter"/>; свойства вложенных объектов читаются и пишутся прямо через этот объект
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            var список = GetProperties(attributes);
            var фильтр = FilterObject as IDecriptorFilter;
            if (фильтр != null)
            {
                // The FilterObject filter runs first, and the DescriptorFilter event then sees its
                // result.
                список = фильтр.GetProperties(список, attributes, this);
            }
            var обработчик = DescriptorFilter;
            if (обработчик != null)
            {
                var аргументы = new DescriptorFilterEventArgs { Descriptors = список };
                обработчик(this, аргументы);
                список = аргументы.Descriptors;
            }
            // Descriptors owned by nested objects are wrapped so that a binding on this object
            // reads and writes the nested value. Descriptors this object owns are passed through
            // as they are.
            var описатели = список
                .Select(i => ReferenceEquals(GetPropertyOwner(i), this) ? i : new ОписательСвойства(i, i.Attributes.Cast<Attribute>().ToArray()))
                .ToArray();
            // Only the unfiltered set is remembered, because OnPropertyChanged compares changes
            // against the full set.
            if (attributes == null)
            {
                ВыданныеОписатели = описатели;
            }
            return new PropertyDescriptorCollection(описатели);
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return GetPropertyOwner(this, pd);
        }

        #endregion

        #region Проверка данных

        /// <summary>
        /// Проверяет объект: (вид сообщения, сообщение, имя свойства, объект); поздние результаты (проверка адреса по КЛАДР) передаются через контекст
        /// </summary>
        public virtual Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            // The base class reports nothing. Overrides combine this result with their own checks,
            // as ДоходПолученныйОтПродажиДолиВУставномКапитале adds its address results.
            return new Tuple<DataErrorInfoState, string, string, object>[0];
        }

        /// <summary>
        /// Проверяет объект заново и обновляет <see cref="HasError"/>
        /// </summary>
        public void CheckForErrors()
        {
            ValidateAsync();
        }

        /// <summary>
        /// Проверяет объект; поздние результаты проверки также отмечаются в <see cref="HasError"/>
        /// </summary>
        public void ValidateAsync()
        {
            // Late results are ORed in, so they can set HasError but never clear it. Results that
            // are only Attention do not count.
            ValidateAsync((объект, результаты) => HasError |= результаты.Any(i => i.Item1 != DataErrorInfoState.Attention));
        }

        /// <summary>
        /// Проверяет объект: <see cref="HasError"/> — есть ли ошибки или предупреждения; поздние результаты передаются обработчику
        /// </summary>
        public void ValidateAsync(Action<object, IEnumerable<Tuple<DataErrorInfoState, string, string, object>>> callback)
        {
            // HasError is overwritten from the immediate results first; the callback travels
            // inside the context for checks that finish later.
            var результаты = Validate(new Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]>(this, callback));
            HasError = результаты.Any(i => i.Item1 != DataErrorInfoState.Attention);
        }

        /// <summary>
        /// Возвращает незаполненные обязательные поля объекта; обязательное поле — видимое в редакторе изменяемое свойство
        /// не логического типа без текста сноски
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public virtual СтатусПолей СтатусЗаполненностиОбязательныхПолей
        {
            get
            {
                // A bold root row named after the object; one child row is added for each empty
                // required field.
                var статус = new СтатусПолей { Источник = getFrendlyName(), FontWeight = FontWeights.Bold };
                // Goes through TypeDescriptor, so only the fields left by FilterObject and
                // DescriptorFilter are checked.
                foreach (PropertyDescriptor описатель in TypeDescriptor.GetProperties(this))
                {
                    var сноска = Атрибут<СноскаAttribute>(описатель);
                    // For example, a visible, writable string with no Сноска is required. With
                    // Сноска("Поле, рекомендуемое для заполнения") it is not, and bool fields
                    // never are.
                    if (описатель.IsBrowsable && !описатель.IsReadOnly && описатель.PropertyType != typeof(bool)
                        && (сноска == null || string.IsNullOrEmpty(сноска.Текст.TrimIfNotNull())) && IsNullOrEmpty(this, описатель))
                    {
                        статус.Add(new СтатусПолей
                            {
                                Источник = описатель.DisplayName,
                                Поле = описатель.Name,
                                Статус = "Незаполнено обязательное значение",
                                Значение = "(Пусто)",
                                Foreground = Brushes.DarkRed
                            });
                    }
                }
                // Returns null instead of an empty status when nothing is missing.
                return статус.Count > 0 ? статус : null;
            }
        }

        /// <summary>
        /// Возвращает адреса объекта и вложенных в него объектов, не найденные в КЛАДР; значение строки — страница <see cref="Root"/>
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public virtual СтатусПолей КлассифицированныйАдрес
        {
            get
            {
                var статус = new СтатусПолей { Источник = getFrendlyName(), FontWeight = FontWeights.Bold };
                // A single visited set for both objects and addresses stops cycles and reports
                // each address once.
                СобратьАдреса(this, статус, new HashSet<object>());
                return статус.Count > 0 ? статус : null;
            }
        }

        void СобратьАдреса(SerializableObject объект, СтатусПолей статус, HashSet<object> пройденные)
        {
            // An object reached a second time, whether through a shared reference or a cycle, is
            // skipped.
            if (!пройденные.Add(объект))
            {
                return;
            }
            // Uses the unfiltered descriptors without XmlIgnore, so hidden fields are still
            // checked while computed properties such as the status ones are not walked.
            foreach (var описатель in объект.GetProperties(null).Where(i => Атрибут<XmlIgnoreAttribute>(i) == null))
            {
                var значение = описатель.GetValue(GetPropertyOwner(объект, описатель));
                var адрес = значение as Адрес;
                if (адрес != null)
                {
                    // Адрес проверяется по КЛАДР в момент проверки (когда база загружена), а не только на показанных страницах
                    var база = CladrBrowser.DbModel.DbEngine.Singletone;
                    // If the classifier database is not loaded, Invalid keeps whatever value it
                    // had before.
                    if (база.IsLoaded)
                    {
                        адрес.Invalid = !база.Классифицирован(адрес);
                    }
                    // Each row's value is the Root of the object the walk started from, even for
                    // addresses found in nested objects.
                    if (адрес.Invalid && пройденные.Add(адрес))
                    {
                        статус.Add(new СтатусПолей
                            {
                                Источник = описатель.DisplayName,
                                Поле = описатель.Name,
                                Статус = "Неверный адрес",
                                Значение = Root,
                                Foreground = Brushes.DarkRed
                            });
                    }
                }
                else if (значение is SerializableObject)
                {
                    // Only nested model objects are searched; collections are not walked.
                    СобратьАдреса((SerializableObject)значение, статус, пройденные);
                }
            }
        }

        #endregion

        #region Копирование

        /// <summary>
        /// Создаёт пустой объект того же класса
        /// </summary>
        protected virtual SerializableObject CreateInstance()
        {
            // Accepts a non-public parameterless constructor. A class without any parameterless
            // constructor throws here.
            return (SerializableObject)Activator.CreateInstance(GetType(), true);
        }

        /// <summary>
        /// Возвращает полную копию объекта (вложенные объекты тоже копируются)
        /// </summary>
        public virtual SerializableObject Clone()
        {
            var копия = CreateInstance();
            // The copy shares the same filter object instance.
            копия.FilterObject = FilterObject;
            // Вложенные объекты, свойства которых записываются как свойства этого объекта, копируются до чтения этих свойств
            var владельцы = GetProperties(null).Select(i => GetPropertyOwner(this, i)).ToList();
            // A writable property whose nested object owns some of this object's descriptors is
            // cloned into the copy first. Later XML reading then writes those values into the
            // copy's own nested instance.
            foreach (var описатель in ОписателиКласса(GetType()).Where(i => !i.IsReadOnly))
            {
                var вложенный = описатель.GetValue(this) as SerializableObject;
                if (вложенный != null && владельцы.Any(i => ReferenceEquals(i, вложенный)))
                {
                    описатель.SetValue(копия, вложенный.Clone());
                }
            }
            // Everything else is copied by an XML round-trip, so state that is not written, such
            // as XmlIgnore properties or plain fields, must be copied by overrides, as Приложение
            // does.
            копия.Прочитать(ToXml().DocumentElement);
            return копия;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Возвращает копию объекта, если он копируется, иначе сам объект
        /// </summary>
        public static object Clone(object source)
        {
            var копируемый = source as ICloneable;
            // Objects that are not ICloneable, such as strings or boxed values, are returned as
            // they are.
            return копируемый != null ? копируемый.Clone() : source;
        }

        #endregion

        #region XML

        /// <summary>
        /// Возвращает XML-документ объекта
        /// </summary>
        public XmlDocument ToXml()
        {
            var документ = new XmlDocument();
            // The writer is disposed before the document is returned, which completes the element
            // it appended.
            using (var writer = документ.CreateNavigator().AppendChild())
            {
                WriteXml(writer, false);
            }
            return документ;
        }

        /// <summary>
        /// Возвращает XML объекта в кодировке UTF-8 (поток в начальной позиции)
        /// </summary>
        public Stream ToStream()
        {
            var поток = new MemoryStream();
            // UTF8Encoding(false) writes no byte-order mark. The caller owns the stream and reads
            // it from the start.
            using (var writer = XmlWriter.Create(поток, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                WriteXml(writer, false);
            }
            поток.Position = 0;
            return поток;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Записывает содержимое элемента объекта: атрибут Фильтр и элементы Атрибут
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            // XmlSerializer writes the wrapper element itself, so only the content is written
            // here.
            WriteXml(writer, true);
        }

        /// <summary>
        /// Записывает объект; onlyContent — без собственного элемента объекта
        /// </summary>
        public void WriteXml(XmlWriter writer, bool onlyContent)
        {
            if (!onlyContent)
            {
                // Named by ИмяЭлемента, for example "Доход" for classes marked [XmlRoot("Доход")].
                writer.WriteStartElement(ИмяЭлемента(GetType()));
            }
            if (FilterObject != null)
            {
                // Only the class's short name is stored; Прочитать looks the class up by that name
                // in this assembly.
                writer.WriteAttributeString("Фильтр", FilterObject.GetType().Name);
            }
            // The unfiltered descriptors are used, so fields hidden from editors are still saved;
            // only XmlIgnore removes a field.
            var описатели = GetProperties(null).Where(i => Атрибут<XmlIgnoreAttribute>(i) == null).ToList();
            // Вложенный объект, записанный своим элементом, не повторяется свойствами этого объекта
            var записанные = описатели.Select(i => i.GetValue(GetPropertyOwner(this, i))).OfType<SerializableObject>().ToList();
            // Sorted by ascending priority, with unmarked fields last, and OrderBy keeps ties in
            // descriptor order. For example, priorities 10, none and 5 are written in the order 5,
            // 10, none.
            foreach (var описатель in описатели.OrderBy(i => Атрибут<XmlPriorityAttribute>(i) != null ? Атрибут<XmlPriorityAttribute>(i).Priority : int.MaxValue))
            {
                var владелец = GetPropertyOwner(this, описатель);
                // When a nested object is already written under its own property, the fields it
                // lends to this object are not written a second time.
                if (!ReferenceEquals(владелец, this) && записанные.Any(i => ReferenceEquals(i, владелец)))
                {
                    continue;
                }
                var значение = описатель.GetValue(владелец);
                writer.WriteStartElement("Атрибут");
                writer.WriteAttributeString("Имя", ИмяАтрибута(описатель));
                var хранение = Атрибут<ХранениеAttribute>(описатель);
                if (хранение != null && !хранение.Хранение)
                {
                    // Хранение is written only when it is false, while Печать is written whenever
                    // it is present.
                    writer.WriteAttributeString("Хранение", хранение.ToString());
                }
                var печать = Атрибут<ПечатьAttribute>(описатель);
                if (печать != null)
                {
                    writer.WriteAttributeString("Печать", печать.ToString());
                }
                // No Класс is needed for owner-read collections or selector-marked properties,
                // because reading picks the class itself.
                ЗаписатьЗначение(writer, значение, описатель.PropertyType, описатель,
                    ЧитаетсяВладельцем(описатель) || описатель.Attributes.OfType<XmlElementTypeSelectorAttribute>().Any());
            }
            if (!onlyContent)
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Записывает значение в открытый элемент (Атрибут или Элемент) и закрывает его: null — пустым элементом &lt;… /&gt;
        /// </summary>
        static void ЗаписатьЗначение(XmlWriter writer, object значение, Type тип, PropertyDescriptor описатель, bool безКласса)
        {
            if (значение == null)
            {
                // A null value closes the open element as <Атрибут … />, which ПрочитатьСвойство
                // reads back as null.
                writer.WriteEndElement();
                return;
            }
            var словарь = значение as IDictionary;
            // The checks run in order: model object, dictionary, other enumerable except string,
            // then scalar.
            if (значение is SerializableObject)
            {
                ЗаписатьОбъект(writer, (SerializableObject)значение, тип, безКласса);
            }
            else if (словарь != null)
            {
                foreach (DictionaryEntry i in словарь)
                {
                    writer.WriteStartElement("Элемент");
                    // Keys are written as text and read back as strings. Values are declared as
                    // object, so any value that is not a string gets a Класс attribute.
                    writer.WriteAttributeString("Ключ", ВСтроку(i.Key, null));
                    ЗаписатьЗначение(writer, i.Value, typeof(object), null, false);
                }
            }
            else if (значение is IEnumerable && !(значение is string))
            {
                var типЭлемента = ТипЭлементов(тип);
                // Only model objects in a collection are written; other items are left out.
                foreach (var i in ((IEnumerable)значение).OfType<SerializableObject>())
                {
                    ЗаписатьОбъект(writer, i, типЭлемента, безКласса);
                }
            }
            else
            {
                if (тип == typeof(object) && !(значение is string))
                {
                    // For example, an int value in an object slot is written as
                    // Класс="System.Int32" with text "5".
                    writer.WriteAttributeString("Класс", значение.GetType().ToString());
                }
                writer.WriteString(ВСтроку(значение, описатель));
            }
            // A full end tag is forced so that an empty string is written as <Атрибут …></Атрибут>
            // and stays distinct from null.
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Записывает вложенный объект; класс записывается, если он отличается от объявленного и его не выбирает условие XmlElementTypeSelector
        /// </summary>
        static void ЗаписатьОбъект(XmlWriter writer, SerializableObject объект, Type тип, bool безКласса)
        {
            writer.WriteStartElement(ИмяЭлемента(объект.GetType()));
            // Класс is written only when the actual class differs from the declared one and no
            // selector or owner will choose the class.
            if (!безКласса && объект.GetType() != тип)
            {
                writer.WriteAttributeString("Класс", объект.GetType().ToString());
            }
            // Calls the virtual content-only overload, so subclass overrides of WriteXml(writer)
            // also shape the nested output.
            объект.WriteXml(writer);
            writer.WriteEndElement();
        }

        static string ВСтроку(object значение, PropertyDescriptor описатель)
        {
            if (значение is bool)
            {
                // Booleans are written in lower case, independent of culture.
                return (bool)значение ? "true" : "false";
            }
            if (значение is DateTime)
            {
                var формат = описатель == null ? null : Атрибут<XmlDateTimeAttribute>(описатель);
                // Without an XmlDateTime format, "s" gives yyyy-MM-ddTHH:mm:ss, which
                // DateTime.Parse in ИзСтроки accepts.
                return ((DateTime)значение).ToString(формат != null ? формат.Format : "s", CultureInfo.InvariantCulture);
            }
            if (значение is string || значение is Enum)
            {
                return значение.ToString();
            }
            // Other values use the invariant converter, so 1.5m is written as "1.5" whatever the
            // current culture.
            return TypeDescriptor.GetConverter(значение).ConvertToInvariantString(значение);
        }

        static object ИзСтроки(XmlElement элемент, Type тип, PropertyDescriptor описатель)
        {
            var класс = элемент.GetAttribute("Класс");
            // Класс overrides the declared type, and Nullable is unwrapped so that a decimal?
            // property parses its text as decimal.
            var типЗначения = класс.Length > 0 ? НайтиКласс(класс) : Nullable.GetUnderlyingType(тип) ?? тип;
            var текст = элемент.InnerText;
            // Strings and object slots keep the text as it is, even when empty; for any other
            // type, empty text becomes null.
            if (типЗначения == typeof(string) || типЗначения == typeof(object))
            {
                return текст;
            }
            if (текст.Length == 0)
            {
                return null;
            }
            if (типЗначения.IsEnum)
            {
                return EnumConverter.Convert(текст, типЗначения, null);
            }
            if (типЗначения == typeof(DateTime))
            {
                var формат = описатель == null ? null : Атрибут<XmlDateTimeAttribute>(описатель);
                // With an XmlDateTime format the text must match it exactly.
                return формат != null
                    ? DateTime.ParseExact(текст, формат.Format, CultureInfo.InvariantCulture)
                    : DateTime.Parse(текст, CultureInfo.InvariantCulture);
            }
            return TypeDescriptor.GetConverter(типЗначения).ConvertFromInvariantString(текст);
        }

        /// <summary>
        /// Читает объект из элемента, на котором стоит reader, вместе с его содержимым
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            // ReadNode consumes the whole current element, leaving the reader after it.
            Прочитать((XmlElement)new XmlDocument().ReadNode(reader));
        }

        /// <summary>
        /// Читает элемент коллекции, помеченной [XmlSpecialRead] или доступной только для чтения: объект выбирает класс элемента сам
        /// </summary>
        public virtual void LoadFromXml(XmlDocument xml)
        {
            // The base class only logs; classes with owner-read collections must override this to
            // load their elements.
            Logger.WarnFormat("{0}: элемент \"{1}\" не прочитан", GetType().Name, xml.DocumentElement.LocalName);
        }

        void Прочитать(XmlElement элемент)
        {
            var фильтр = элемент.GetAttribute("Фильтр");
            // The filter object is replaced only when the stored name differs from the current
            // one. An unknown name keeps the current filter, and a known one needs a parameterless
            // constructor.
            if (фильтр.Length > 0 && (FilterObject == null || FilterObject.GetType().Name != фильтр))
            {
                var тип = typeof(SerializableObject).Assembly.GetTypes().FirstOrDefault(i => i.Name == фильтр);
                FilterObject = тип != null ? Activator.CreateInstance(тип) : FilterObject;
            }
            foreach (var атрибут in элемент.ChildNodes.OfType<XmlElement>())
            {
                var имя = атрибут.GetAttribute("Имя");
                // Набор свойств может зависеть от уже прочитанных значений (например, размер доли — от вида собственности)
                var описатель = GetProperties(null).FirstOrDefault(i => ИмяАтрибута(i) == имя && Атрибут<XmlIgnoreAttribute>(i) == null);
                // Unknown names, such as properties that are no longer defined, are logged at
                // debug level and skipped.
                if (описатель == null)
                {
                    Logger.DebugFormat("{0}: свойство \"{1}\" не найдено", GetType().Name, имя);
                    continue;
                }
                ПрочитатьСвойство(атрибут, описатель, GetPropertyOwner(this, описатель));
            }
        }

        void ПрочитатьСвойство(XmlElement атрибут, PropertyDescriptor описатель, object владелец)
        {
            var тип = описатель.PropertyType;
            var элементы = атрибут.ChildNodes.OfType<XmlElement>().ToList();
            // The branches run in order: owner-read collection, other collection, nested object
            // (when there are child elements), then scalar.
            if (ЧитаетсяВладельцем(описатель))
            {
                foreach (var элемент in элементы)
                {
                    // ImportNode делает пустыми (<Атрибут … />) элементы без содержимого: пустая строка прочиталась бы как null
                    var документ = new XmlDocument();
                    // Each child is loaded into a document of its own and passed to the owner's
                    // LoadFromXml, or to this object's when the owner is not a model object.
                    документ.LoadXml(элемент.OuterXml);
                    ((владелец as SerializableObject) ?? this).LoadFromXml(документ);
                }
            }
            else if (Коллекция(тип))
            {
                // Dictionaries are cleared and refilled in place, keyed by the Ключ text; an empty
                // element gives a null value.
                var текущее = описатель.GetValue(владелец);
                var словарь = текущее as IDictionary;
                if (словарь != null)
                {
                    словарь.Clear();
                    foreach (var элемент in элементы)
                    {
                        словарь[элемент.GetAttribute("Ключ")] = элемент.IsEmpty ? null : ИзСтроки(элемент, typeof(object), null);
                    }
                    return;
                }
                // Arrays are collected in an ArrayList first. An existing IList is cleared and
                // reused; otherwise a new list of the declared type is created, which needs a
                // parameterless constructor.
                var список = тип.IsArray ? new ArrayList() : текущее as IList ?? (IList)Activator.CreateInstance(тип);
                список.Clear();
                var типЭлемента = ТипЭлементов(тип);
                // Selectors come from the element type's class attributes, not from the property.
                var селекторы = TypeDescriptor.GetAttributes(типЭлемента).OfType<XmlElementTypeSelectorAttribute>().ToList();
                // Elements whose class resolves to an abstract type give null and are skipped.
                foreach (var объект in элементы.Select(i => Создать(i, типЭлемента, селекторы)).Where(i => i != null))
                {
                    список.Add(объект);
                }
                // A new list or array is assigned back; an existing list was filled in place.
                if (!ReferenceEquals(список, текущее))
                {
                    описатель.SetValue(владелец, тип.IsArray ? ((ArrayList)список).ToArray(тип.GetElementType()) : список);
                }
            }
            else if (элементы.Count > 0)
            {
                // Only the first child element is read.
                var текущее = описатель.GetValue(владелец) as SerializableObject;
                var селекторы = описатель.Attributes.OfType<XmlElementTypeSelectorAttribute>().ToList();
                object[] аргументы;
                // The current nested instance is reused when it already has the class the element
                // asks for. Otherwise a new object is created, but only if the property is
                // writable, so a read-only property holding another class ignores the element.
                if (текущее != null && текущее.GetType() == КлассОбъекта(элементы[0], тип, селекторы, out аргументы))
                {
                    текущее.Прочитать(элементы[0]);
                }
                else if (!описатель.IsReadOnly)
                {
                    описатель.SetValue(владелец, Создать(элементы[0], тип, селекторы));
                }
            }
            else if (!описатель.IsReadOnly && (!атрибут.IsEmpty || !тип.IsValueType || Nullable.GetUnderlyingType(тип) != null))
            {
                // Пустой элемент <Атрибут … /> — значение null, <Атрибут …></Атрибут> — пустая строка
                описатель.SetValue(владелец, атрибут.IsEmpty ? null : ИзСтроки(атрибут, тип, описатель));
            }
        }

        /// <summary>
        /// Создаёт объект по элементу: класс из атрибута Класс, по условию XmlElementTypeSelector или объявленный
        /// </summary>
        static SerializableObject Создать(XmlElement элемент, Type тип, IList<XmlElementTypeSelectorAttribute> селекторы)
        {
            object[] аргументы;
            var класс = КлассОбъекта(элемент, тип, селекторы, out аргументы);
            // An abstract class cannot be created, so the element is logged and dropped.
            if (класс.IsAbstract)
            {
                Logger.WarnFormat("Класс элемента \"{0}\" не определён", элемент.LocalName);
                return null;
            }
            // The selector's arguments choose the constructor, and non-public constructors are
            // allowed.
            var объект = (SerializableObject)Activator.CreateInstance(класс, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, аргументы, null);
            объект.Прочитать(элемент);
            return объект;
        }

        static Type КлассОбъекта(XmlElement элемент, Type тип, IEnumerable<XmlElementTypeSelectorAttribute> селекторы, out object[] аргументы)
        {
            аргументы = new object[0];
            var класс = элемент.GetAttribute("Класс");
            if (класс.Length > 0)
            {
                // An unresolved Класс falls back to the declared type.
                return НайтиКласс(класс) ?? тип;
            }
            // Условие проверяется и для самого элемента объекта, и для элемента Атрибут, в который он вложен
            var селектор = селекторы.OrderBy(i => i.Order).FirstOrDefault(i => Выполняется(элемент, i.Condition) || Выполняется(элемент.ParentNode, i.Condition));
            // Among the selectors whose condition holds, the one with the lowest Order wins.
            if (селектор != null)
            {
                аргументы = селектор.Arguments;
                return селектор.Type;
            }
            return тип;
        }

        static bool Выполняется(XmlNode узел, string условие)
        {
            var результат = узел.CreateNavigator().Evaluate(условие);
            var узлы = результат as XPathNodeIterator;
            // A node-set counts as true when it is non-empty, and a boolean result is used as it
            // is; number and string results count as false.
            return узлы != null ? узлы.MoveNext() : результат is bool && (bool)результат;
        }

        static Type НайтиКласс(string имя)
        {
            // The assembly part of the name is ignored. The class is searched by full name across
            // the loaded assemblies, and the first match wins; an unknown name gives null.
            return Type.GetType(имя, null, (сборка, класс, регистр) =>
                AppDomain.CurrentDomain.GetAssemblies().Select(i => i.GetType(класс)).FirstOrDefault(i => i != null));
        }

        /// <summary>
        /// Коллекция, элементы которой читает объект-владелец (<see cref="LoadFromXml"/>): помеченная [XmlSpecialRead] или без изменяемого свойства
        /// </summary>
        static bool ЧитаетсяВладельцем(PropertyDescriptor описатель)
        {
            // For example, a read-only List property is read by its owner, and so is a writable
            // one marked [XmlSpecialRead].
            return Коллекция(описатель.PropertyType) && (описатель.IsReadOnly || Атрибут<XmlSpecialReadAttribute>(описатель) != null);
        }

        static bool Коллекция(Type тип)
        {
            // Strings and enumerable model objects are not treated as collections.
            return тип != typeof(string) && typeof(IEnumerable).IsAssignableFrom(тип) && !typeof(SerializableObject).IsAssignableFrom(тип);
        }

        static Type ТипЭлементов(Type тип)
        {
            if (тип.IsArray)
            {
                return тип.GetElementType();
            }
            var перечисление = тип.IsGenericType && тип.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? тип
                : тип.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            // An array gives its element type, IEnumerable<T> gives T, and a non-generic
            // enumerable gives object. For example, List<Приложение> gives Приложение.
            return перечисление != null ? перечисление.GetGenericArguments()[0] : typeof(object);
        }

        static string ИмяЭлемента(Type тип)
        {
            var корень = (XmlRootAttribute)Attribute.GetCustomAttribute(тип, typeof(XmlRootAttribute), true);
            // XmlRoot is inherited, so subclasses reuse a base class's name. Without it, the
            // generic suffix is cut, so Список`1 becomes "Список".
            return корень != null && !string.IsNullOrEmpty(корень.ElementName) ? корень.ElementName : тип.Name.Split('`')[0];
        }

        static string ИмяАтрибута(PropertyDescriptor описатель)
        {
            var элемент = Атрибут<XmlElementAttribute>(описатель);
            // XmlElement's name overrides the property name as the Имя written and matched in XML.
            return элемент != null && !string.IsNullOrEmpty(элемент.ElementName) ? элемент.ElementName : описатель.Name;
        }

        #endregion
    }
}
