using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace БК
{
    /// <summary>
    /// Обработчик выбора элемента
    /// </summary>
    public delegate void ItemSelectedEventHandler<T>(object sender, ItemSelectedEventArgs<T> e);

    /// <summary>
    /// Обработчик фильтрации описателей свойств объекта
    /// </summary>
    public delegate void DecriptorFilterEventHandler(object sender, DescriptorFilterEventArgs e);

    /// <summary>
    /// Объект с местонахождением имущества
    /// </summary>
    public interface IImpМестонахождениеИмущества
    {
        Адрес МестонахождениеИмущества { get; set; }
    }

    /// <summary>
    /// Объект с юридическим адресом организации
    /// </summary>
    public interface IImpЮридическийАдрес
    {
        Адрес ЮридическийАдрес { get; set; }
    }
}

namespace БК.МодельДанных.Управление
{
    /// <summary>
    /// Объект с отображаемым именем
    /// </summary>
    public interface IProvideDisplayName
    {
        string DisplayName { get; }
    }

    /// <summary>
    /// Фильтр описателей свойств объекта (добавляет, убирает или меняет описатели)
    /// </summary>
    public interface IDecriptorFilter
    {
        /// <summary>
        /// Receives the current descriptor list for a component and returns the list to use in its
        /// place.
        /// </summary>
        IList<PropertyDescriptor> GetProperties(IList<PropertyDescriptor> source, Attribute[] attributes, object component);
    }

    /// <summary>
    /// Объект, сообщающий о незаполненных обязательных полях
    /// </summary>
    public interface ИнтерфейСтатусЗаполненностиОбязательныхПолей
    {
        СтатусПолей СтатусЗаполненностиОбязательныхПолей { get; }
    }

    /// <summary>
    /// Объект, сообщающий о не найденных в КЛАДР адресах, со страницей, на которой они вводятся
    /// </summary>
    public interface ИнтерфейсКлассифицированныйАдрес
    {
        СтатусПолей КлассифицированныйАдрес { get; }

        Uri Root { get; set; }
    }

    /// <summary>
    /// Признак объекта, вложенный объект которого создаётся через обработчик каскадного создания
    /// </summary>
    public interface КаскадноеСоздание
    {
    }

    /// <summary>
    /// Создаёт вложенный объект указанного типа (например, после его редактирования в отдельном окне); null — объект не создан
    /// </summary>
    public delegate object ОбработчикКаскадногоСоздания(Type type, object[] args);
}

namespace БК.МодельДанных.Имущество
{
    using БК.МодельДанных.Счета;
    using БК.МодельДанных.Управление;

    /// <summary>
    /// Собственность, представляемая для печати
    /// </summary>
    public interface ИнтерфейсСобственность
    {
        string ВидСобственностиДляПечати { get; }

        string ВидСобственностиДляПечати2 { get; }
    }

    /// <summary>
    /// Индивидуальная собственность
    /// </summary>
    public interface ИндивидуальнаяСобственность
    {
    }

    /// <summary>
    /// Долевая собственность
    /// </summary>
    public interface ДолеваяСобственность
    {
        /// <summary>
        /// Attributes on interface members are not carried onto the implementing property by
        /// reflection. This label applies only where the interface member itself is inspected.
        /// </summary>
        [DisplayName("Размер доли")]
        string РазмерДоли { get; set; }
    }

    /// <summary>
    /// Совместная собственность
    /// </summary>
    public interface СовместнаяСобственность
    {
        /// <summary>
        /// The list is declared with ФизическоеЛицо items under the label "Физическое лицо".
        /// </summary>
        [DisplayName("Иные лица")]
        [ListItemType(typeof(ФизическоеЛицо), "Физическое лицо", 0, ListItemTypeCreationFlag.None)]
        IList<СубъектПрава> ИныеЛица { get; set; }

        /// <summary>
        /// Appends several holders at once to ИныеЛица.
        /// </summary>
        void AddRange(IEnumerable<СубъектПрава> values);
    }
}
