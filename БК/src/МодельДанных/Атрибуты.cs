using System;
using System.Windows.Data;
using CladrBrowser;

namespace БК
{
    /// <summary>
    /// Краткий код класса или свойства
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class КодAttribute : Attribute
    {
        public КодAttribute(string код)
        {
            Код = код;
        }

        /// <summary>
        /// Код
        /// </summary>
        public string Код { get; private set; }
    }
}

namespace БК.МодельДанных.Управление
{
    /// <summary>
    /// Сноска поля: непустой текст делает поле необязательным (рекомендуемым), пустой — обязательным для заполнения
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class СноскаAttribute : Attribute
    {
        /// <summary>
        /// Passing an empty string, not a non-empty text, is what marks the field as required.
        /// </summary>
        public СноскаAttribute(string текст)
        {
            Текст = текст;
        }

        /// <summary>
        /// Текст сноски
        /// </summary>
        public string Текст { get; private set; }
    }

    /// <summary>
    /// Классификатор, из которого выбирается значение поля
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class КлассификаторAttribute : Attribute
    {
        /// <summary>
        /// A null file means the default classifier file.
        /// </summary>
        public КлассификаторAttribute(string имя)
            : this(имя, null)
        {
        }

        /// <summary>
        /// Values are stored as given; neither name nor file is checked here.
        /// </summary>
        public КлассификаторAttribute(string имя, string файл)
        {
            Имя = имя;
            Файл = файл;
        }

        /// <summary>
        /// Имя классификатора
        /// </summary>
        public string Имя { get; private set; }

        /// <summary>
        /// Файл классификатора (null — файл по умолчанию)
        /// </summary>
        public string Файл { get; private set; }
    }

    /// <summary>
    /// Формат записи даты в XML
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlDateTimeAttribute : Attribute
    {
        /// <summary>
        /// The format string is kept as given and is not validated here.
        /// </summary>
        public XmlDateTimeAttribute(string format)
        {
            Format = format;
        }

        /// <summary>
        /// Формат даты
        /// </summary>
        public string Format { get; private set; }
    }

    /// <summary>
    /// Порядок записи и чтения свойства в XML: меньшие значения раньше, свойства без атрибута — последними
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlPriorityAttribute : Attribute
    {
        /// <summary>
        /// Priorities may repeat; this attribute does not enforce uniqueness.
        /// </summary>
        public XmlPriorityAttribute(int priority)
        {
            Priority = priority;
        }

        /// <summary>
        /// Приоритет
        /// </summary>
        public int Priority { get; private set; }
    }

    /// <summary>
    /// Тип элемента, который редактор списка предлагает добавить (пункт меню Path, подменю через '/')
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ListItemTypeAttribute : Attribute
    {
        /// <summary>
        /// A fresh Guid per instance makes each attribute's TypeId unique.
        /// </summary>
        private readonly Guid InstanceId = Guid.NewGuid();

        /// <summary>
        /// With no trailing arguments, Arguments is an empty array.
        /// </summary>
        public ListItemTypeAttribute(Type type, string path, int order, ListItemTypeCreationFlag flags, params object[] args)
        {
            Type = type;
            Path = path;
            Order = order;
            Flags = flags;
            Arguments = args;
        }

        /// <summary>
        /// Тип элемента
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// Путь пункта меню
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Порядок пункта
        /// </summary>
        public int Order { get; private set; }

        /// <summary>
        /// Способ создания
        /// </summary>
        public ListItemTypeCreationFlag Flags { get; private set; }

        /// <summary>
        /// Аргументы конструктора элемента
        /// </summary>
        public object[] Arguments { get; private set; }

        /// <summary>
        /// TypeDescriptor keeps only one attribute per TypeId. A per-instance id keeps every
        /// repeated ListItemType on a member, where returning the type would drop all but one.
        /// </summary>
        public override object TypeId
        {
            get { return InstanceId; }
        }
    }

    /// <summary>
    /// Минимальное число строк многострочного поля
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MinLinesAttribute : Attribute
    {
        public MinLinesAttribute(int minLines)
        {
            MinLines = minLines;
        }

        /// <summary>
        /// Число строк
        /// </summary>
        public int MinLines { get; private set; }
    }

    /// <summary>
    /// Поля адреса, скрытые в редакторе КЛАДР
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NonBrowableCladrFieldsAttribute : Attribute
    {
        public NonBrowableCladrFieldsAttribute(ПоляАдреса поля)
        {
            Поля = поля;
        }

        /// <summary>
        /// Скрытые поля
        /// </summary>
        public ПоляАдреса Поля { get; private set; }
    }

    /// <summary>
    /// Момент передачи значения поля редактора в объект
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UpdateSourceTriggerAttribute : Attribute
    {
        /// <summary>
        /// WPF's UpdateSourceTrigger: for example, PropertyChanged pushes each keystroke into the
        /// object, while LostFocus waits until the field is left.
        /// </summary>
        public UpdateSourceTriggerAttribute(UpdateSourceTrigger updateSourceTrigger)
        {
            UpdateSourceTrigger = updateSourceTrigger;
        }

        /// <summary>
        /// Момент передачи значения
        /// </summary>
        public UpdateSourceTrigger UpdateSourceTrigger { get; private set; }
    }

    /// <summary>
    /// Путь к отображаемому свойству элементов в списке
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DisplayMemberPathAttribute : Attribute
    {
        /// <summary>
        /// The path is stored as a plain string and is not checked against the class's members
        /// here.
        /// </summary>
        public DisplayMemberPathAttribute(string displayMemberPath)
        {
            DisplayMemberPath = displayMemberPath;
        }

        /// <summary>
        /// Путь к свойству
        /// </summary>
        public string DisplayMemberPath { get; private set; }
    }
}
