/*
 * Models income from selling securities, whose printable property name is assembled from the
 * organization name, its legal address and the securities name. The legal address is held in a
 * dependency property registered here, while the organization and securities names are plain
 * auto-properties. НаименованиеИмущества reads НаименованиеОрганизацииИЮридическийАдресДляПечати,
 * which in turn formats the address through Адрес.ToString. Validation appends the address's own
 * errors to those of the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК
{
    using System.ObjectModel.DataProcessing;

    [Description("Доход, полученный от продажи ценных бумаг")]
    [XmlRoot("Доход")]
    public class ДоходПолученныйОтПродажиЦенныхБумаг
        : ДоходПолученныйОтПродажиИмущества, IImpЮридическийАдрес
    {
        [Browsable(false)]
        [ReadOnly(true)]
        [Код("категория")]
        public override string КатегорияДохода
        {
            get { return "Доход, полученный от продажи ценных бумаг"; }
            // The category is fixed by the type, so assignment throws NotSupportedException.
            set { throw new NotSupportedException(); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public override Inline КатегорияДоходаДляОтображения
        {
            get
            {
                return new Span()
                {
                    Inlines =
                        {
                            new Run("Доход, полученный от "),
                            new Bold(new Run("продажи ценных бумаг"))
                        }
                };
            }
        }

        [Browsable(false)]
        [Код("иной")]
        public override ВидИногоДохода ВидИногоДохода
        {
            get { return ВидИногоДохода.ДоходПолученныйОтПродажиЦенныхБумаг; }
        }

        [DisplayName("Наименование имущества")]
        [ReadOnly(true)]        
        [Browsable(false)]
        public override string НаименованиеИмущества
        {
            get
            {
                 // The name is produced only when the organization-plus-address text is non-empty
                 // after TrimIfNotNull; otherwise it is empty even if НаименованиеЦенныхБумаг is
                 // set. Example: organization "Альфа", no address and securities "акции" give
                 // "Альфа, Ценные бумаги: акции".
                 if(!string.IsNullOrEmpty(НаименованиеОрганизацииИЮридическийАдресДляПечати.TrimIfNotNull()))
                 {
                     return
                    string.Format(
                    "{0}, Ценные бумаги: {1}", НаименованиеОрганизацииИЮридическийАдресДляПечати, НаименованиеЦенныхБумаг);
                 }
                 return string.Empty;
            }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Наименование организации
        /// </summary>
        [DispId(10)]
        [DisplayName("Наименование организации")]
        public string НаименованиеОрганизации { get; set; }

        /// <summary>
        /// Registered with a null default, so a new record has no legal address until one is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty СвойствоЮридическийАдрес
            = DependencyProperty.Register(
                "ЮридическийАдрес",
                typeof(Адрес),
                typeof(ДоходПолученныйОтПродажиЦенныхБумаг),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Юридический адрес
        /// </summary>
        [DispId(11)]
        [DisplayName("Местонахождение организации (адрес)")]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public Адрес ЮридическийАдрес
        {
            get { return (Адрес)(GetValue(СвойствоЮридическийАдрес)); }
            set { SetValue(СвойствоЮридическийАдрес, value); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string НаименованиеОрганизацииИЮридическийАдресДляПечати
        {
            get
            {
                // The address is added after a space only when its text form is non-empty. A null
                // organization name with an address yields the address preceded by a single space,
                // since Format writes null as empty.
                if(!string.IsNullOrEmpty(Адрес.ToString(ЮридическийАдрес)))
                {
                    return
                        string.Format(
                            "{0} {1}", НаименованиеОрганизации, Адрес.ToString(ЮридическийАдрес));
                }
                // Without an address this is just the organization name, which may be null.
                return НаименованиеОрганизации;
            }
        }

        /// <summary>
        /// Наименование ценных бумаг
        /// </summary>
        [DisplayName("Наименование ценных бумаг")]
        [DispId(12)]
        public string НаименованиеЦенныхБумаг { get; set; }

        public ДоходПолученныйОтПродажиЦенныхБумаг()
        {
        }

        public ДоходПолученныйОтПродажиЦенныхБумаг(Type filter)
            : base(filter)
        {                
        }
        
        public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            // Base errors come first, then the address's errors; a null address adds nothing, and
            // the result is a new array.
            var результат = new List<Tuple<DataErrorInfoState, string, string, object>>();
            результат.AddRange(base.Validate(context));
            if (ЮридическийАдрес != null)
            {
                результат.AddRange(ЮридическийАдрес.Validate(context));
            }
            return результат.ToArray();
        }
       
    }
}
