using System;
using System.Collections.Generic;
namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// NegotiablePaperDto derives from this class, so changes here reach both.
    /// </summary>
    [Serializable]
    public class ShareInBusinessDto : DtoBase
    {
        /// <summary>
        /// Получает или задает значение представляющее список 
        /// доли декларанта в коммерческих организациях
        /// </summary>
        public List<ShareInBusiness> ShareInBusiness { get; set; }
    }
}
