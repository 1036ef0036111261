/*
 * Models an income whose kind is fixed as ИнойДоход and whose text is the free-form
 * КатегорияДохода, reused by ToString, СведениеОДоходе and a plain Run for display. ВидИногоДохода
 * is a dependency property defaulting to ВидИногоДохода.ИнойДоход, which subclasses override with
 * constant getters. КатегорияДоходаДляОтображения is virtual so subclasses can return richer
 * inlines.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using Bold = System.Windows.Documents.Bold;

namespace БК
{
    /// <summary>Класс типа 'ИнойДоход'.</summary>
    /// <attent>Элемент класса не имеет вложенных элементов</attent>
    [XmlRoot("Доход")]
    [Description("Иной доход")]
    public class ИнойДоход : Доход
    {
        [Код("вид")]
        [ReadOnly(true)]
        [Browsable(false)]
        public override ВидДохода ВидДохода
        {
            get
            {
                return БК.ВидДохода.ИнойДоход;
            }
            set
            {
                // ВидДохода cannot be changed; any assignment throws.
                throw new NotSupportedException();
            }
        }

        [Browsable(false)]
        [МодельДанных.Управление.Печать(true)]
        [МодельДанных.Управление.Хранение(false)]
        public override string СведениеОДоходе
        {
            get
            {
                // Returns null until a category is set, as ToString does.
                return КатегорияДохода;
            }
        }

        /// <summary>Категория дохода</summary>
        [Код("категория")]
        [DisplayName("Вид дохода")]
        [Browsable(true)]
        public virtual string КатегорияДохода { get; set; }
        
        public override string ToString()
        {
            return КатегорияДохода;
        }

        protected override IList<Attribute> FilterAttributes(IList<Attribute> attributes)
        {
            // Returns the attribute list unchanged, so nothing is filtered at this level.
            return attributes;
        }

        [XmlIgnore]
        [Browsable(false)]
        public virtual Inline КатегорияДоходаДляОтображения
        {
            get
            {
                // A fresh Run per read, since an inline can be placed in only one parent.
                return new Run(КатегорияДохода);
            }
        }

        /// <summary>
        /// Зарегистрированное свойство <see cref="ВидИногоДохода"/>
        /// </summary>
        private static readonly DependencyProperty СвойствоВидИногоДохода = DependencyProperty.Register("ВидИногоДохода", typeof (ВидИногоДохода), typeof(ИнойДоход), new FrameworkPropertyMetadata(ВидИногоДохода.ИнойДоход));

        /// <summary>
        /// Показывает, что доход <c>ИныДоход</c> является иным доходом
        /// </summary>
        [МодельДанных.Управление.Хранение]
        [Browsable(false)]
        public virtual ВидИногоДохода ВидИногоДохода
        {
            get
            {
                // Reads the dependency property, which yields the registered default until a value
                // is set.
                return (ВидИногоДохода)GetValue(СвойствоВидИногоДохода);
            }
            set
            {
                SetValue(СвойствоВидИногоДохода, value);
            }
        }

        public ИнойДоход() {}
        public ИнойДоход(Type filterType)
            : base(filterType) {}
    }
}
