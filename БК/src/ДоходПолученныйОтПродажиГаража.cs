/*
 * Models income from the sale of a garage on top of the real-estate sale base class. It
 * re-attributes МестонахождениеИмущества, with the city field hidden and a footnote that keeps the
 * field out of the required check. The category text, the display category and ВидИногоДохода are
 * fixed. НаименованиеИмущества is computed for printing, and the setters of the fixed values
 * throw.
 */
namespace БК
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.ObjectModel.DataProcessing;
    using System.Runtime.InteropServices;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using МодельДанных.Управление;
    using System.Xml.Serialization;

    [XmlRoot("Доход")]
    [Description("Доход, полученный от продажи гаража")]
    public class ДоходПолученныйОтПродажиГаража : ДоходПолученныйОтПродажиНедвижимогоИмущества
    {

        #region Свойства данных

        /// <summary>
        /// The non-empty Сноска text excludes this field from the required-field status.
        /// </summary>
        [XmlElement("МестонахождениеИмущества")]
        [NonBrowableCladrFields(CladrBrowser.ПоляАдреса.Город)]
        [Сноска("Поле, рекомендуемое для заполнения")]
        [DisplayName("Местонахождение имущества")]
        [DispId(11)]
        public override Адрес МестонахождениеИмущества { get { return (Адрес)GetValue(СвойствоМестонахождениеИмущества); } set { SetValue(СвойствоМестонахождениеИмущества, value); } }

        #endregion

        #region IЭкземплярКонвертацияXml Members

        [Код("категория")]
        [ReadOnly(true)]
        [Browsable(false)]
        public override string КатегорияДохода
        {
            // String.Format with no arguments returns the text unchanged.
            get { return String.Format("Доход, полученный от продажи гаража"); }
            // Marked ReadOnly, so editors do not call this setter. The category is still written
            // to XML, but reading skips it because the descriptor is read-only.
            set { throw new NotSupportedException(); }
        }

        [Browsable(false)]
        [ReadOnly(true)]
        [XmlIgnore]
        public override string НаименованиеИмущества
        {
            get
            {
                // Trimmed notes, location and area are joined with ", " and empty parts are
                // skipped. For example, notes "бокс" with no location or area give "бокс".
                return string.Join(", ", new string[] {Пояснения.TrimIfNotNull(), МестонахождениеИмуществаДляПечати, ПлощадьДляПечати}.Where(i => !string.IsNullOrEmpty(i)).ToArray());
            }
            set { throw new NotSupportedException(); }
        }

        [Browsable(false)]
        [ReadOnly(true)]
        [XmlIgnore]
        public override string НаименованиеНедвижимогоИмущества
        {
            get
            {
                // Garages report no real-estate name.
                return string.Empty;
            }
            set { throw new NotSupportedException(); }
        }

        #endregion

        #region ПредметСправки Members

        [Сноска("Поле, рекомендуемое для заполнения")]
        [DispId(3000)]
        [Browsable(false)]
        public override string Пояснения { get { return base.Пояснения; } set { base.Пояснения = value; } }
        [Browsable(false)]
        [XmlIgnore]
        public override Inline КатегорияДоходаДляОтображения
        {
            // A new Span is built on every read, with only the garage part in bold.
            get { return (new Span { Inlines = { new Run("Доход, полученный от "), new Bold(new Run("продажи гаража")) } });}
        }
        #endregion
        #region ИмущественныеПравообладания Members

        [Код("иной")]
        public override ВидИногоДохода ВидИногоДохода
        {
            get
            {
                return ВидИногоДохода.ДоходПолученныйОтПродажиГаража;
            }
        }

        #endregion

        public ДоходПолученныйОтПродажиГаража()
        {
        }

        /// <summary>
        /// Passes the filter type to the base constructor.
        /// </summary>
        public ДоходПолученныйОтПродажиГаража(Type filter)
            : base(filter)
        {
        }
    }
}
