/*
 * Holds one term financial obligation as a set of dependency properties: five text fields and two
 * nullable amounts, each exposed through a CLR wrapper that reads and writes its registered
 * property. The optional constructor attaches a descriptor filter object, so the same record can
 * be shown with a different field set, for example as a source of funds. ToString joins the
 * content and the explanations, and the table page binds its content column to the object itself
 * to show that text.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Счета
{
    /// <summary>
    /// Срочное обязательство финансового характера (подраздел 6.2 справки)
    /// </summary>
    [XmlRoot("СрочноеОбязательство")]
    [Description("Срочное обязательство финансового характера")]
    public class СрочноеОбязательство : SerializableObject
    {
        /// <summary>
        /// Every property is registered with a null default, so a new record has no text and no
        /// amounts. The name strings passed to Register are the same ones the table page binds its
        /// columns by, so keep them in step with the wrapper property names.
        /// </summary>
        public static readonly DependencyProperty СвойствоВидОбязательства = DependencyProperty.Register(
            "ВидОбязательства", typeof(string), typeof(СрочноеОбязательство), new PropertyMetadata(null));

        public static readonly DependencyProperty СвойствоПоясненияОбязательства = DependencyProperty.Register(
            "ПоясненияОбязательства", typeof(string), typeof(СрочноеОбязательство), new PropertyMetadata(null));

        public static readonly DependencyProperty СвойствоВтораяСторонаОбязательства = DependencyProperty.Register(
            "ВтораяСторонаОбязательства", typeof(string), typeof(СрочноеОбязательство), new PropertyMetadata(null));

        public static readonly DependencyProperty СвойствоОснованиеВозникновения = DependencyProperty.Register(
            "ОснованиеВозникновения", typeof(string), typeof(СрочноеОбязательство), new PropertyMetadata(null));

        /// <summary>
        /// A nullable decimal keeps an amount that was never entered (null) apart from an entered
        /// zero.
        /// </summary>
        public static readonly DependencyProperty СвойствоСуммаОбязательства = DependencyProperty.Register(
            "СуммаОбязательства", typeof(decimal?), typeof(СрочноеОбязательство), new PropertyMetadata(null));

        public static readonly DependencyProperty СвойствоРазмерОбязательства = DependencyProperty.Register(
            "РазмерОбязательства", typeof(decimal?), typeof(СрочноеОбязательство), new PropertyMetadata(null));

        public static readonly DependencyProperty СвойствоУсловиеОбязательства = DependencyProperty.Register(
            "УсловиеОбязательства", typeof(string), typeof(СрочноеОбязательство), new PropertyMetadata(null));

        /// <summary>
        /// Leaves FilterObject unset, so the record shows its full field set as declared.
        /// </summary>
        public СрочноеОбязательство()
        {
        }

        /// <summary>
        /// Создаёт обязательство с фильтром описателей свойств (обязательство как источник средств)
        /// </summary>
        public СрочноеОбязательство(Type filter)
        {
            // A null type means no filter, which gives the same result as the parameterless
            // constructor.
            if (filter != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor on the type.
                // ФильтрОбработкиСвойстваКредиторИлиДолжник is one such type, and it relabels the
                // second-party field as "Кредитор".
                FilterObject = Activator.CreateInstance(filter);
            }
        }

        /// <summary>
        /// Возвращает или задает содержание обязательства
        /// </summary>
        [DisplayName("Содержание обязательства")]
        [DispId(100)]
        public string ВидОбязательства
        {
            get { return (string)GetValue(СвойствоВидОбязательства); }
            set { SetValue(СвойствоВидОбязательства, value); }
        }

        /// <summary>
        /// Возвращает или задает пояснения к содержанию обязательства
        /// </summary>
        [DisplayName("Пояснения")]
        [Сноска(Константы.ПолеНеобязательноеДляЗаполнения)]
        [DispId(101)]
        public string ПоясненияОбязательства
        {
            get { return (string)GetValue(СвойствоПоясненияОбязательства); }
            set { SetValue(СвойствоПоясненияОбязательства, value); }
        }

        /// <summary>
        /// Возвращает или задает кредитора (должника)
        /// </summary>
        [DisplayName("Кредитор (должник)")]
        [DispId(102)]
        public string ВтораяСторонаОбязательства
        {
            get { return (string)GetValue(СвойствоВтораяСторонаОбязательства); }
            set { SetValue(СвойствоВтораяСторонаОбязательства, value); }
        }

        /// <summary>
        /// Возвращает или задает основание возникновения обязательства
        /// </summary>
        [DisplayName("Основание возникновения")]
        [DispId(103)]
        public string ОснованиеВозникновения
        {
            get { return (string)GetValue(СвойствоОснованиеВозникновения); }
            set { SetValue(СвойствоОснованиеВозникновения, value); }
        }

        /// <summary>
        /// Возвращает или задает сумму обязательства
        /// </summary>
        [DisplayName("Сумма обязательства (руб.)")]
        [DispId(104)]
        public decimal? СуммаОбязательства
        {
            get { return (decimal?)GetValue(СвойствоСуммаОбязательства); }
            set { SetValue(СвойствоСуммаОбязательства, value); }
        }

        /// <summary>
        /// Возвращает или задает размер обязательства по состоянию на отчётную дату
        /// </summary>
        [DisplayName("Размер обязательства по состоянию на отчётную дату (руб.)")]
        [DispId(105)]
        public decimal? РазмерОбязательства
        {
            // Holds the amount outstanding at the reporting date, kept apart from the original sum
            // in СуммаОбязательства. The table page shows both amounts with the same number
            // format.
            get { return (decimal?)GetValue(СвойствоРазмерОбязательства); }
            set { SetValue(СвойствоРазмерОбязательства, value); }
        }

        /// <summary>
        /// Возвращает или задает условия обязательства
        /// </summary>
        [DisplayName("Условия обязательства")]
        [DispId(106)]
        public string УсловиеОбязательства
        {
            get { return (string)GetValue(СвойствоУсловиеОбязательства); }
            set { SetValue(СвойствоУсловиеОбязательства, value); }
        }

        /// <summary>
        /// Format turns a null part into an empty string and Trim drops the joining space. So
        /// "Кредит" with no explanations gives "Кредит", and a record with both fields empty gives
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", ВидОбязательства, ПоясненияОбязательства).Trim();
        }
    }
}
