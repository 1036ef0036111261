using System;
namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// First page data. Talker is the declarant and Relation the spouse, who may be absent, so
    /// Relation can be null. ReportDate is the submission date and is kept apart from PrintingTime
    /// on DtoBase.
    /// </summary>
    [Serializable]
    public class FirtsPageDto : DtoBase
    {
        /// <summary>
        /// Получает или задает значение представляющее информацию о декларанте
        /// </summary>
        public Person Talker { get; set; }
        /// <summary>
        /// Значение представляющее информацию о супруге (при наличии)
        /// </summary>
        public Person Relation { get; set; }
        /// <summary>
        /// Получает или задает значение содержащее инициалы фамилию и должность организации
        /// в которую подается декларация
        /// </summary>
        public string Addressee { get; set; }
        /// <summary>
        /// Получает или задает значение представлящее временной отрезок за отчетный период
        /// </summary>
        public ReportingPeriod ReportingPeriod { get; set; }
        /// <summary>
        /// Получает или задает значение указывающее на то что декларирование обновляется
        /// </summary>
        public bool IsUpdating { get; set; }
        /// <summary>
        /// Получает или задает значение указывающее месяц и дату отправки декларации
        /// </summary>
        public DateTime ReportDate { get; set; }
        /// <summary>
        /// Получает или задает значение указывающее причину подачи декларации
        /// </summary>
        public SubmitDeclarationReasons Reason { get; set; }
    }
}
