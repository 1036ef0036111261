using System;
using System.Collections.Generic;
namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Page data for the declarant's accounts, on top of the shared DtoBase fields.
    /// </summary>
    [Serializable]
    public class AccountsDto : DtoBase
    {
        /// <summary>
        /// Получает или задает значение представляющее
        /// список счетов декларанта
        /// </summary>
        public List<Account> Accounts { get; set; }
    }
}
