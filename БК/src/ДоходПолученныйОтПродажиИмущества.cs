/*
 * Fixes the category, its display form and the other-income kind for income from selling property,
 * while the name, ownership summary and property descriptors come from ДоходСвязанныйСИмуществом.
 */
using System;
using System.Windows.Documents;
using БК.МодельДанных.Доходы;
using БК.МодельДанных.Управление;
using ВидИногоДохода = БК.ВидИногоДохода;
using System.ComponentModel;
using Bold = System.Windows.Documents.Bold;
using Run = System.Windows.Documents.Run;
using System.Xml.Serialization;
using System.ObjectModel.DataProcessing;
using Converters = System.ObjectModel.DataProcessing.Converters;

namespace БК
{
    /// <summary>Класс типа 'ДоходПолученныйОтПродажиИмущества'.</summary>
    /// <attent>Элемент класса не имеет вложенных элементов</attent>
    [XmlRoot("Доход")]
    [Description("Доход, полученный от продажи иного имущества")]
    public class ДоходПолученныйОтПродажиИмущества : МодельДанных.Доходы.ДоходСвязанныйСИмуществом
    {
        [Browsable(false)]
        [Хранение(false)]
        [ReadOnly(true)]
        [Код("кат")]
        public override string КатегорияДохода
        {
            get
            {
                return string.Format("Доход, полученный от продажи имущества");
            }
            set 
            {
                // The category is constant, so any assignment fails with NotSupportedException.
                throw new NotSupportedException();
            }  
        }

        [XmlIgnore]
        [Browsable(false)]
        public override Inline КатегорияДоходаДляОтображения
        {
            get
            {
                // A new Span is built on every read because a WPF inline can belong to only one
                // parent, and the base class adds this value into each new TextBlock it builds.
                return new Span
                {
                    Inlines =
                    {
                        new Run("Доход, полученный от "), new Bold(new Run("продажи имущества"))
                    }
                };
            }
        }

        [Код("иной")]
        public override ВидИногоДохода ВидИногоДохода
        {
            get
            {
                // Always returns this constant, whatever is stored in the inherited dependency
                // property.
                return ВидИногоДохода.ДоходПолученныйОтПродажиИмущества;
            }
        }        
    
        public ДоходПолученныйОтПродажиИмущества() {}

        /// <summary>
        /// Passes the filter type through to the base constructors, which also attach a new
        /// Собственность.
        /// </summary>
        public ДоходПолученныйОтПродажиИмущества(Type filter)
            : base(filter)
        {}

    }
    
}
