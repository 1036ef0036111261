/*
 * Models a garage as real estate. Its real-estate kind is fixed to Гараж, and its location is an
 * address that hides the apartment field. Its name comes from the ВидГаража classifier and starts
 * as "Гараж".
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using CladrBrowser;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Имущество
{
    [Description("Категория \"Гаражи\"")]
    class Гараж : НедвижимоеИмущество
    {
        #region ВидНедвижимогоИмущества

        [Печать(false)]
        [Хранение]
        [Browsable(false)]
        [ReadOnly(true)]
        public override ВидНедвижимогоИмущества ВидНедвижимогоИмущества
        {
            get { return БК.МодельДанных.Имущество.ВидНедвижимогоИмущества.Гараж; }
            // The kind is fixed by the type, so any assignment throws NotSupportedException.
            set { throw new System.NotSupportedException(); }
        }

        #endregion

        #region МестонахождениеИмущества

        [XmlElement("МестонахождениеИмущества")]
        [NonBrowableCladrFields(ПоляАдреса.Квартира)]
        [DispId(500)]
        [DisplayName("Местонахождение имущества")]
        public override Адрес МестонахождениеИмущества
        {
            get
            {
                // Reads and writes go straight to the base property; only the attributes above
                // differ from the base.
                return base.МестонахождениеИмущества;
            }
            set
            {
                base.МестонахождениеИмущества = value;
            }
        }

        #endregion


        #region НаименованиеНедвижимогоИмущества

        /// <summary>
        /// Sealed, so types derived from Гараж keep this display name and the ВидГаража classifier.
        /// </summary>
        [DisplayName("Вид имущества")]
        [Классификатор("ВидГаража")]
        public sealed override string НаименованиеНедвижимогоИмущества
        {
            get { return base.НаименованиеНедвижимогоИмущества; }
            set { base.НаименованиеНедвижимогоИмущества = value; }
        }

        #endregion


        public Гараж()
        {
            // Assigned through the property, so the base setter runs with "Гараж" as the starting
            // name.
            this.НаименованиеНедвижимогоИмущества = "Гараж";
        }

    }
}
