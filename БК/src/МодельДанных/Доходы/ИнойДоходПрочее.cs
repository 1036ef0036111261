/*
 * Provides the general other-income type, where КатегорияДохода is a plain stored value tagged
 * with the ИныеДоходы:Прочее classifier and Пояснения adds optional explanatory text to the
 * summary.
 */
using БК.МодельДанных.Управление;
using System.ObjectModel.DataProcessing;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace БК.МодельДанных.Доходы
{
    /// <summary>Класс типа 'ИнойДоходПрочее'.</summary>
    /// <attent>Элемент класса не имеет вложенных элементов</attent>
    [XmlRoot("Доход")]
    public class ИнойДоходПрочее : БК.ИнойДоход
    {
        /// <summary>Категория иного дохода</summary>
        /// <para>Обязательно для заполнения</para>
        [Классификатор("ИныеДоходы:Прочее")]
        [DisplayName("Вид дохода")]
        public override string КатегорияДохода { get; set; }
        
        /// <summary>Пояснения к иному доходу</summary>
        /// <para>Необязательно для заполнения</para>
        [DispId(3000)]
        [Сноска("Поле, необязательное для заполнения")]
        public string Пояснения { get; set; }

        [Хранение(false)]
        [Browsable(false)]
        public override string СведениеОДоходе
        {
            get
            {
                // When Пояснения.TrimIfNotNull() gives a non-empty text T, ", T" follows the
                // category, so category C with T = note yields "C, note". Otherwise the category
                // stands alone.
                return string.Format("{0}{1}", КатегорияДохода, !string.IsNullOrEmpty(Пояснения.TrimIfNotNull())
                                                                    ? string.Format(", {0}", Пояснения.TrimIfNotNull()) : string.Empty);
            }
        }

        public override string ToString()
        {
            // ToString returns the same text as СведениеОДоходе.
            return СведениеОДоходе;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ИнойДоходПрочее() {}

        /// <summary>
        /// Hands the filter type to the ИнойДоход constructor.
        /// </summary>
        public ИнойДоходПрочее(Type filter)
            : base(filter)
        {}

    }
}
