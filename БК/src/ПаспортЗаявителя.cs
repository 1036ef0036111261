/*
 * Applicant passport: reports its own document type and adds an adult-age check ahead of all the
 * inherited passport validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace БК
{
    using System.ObjectModel.DataProcessing;

    /// <summary>
    /// Serializes under the same root element name as its base class.
    /// </summary>
    [XmlRoot("Паспорт")]
    internal class ПаспортЗаявителя : Паспорт
    {
        public override ТипДокументаУдостоверяющегоЛичность Тип { get { return ТипДокументаУдостоверяющегоЛичность.ПаспортЗаявителя; } }

        public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            var list = new List<Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>>();
            if (ДатаРождения != DateTime.MinValue)
            {
                // Warns when the birth date is on or after today minus 18 years, so someone
                // turning 18 today still gets the warning. An unfilled birth date skips this check
                // and is reported by the base class.
                if (ДатаРождения >= DateTime.Today.AddYears(-18))
                {
                    list.Add(Tuple.Create(DataErrorInfoState.Warning, "Возраст не может быть меньше 18 лет", СвойствоДатаРождения.Name, (object)this));
                }
            }
            list.AddRange(base.Validate(context));
            return list.ToArray();
        }

        public ПаспортЗаявителя() { }

        #region Данные логгера.

        /// <summary>
        /// Данные логгера.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        #endregion
    }
}
