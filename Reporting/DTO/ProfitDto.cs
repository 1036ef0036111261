namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Income page data. It is the only page DTO here with a PrinterName, which applies to this
    /// page alone.
    /// </summary>
    [System.Serializable]
    public class ProfitDto : DtoBase
    {
        /// <summary>
        /// Получает или задает значение указывающее на то
        /// что топдготовлен адрес с учетом регистрации
        /// в заполняемой области (пункт 2.2. раздела 1 декларации)
        /// </summary>
        public bool PrintAddress
        { get; set; }
        /// <summary>
        /// Получает или задает значение доходов декларанта
        /// </summary>
        public Profit Profit { get; set; }
        /// <summary>
        /// Получает или задает имя принтера печати этой страницы
        /// </summary>
        public string PrinterName { get; set; }
    }
}
