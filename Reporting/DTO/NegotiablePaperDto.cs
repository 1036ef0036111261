using System;
using System.Collections.Generic;
namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Inherits ShareInBusinessDto, so this page also carries the ShareInBusiness list.
    /// </summary>
    [Serializable]
    public class NegotiablePaperDto : ShareInBusinessDto
    {
        /// <summary>
        /// Получает или задает список других ценных бумаг декларанта 
        /// </summary>
        public List<NegotiablePaper> NegotiablePaper { get; set; }

        public double TotalCost { get; set; }
    }
}
