/*
 * Models income from renting out a flat. The property name is derived from the base class's
 * printable location and area. The category text, the other-income kind and the display text are
 * constants of the type. The setters of the derived and constant properties throw
 * NotSupportedException.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Xml.Serialization;

namespace БК
{
    [Description("Доход, полученный от сдачи квартиры в аренду")]
    [XmlRoot("Доход")]
    public class ДоходПолученныйОтСдачиКвартирыВАренду 
        : ДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду
    {
        [Browsable(false)]
        [XmlIgnore]
        [ReadOnly(true)]
        public override string НаименованиеИмущества
        {
            get
            {
                // Null or empty parts are dropped before joining. With location "Тверь" and no
                // area the name is "Тверь", and with neither part it is an empty string.
                return string.Join(", ",
                    new[] {МестонахождениеИмуществаДляПечати, ПлощадьДляПечати}.Where(i => !string.IsNullOrEmpty(i)).ToArray());
            }
            set { throw new NotSupportedException();}
        }
       

        [Код("категория")]
        [ReadOnly(true)]
        [Browsable(false)]
        public override string КатегорияДохода
        {
            get
            {
                return string.Format("Доход, полученный от сдачи квартиры в аренду");
            }
            set { throw new NotSupportedException(); }
        }

        [Browsable(false)]
        [XmlIgnore]
        [ReadOnly(true)]
        public override string НаименованиеНедвижимогоИмущества
        {
            get
            {
                // Reads the base value but refuses assignment, so the name cannot be set directly
                // on this type.
                return base.НаименованиеНедвижимогоИмущества;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        
        [Код("иной")]
        [ReadOnly(true)]
        public override ВидИногоДохода ВидИногоДохода
        {
            get { return ВидИногоДохода.ДоходПолученныйОтСдачиКвартирыВАренду; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override Inline КатегорияДоходаДляОтображения
        {
            get
            {
                // Built anew on each read, with only the words after the common prefix in bold.
                return new Span()
                {
                    Inlines =
                        {
                            new Run("Доход, полученный от "),                            
                            new Bold(new Run("сдачи квартиры в аренду"))
                        }
                };
            }
        }
        public ДоходПолученныйОтСдачиКвартирыВАренду()
        {
        }
        public ДоходПолученныйОтСдачиКвартирыВАренду(Type filter)
            :base(filter)
        {            
        }
    }
}
