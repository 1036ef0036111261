/*
 * Sealed model of income from selling a flat. The category text, the other-income kind and the
 * display text are fixed per type. The property name and its display inline come from the base
 * class, but assigning the name throws NotSupportedException. The explanations field keeps its
 * base storage and is flagged as recommended for filling.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК
{
    [Description("Доход, полученный от продажи квартиры")]
    [XmlRoot("Доход")]
    public sealed class ДоходПолученныйОтПродажиКвартиры 
        : ДоходПолученныйОтПродажиНедвижимогоИмущества
    { 
        [ReadOnly(true)]
        [Browsable(false)]
        [XmlIgnore]
        public override string НаименованиеНедвижимогоИмущества
        {
            get { return base.НаименованиеНедвижимогоИмущества; }
            // The name is derived by the base class, so a direct assignment is refused.
            set { throw new NotSupportedException(); }
        }
       
        [Browsable(false)]
        [XmlIgnore]
        public override Inline НаименованиеНедвижимогоИмуществаДляОтображения
        {
            get
            {
                return base.НаименованиеНедвижимогоИмуществаДляОтображения;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override Inline КатегорияДоходаДляОтображения
        {
            get
            {
                // Rebuilt on each read, so each caller gets its own Span; only the kind of
                // property in the second run is bold.
                return new Span()
                {
                    Inlines =
                        {
                            new Run("Доход, полученный от "),
                            new Bold(new Run("продажи квартиры"))
                        }
                };
            }
        }

        [Код("категория")]
        [ReadOnly(true)]
        [Browsable(false)]
        public override string КатегорияДохода
        {
            get
            {
                return string.Format("Доход, полученный от продажи квартиры");
            }
            set
            {
                // The category is fixed by the type, so any assignment throws.
                throw new NotSupportedException();
            }
        }

        [Browsable(false)]
        [Код("иной")]
        public override ВидИногоДохода ВидИногоДохода
        {
            get { return ВидИногоДохода.ДоходПолученныйОтПродажиКвартиры; }
        }       

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only forwards to the base handler, so any reactions the base class has to property
            // changes still run.
            base.OnPropertyChanged(e);
        }

        [Browsable(false)]
        [DispId(3000)]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public override string Пояснения
        {
            get
            {
                // Pass-through to base storage; the override only adds DispId 3000 and the
                // recommended-field footnote and hides the field from browsing.
                return base.Пояснения;
            }
            set
            {
                base.Пояснения = value;
            }
        }

        public ДоходПолученныйОтПродажиКвартиры()
        {
        }
        public ДоходПолученныйОтПродажиКвартиры(Type filter)
            :base(filter)
        {            
        }

    }
}
