using System.Collections.Generic;
namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Expenses page data. PrintAddress is the same item 2.2 flag that ProfitDto carries.
    /// </summary>
    [System.Serializable]
    public class ExpensesDto : DtoBase
    {
        /// <summary>
        /// Получает или задает значение указывающее на то
        /// что топдготовлен адрес с учетом регистрации
        /// в заполняемой области (пункт 2.2. раздела 1 декларации)
        /// </summary>
        public bool PrintAddress { get; set; }
        /// <summary>
        /// Получает или задает значение расходов декларанта
        /// </summary>
        public List<Purchasing> Expenses { get; set; }
    }
}
