using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ALNORIX.МодельДанных.Доходы
{
    using ALNORIX.МодельДанных.Управление;

    /// <summary>Класс типа 'ДоходПолученныйВПорядкеНаследования'.</summary>
    /// <attent>Элемент класса не имеет вложенных элементов</attent>
    [XmlRoot("Доход")]
    [Description("Доход, полученный в порядке наследования")]
    public sealed class ДоходПолученныйВПорядкеНаследования : ИнойДоходПолученныйОтФизическогоЛица
    {
        /// <summary>
        /// Показывает, что доход <c>ДоходПолученныйВПорядкеНаследования</c> является полученным в порядке наследования.
        /// </summary>
        /// <attent>
        /// Доходам определенных классов вычисляемым образом устанавливается значение этого свойства (но этого не достаточно)!!!
        /// </attent>
        /// <see cref="IЭлементДохода.ВидИногоДохода"/>
        [ReadOnly(true)]
        [Browsable(false)]
        [Хранение]
        public override ALNORIX.ВидИногоДохода ВидИногоДохода
        {
            get
            {
                return ALNORIX.ВидИногоДохода.ДоходПолученныйВПорядкеНаследования;
            }
            set
            {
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
                return "Доход, полученный в порядке наследования";
            }
            set
            {
                base.КатегорияДохода = value;
            }  
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ДоходПолученныйВПорядкеНаследования() {}

        public ДоходПолученныйВПорядкеНаследования(Type filter)
            : base(filter) {}
    }
}
