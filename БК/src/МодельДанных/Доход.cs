using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК
{
    using System.ObjectModel.DataProcessing;

    /// <summary>
    /// Доход (строка раздела 1 справки); основные виды дохода — этот класс, иные доходы — наследники <see cref="ИнойДоход"/>
    /// </summary>
    [XmlRoot("Доход")]
    [Description("Доход")]
    public class Доход : SerializableObject
    {
        /// <summary>
        /// Представляет собой метаданные свойства ВидДохода
        /// </summary>
        public static readonly DependencyProperty СвойствоВидДохода = DependencyProperty.Register(
            "ВидДохода", typeof(ВидДохода), typeof(Доход), new PropertyMetadata(ВидДохода.ДоходПоОсновномуМестуРаботы));

        /// <summary>
        /// Представляет собой метаданные свойства ВеличинаДохода
        /// </summary>
        public static readonly DependencyProperty СвойствоВеличинаДохода = DependencyProperty.Register(
            "ВеличинаДохода", typeof(decimal?), typeof(Доход), new PropertyMetadata(null));

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; it leaves FilterObject unset.
        /// </summary>
        public Доход()
        {
        }

        /// <summary>
        /// Создаёт доход с фильтром описателей свойств
        /// </summary>
        public Доход(Type filterType)
        {
            // A null type means no filter. Otherwise the type needs a public parameterless
            // constructor, or Activator throws.
            if (filterType != null)
            {
                FilterObject = Activator.CreateInstance(filterType);
            }
        }

        /// <summary>
        /// Возвращает или задает вид дохода
        /// </summary>
        [Код("вид")]
        [Browsable(false)]
        public virtual ВидДохода ВидДохода
        {
            get { return (ВидДохода)GetValue(СвойствоВидДохода); }
            set { SetValue(СвойствоВидДохода, value); }
        }

        /// <summary>
        /// Возвращает или задает величину дохода
        /// </summary>
        [Код("величина")]
        [DisplayName("Величина дохода (руб.)")]
        [DispId(10000)]
        public decimal? ВеличинаДохода
        {
            // Null means the amount has not been entered, which differs from zero.
            get { return (decimal?)GetValue(СвойствоВеличинаДохода); }
            set { SetValue(СвойствоВеличинаДохода, value); }
        }

        /// <summary>
        /// Возвращает сведение о доходе для печати
        /// </summary>
        [Хранение(false)]
        [Печать]
        [Browsable(false)]
        public virtual string СведениеОДоходе
        {
            get { return ВидДохода.GetDescription(); }
        }

        /// <summary>
        /// Возвращает сведение о доходе для отображения в таблице
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public virtual TextBlock СведениеОДоходеДляОтображения
        {
            // A new TextBlock on every read, because a WPF element can have only one visual parent
            // and several cells may show it.
            get { return new TextBlock { Text = СведениеОДоходе, TextWrapping = TextWrapping.Wrap }; }
        }

        /// <summary>
        /// Заменяет описание класса (заголовок окна редактирования) видом дохода
        /// </summary>
        protected override IList<Attribute> FilterAttributes(IList<Attribute> attributes)
        {
            // The description is replaced on every call, so the window title follows the current
            // ВидДохода. The replacement is made before the base filter sees the list.
            attributes.AddOrReplace(new DescriptionAttribute(СведениеОДоходе), i => i is DescriptionAttribute);
            return base.FilterAttributes(attributes);
        }
    }
}
