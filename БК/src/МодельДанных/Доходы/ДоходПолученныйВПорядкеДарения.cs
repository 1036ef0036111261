using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace БК.МодельДанных.Доходы
{
    using БК.МодельДанных.Управление;

    /// <summary>Класс типа 'ДоходПолученныйВПорядкеДарения'.</summary>
    /// <attent>Элемент класса не имеет вложенных элементов</attent>
    [XmlRoot("Доход")]
    [Description("Доход, полученный в порядке дарения")]
    public sealed class ДоходПолученныйВПорядкеДарения : ИнойДоходПолученныйОтФизическогоЛица
    {
        /// <summary>
        /// Показывает, что доход <c>ДоходПолученныйВПорядкеДарения</c> является полученным в порядке дарения.
        /// </summary>
        /// <attent>
        /// Доходам определенных классов вычисляемым образом устанавливается значение этого свойства (но этого не достаточно)!!!
        /// </attent>
        /// <see cref="IЭлементДохода.ВидИногоДохода"/>
        [Browsable(false)]
        [Хранение]
        [ReadOnly(true)]
        public override БК.ВидИногоДохода ВидИногоДохода
        {
            get
            {
                // The kind is fixed by the type.
                return БК.ВидИногоДохода.ДоходПолученныйВПорядкеДарения;
            }
            set
            {
                // Any assignment throws, including one made while reading stored data into this
                // type.
                throw new NotSupportedException();
            }
        }
        
        /// <summary>Категория дохода.</summary>
        /// <para>Обязательно для заполнения</para>
        [ReadOnly(true)]
        [Browsable(false)]
        public override string КатегорияДохода
        {
            get
            {
                return "Доход, полученный в порядке дарения";
            }
            set 
            {
                // The value is passed to the base, yet the getter above always returns the fixed
                // text.
                base.КатегорияДохода = value;
            }  
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ДоходПолученныйВПорядкеДарения() {}

        /// <summary>
        /// The filter type goes to the base constructor; a null type means no filter.
        /// </summary>
        public ДоходПолученныйВПорядкеДарения(Type filter)
            : base(filter) { }
    }
}
