using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using log4net;
using System.ObjectModel.DataProcessing;
using БК.МодельДанных.Управление;
using Converters = System.ObjectModel.DataProcessing.Converters;

namespace БК.МодельДанных.Доходы
{
    /// <summary>
    /// Доход для представления в диалоге редактирования.
    /// </summary>
    /// В диалоге невозможно редактировать вид дохода.
    [XmlRoot("Доход")]
    [Description("Иной доход, полученный от физического лица")]
    public class ИнойДоходПолученныйОтФизическогоЛица : МодельДанных.Доходы.ИнойДоходПрочее
    {
        /// <summary>
        /// Регистратор для протоколирования ошибок
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>Категория иного дохода</summary>
        /// <para>Обязательно для заполнения</para>
        [DisplayName("Вид дохода")]
        public override string КатегорияДохода
        {
            // This override only adds the display name; the value is stored by the base.
            get
            {
                return base.КатегорияДохода;
            }
            set
            {
                base.КатегорияДохода = value;
            }
        }
        
        /// <summary>
        /// Показывает, что доход является иным доходом, полученным от физического лица.
        /// </summary>
        /// <attent>
        /// Доходам определенных классов вычисляемым образом устанавливается значение этого свойства (но этого не достаточно)!!!
        /// </attent>
        /// <see cref="IЭлементДохода.ВидИногоДохода"/>
        [Browsable(false)]
        [ReadOnly(true)]
        public override ВидИногоДохода ВидИногоДохода
        {
            // The kind is fixed by the class. Reading always gives
            // ИнойДоходПолученныйОтФизическогоЛица, and any assignment throws
            // NotSupportedException.
            get
            {
                return ВидИногоДохода.ИнойДоходПолученныйОтФизическогоЛица;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>Фамилия, имя, отчество гражданина</summary>
        /// <para>не обязательно для заполнения</para>
        [DispId(50)]
        [DisplayName("Ф.И.О.")]
        [Сноска("Поле, необязательное для заполнения")]
        [XmlElement("Имя")]
        [Browsable(true)]
        public string Имя { get; set; }

        /// <summary>Дата рождения гражданина.</summary>
        /// <para>не обязательно для заполнения</para>
        public static readonly DependencyProperty СвойствоДатаРождения = DependencyProperty.Register("ДатаРождения", typeof (DateTime), typeof(ИнойДоходПолученныйОтФизическогоЛица), new FrameworkPropertyMetadata(default(DateTime)));

        /// <summary>
        /// DateTime.MinValue, the default, means no date was given, and СведениеОДоходе then leaves
        /// the date out.
        /// </summary>
        [TypeConverter(typeof(System.ObjectModel.DataProcessing.Converters.DateConverter))]
        [XmlElement("ДатаРождения")]
        [XmlDateTime("yyyy-MM-dd")]
        [DispId(51)]
        [DisplayName("Дата рождения")]
        [Сноска("Поле, необязательное для заполнения")]
        public DateTime ДатаРождения
        {
            get
            {
                return (DateTime)GetValue(СвойствоДатаРождения);
            }
            set
            {
                SetValue(СвойствоДатаРождения, value);
            }
        }

        [Печать]
        [Хранение(false)]        
        [Browsable(false)]
        public override string СведениеОДоходе
        {
            get
            {
                // Appends " (Имя dd.MM.yyyy г.)" to the base text. The parentheses appear only
                // when Имя is not null, even if a date is set, and an empty Имя still produces
                // them. The date part carries its own leading space.
                return string.Format("{0}{1}", base.СведениеОДоходе, Имя != null ? string.Format(" ({0}{1})", Имя, ДатаРождения == DateTime.MinValue ? string.Empty : ДатаРождения.ToString("' 'dd.MM.yyyy' г.'")) : string.Empty);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ИнойДоходПолученныйОтФизическогоЛица() {}

        public ИнойДоходПолученныйОтФизическогоЛица(Type filter)
            : base(filter) {}
    }
}
