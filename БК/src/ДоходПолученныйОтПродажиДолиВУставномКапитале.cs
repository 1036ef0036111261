/*
 * Models income from the sale of a share in an organisation's charter capital. The category and
 * the kind of income are fixed. The organisation name, the legal address and the share size feed
 * the printed НаименованиеИмущества. НаименованиеОрганизации and РазмерДолиВУставномКапитале are
 * plain properties, so changing them raises no PropertyChanged, while ЮридическийАдрес is a
 * dependency property. Validation adds the address's own results to the base results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Runtime.InteropServices;
using System.Windows;
using БК.МодельДанных.Управление;
using System.Windows.Documents;
using System.Xml.Serialization;

namespace БК
{
    [XmlRoot("Доход")]
    [Description("Доход, полученный от продажи доли в уставном капитале")]
    public class ДоходПолученныйОтПродажиДолиВУставномКапитале : ДоходПолученныйОтПродажиИмущества, IImpЮридическийАдрес
    {
        #region IЭкземплярКонвертацияXml Members

        [ReadOnly(true)]
        [Код("категория")]
        [Browsable(false)]
        public override string КатегорияДохода
        {
            // A read-only fixed value; the setter throws and XML reading skips it.
            get { return "Доход, полученный от продажи доли участия в уставном капитале организаций"; }
            set { throw new NotSupportedException(); }
        }

        #endregion
        #region ПредметСправки Members
        [XmlIgnore]
        [Browsable(false)]
        public override Inline КатегорияДоходаДляОтображения
        {
            // Bolds the same wording that the category text ends with.
            get { return new Span{Inlines = {new Run("Доход, полученный от "), new Bold(new Run("продажи"+
                " доли участия в уставном капитале организаций"))}}; }
        }

        #endregion
        #region ИмущественныеПравообладания Members

        [Browsable(false)]
        [Код("иной")]
        public override ВидИногоДохода ВидИногоДохода
        {
            get
            {
                return ВидИногоДохода.ДоходПолученныйОтПродажиДолиВУставномКапитале;
            }
        }

        #endregion

        #region SerializableObject Members

        [ReadOnly(true)]        
        [DisplayName("Наименование имущества")]
        [Browsable(false)]
        public override string НаименованиеИмущества
        {
            get
            {
                // Empty when the name and address give only whitespace. Otherwise, name
                // "Организация", no address and share "1/4" give "Организация, Размер доли: 1/4".
                if (!string.IsNullOrEmpty(НаименованиеОрганизацииИЮридическийАдресДляПечати.TrimIfNotNull()))
                {
                    return (string.Format("{0}, Размер доли: {1}", НаименованиеОрганизацииИЮридическийАдресДляПечати, РазмерДолиВУставномКапитале));
                }
                else
                    return string.Empty;
            }
            // Computed, so the setter throws; ReadOnly keeps editors from calling it.
            set { throw new NotSupportedException(); }
        }

        #endregion
        #region IUnicellularObjectQueue Members

        /// <summary>
        /// Полное наименование организации в дот. реквизитах, 2 элемента
        /// </summary>
        [DispId(10)]
        [DisplayName("Наименование организации")]
        public string НаименованиеОрганизации { get; set; }

        #region IImpЮридическийАдрес Members

        /// <summary>
        /// Registered on this class with a null default; changes reach PropertyChanged through
        /// SerializableObject's override.
        /// </summary>
        public static readonly DependencyProperty СвойствоЮридическийАдрес = DependencyProperty.Register("ЮридическийАдрес",
            typeof(Адрес), typeof(ДоходПолученныйОтПродажиДолиВУставномКапитале), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The Сноска text exempts the address from the required-field status.
        /// </summary>
        [DisplayName("Местонахождение организации (адрес)")]
        [DispId(11)]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public Адрес ЮридическийАдрес { get { return (Адрес)GetValue(СвойствоЮридическийАдрес); } set { SetValue(СвойствоЮридическийАдрес, value); } }


        #endregion
        /// <summary>
        /// Объединим наименование организации и полный юр. адрес
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string НаименованиеОрганизацииИЮридическийАдресДляПечати
        {
            get
            {
                // The address text is appended after a space. With a null name, the address "X"
                // gives " X", because string.Format writes null as empty.
                if (!string.IsNullOrEmpty(Адрес.ToString(ЮридическийАдрес)))
                    return (string.Format("{0} {1}", НаименованиеОрганизации, Адрес.ToString(ЮридическийАдрес)));
                else
                    return НаименованиеОрганизации;
            }
        }


        /// <summary>
        /// Размер доли (2 элемент табл.)
        /// </summary>
        [DispId(12)]
        [DisplayName("Размер доли")]
        public string РазмерДолиВУставномКапитале { get; set; }

        #endregion

        #region UnicellularObjectQueue Members

        public ДоходПолученныйОтПродажиДолиВУставномКапитале()
        {
            // Собственность is set to null after the base constructor has run, in both
            // constructors.
            Собственность = null;
        }

        public ДоходПолученныйОтПродажиДолиВУставномКапитале(Type filter)
            : base(filter)
        {
            Собственность = null;
        }

        #endregion

        #region IDataErrorInfo Members

        public override System.ObjectModel.DataProcessing.Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            var errors = new List<System.ObjectModel.DataProcessing.Tuple<DataErrorInfoState, string, string, object>>();
            errors.AddRange(base.Validate(context));
            // A missing address adds no results. The same context is passed on, so late address
            // checks reach the same callback.
            if(ЮридическийАдрес != null)
                errors.AddRange(ЮридическийАдрес.Validate(context));

            return errors.ToArray();
        }
        #endregion
        
    }
}
