/*
 * Models a land plot as real estate. Both its property kind and its real-estate kind are fixed to
 * land plot. Its name is an editable value from the ВидЗемельногоУчастка classifier, while
 * property listing and change handling go to the base unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;
using log4net;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Имущество
{
    [Description("Земельный участок")]
    class ЗемельныйУчасток : НедвижимоеИмущество
    {

        public override IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
        {
            return base.GetProperties(attributes);
        }

        /// <summary>
        /// Removes the first descriptor named ВидТранспортногоСредства from the event's list if one
        /// is there; the other descriptors keep their order.
        /// </summary>
        private void DescriptorFilter(object sender, DescriptorFilterEventArgs e)
        {
            var удалить = e.Descriptors.FirstOrDefault(i=>i.Name== "ВидТранспортногоСредства");
            if(удалить!=null)
            {
                e.Descriptors.Remove(удалить);
            }

        }

        [Browsable(false)]
        public override ВидИмущества ВидИмущества
        {
            get { return БК.ВидИмущества.ЗемельныйУчасток; }
        }

        #region ВидНедвижимогоИмущества

        [Browsable(false)]
        [ReadOnly(true)]
        public override ВидНедвижимогоИмущества ВидНедвижимогоИмущества
        {
            get { return БК.МодельДанных.Имущество.ВидНедвижимогоИмущества.ЗемельныйУчасток; }
            // The kind comes from the type, so assignment throws NotSupportedException.
            set { throw new System.NotSupportedException(); }
        }

        #endregion

        #region НаименованиеНедвижимогоИмущества

        /// <summary>
        /// ReadOnly(false) marks the name as editable in the property grid, whatever the base
        /// declares.
        /// </summary>
        [DisplayName("Вид земельного участка")]
        [Классификатор("ВидЗемельногоУчастка")]
        [ReadOnly(false)]
        public override string НаименованиеНедвижимогоИмущества
        {
            get { return base.НаименованиеНедвижимогоИмущества; }
            set { base.НаименованиеНедвижимогоИмущества = value; }
        }

        #endregion

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

    }
}
