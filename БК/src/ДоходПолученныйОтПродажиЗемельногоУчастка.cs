/*
 * Models income from selling a land plot as a narrower kind of real-estate-sale income. The
 * category text, the other-income kind and the display text are constants of the type, and the
 * property name always reads empty. The setters of the category and the name throw
 * NotSupportedException. The location and explanations overrides only change attributes, and they
 * store their values through the base dependency property or the base accessor.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Documents;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК
{
    [Description("Доход, полученный от продажи земельного участка")]
    [XmlRoot("Доход")]
    public class ДоходПолученныйОтПродажиЗемельногоУчастка 
        : ДоходПолученныйОтПродажиНедвижимогоИмущества
    {
        /// <summary>
        /// Местонахождение имущества
        /// </summary>
        [DispId(11)]
        [DisplayName("Местонахождение имущества")]
        [XmlElement("МестонахождениеИмущества")]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public override Адрес МестонахождениеИмущества {
            get
            {
                // The cast expects the base-registered dependency property to hold an Адрес or
                // null.
                return (Адрес)GetValue(СвойствоМестонахождениеИмущества);
            }
            set
            {
                SetValue(СвойствоМестонахождениеИмущества, value);
            }
        }

        [Код("категория")]
        [ReadOnly(true)]
        [Browsable(false)]
        public override string КатегорияДохода
        {
            get
            {
                return string.Format("Доход, полученный от продажи земельного участка");
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        [ReadOnly(true)]
        [Browsable(false)]
        [XmlIgnore]
        public override string НаименованиеНедвижимогоИмущества
        {
            get
            {
                // A land plot has no separate name here, so this is always empty, hidden from the
                // grid and skipped by XML serialization.
                return string.Empty;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override Inline КатегорияДоходаДляОтображения
        {
            get
            {
                // A fresh Span is built on each read, so callers never share one element; only the
                // second run is bold.
                return new Span()
                {
                    Inlines =
                        {
                            new Run("Доход, полученный от "),
                            new Bold(new Run("продажи земельного участка"))
                        }
                };
            }
        }

        [Browsable(false)]
        [Код("иной")]
        public override ВидИногоДохода ВидИногоДохода
        {
            get { return ВидИногоДохода.ДоходПолученныйОтПродажиЗемельногоУчастка; }
        }

        [DispId(3000)]
        [Browsable(false)]
        public override string Пояснения
        {
            get
            {
                // This is a pure pass-through; the override only adds DispId 3000 and hides the
                // field from browsing.
                return base.Пояснения;
            }
            set
            {
                base.Пояснения = value;
            }
        }

        public ДоходПолученныйОтПродажиЗемельногоУчастка()
        {
        }

        public ДоходПолученныйОтПродажиЗемельногоУчастка(Type filter)
            :base(filter)
        {
        }
    }
}
