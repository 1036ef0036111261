using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ObjectModel.DataProcessing;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Расходы
{
    /// <summary>
    /// Доход как источник средств для расхода: величина дохода не указывается
    /// </summary>
    public class ФильтрУдаленияСвойстваВеличинаДохода : IDecriptorFilter
    {
        /// <summary>
        /// Edits the incoming list in place and returns that same list.
        /// </summary>
        public IList<PropertyDescriptor> GetProperties(IList<PropertyDescriptor> source, Attribute[] attributes, object component)
        {
            // Hides the income amount, since an income used as a funding source has no amount of
            // its own.
            source.RemoveDescriptor("ВеличинаДохода");
            return source;
        }
    }

    /// <summary>
    /// Срочное обязательство как источник средств для расхода: вторая сторона обязательства — кредитор
    /// </summary>
    public class ФильтрОбработкиСвойстваКредиторИлиДолжник : IDecriptorFilter
    {
        public IList<PropertyDescriptor> GetProperties(IList<PropertyDescriptor> source, Attribute[] attributes, object component)
        {
            // The descriptor is replaced at the same index so that the property keeps its place in
            // the list.
            var index = source.IndexOf(i => i.Name == "ВтораяСторонаОбязательства");
            // When the property is absent, the list is returned unchanged.
            if (index != -1)
            {
                source[index] = SerializableObject.UpdateDescriptor(source[index], new DisplayNameAttribute("Кредитор"));
            }
            return source;
        }
    }

    /// <summary>
    /// Участие в коммерческой организации как приобретённый актив: стоимость приобретения — сумма сделки расхода
    /// </summary>
    public class ФильтрОбработкиУчастияВКоммерческихОрганизацияхИФондахКакРасход : IDecriptorFilter
    {
        public IList<PropertyDescriptor> GetProperties(IList<PropertyDescriptor> source, Attribute[] attributes, object component)
        {
            // Hides the total cost, because for a purchase it equals the amount of the expense
            // deal.
            source.RemoveDescriptor("ОбщаяСтоимость");
            return source;
        }
    }
}
