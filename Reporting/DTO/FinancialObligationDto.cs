using System;
using System.Collections.Generic;
namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Financial obligations page data. SheetOfAppendixCount is nullable, so "not set" stays
    /// distinct from a count of zero.
    /// </summary>
    [Serializable]
    public class FinancialObligationDto : DtoBase
    {
        /// <summary>
        /// Получает или задает значение представляющее дату подписания декларации
        /// </summary>
        public DateTime SignDate { get; set; }
        /// <summary>
        /// Получает или задает значение указывающее количество страниц приложения
        /// </summary>
        public int? SheetOfAppendixCount { get; set; }
        /// <summary>
        /// Получает или задает список объектов финансовых обязательств
        /// </summary>
        public List<FinancialObligation> FinancialObligation { get; set; }
    }
}
