using System;
using System.Collections.Generic;
namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Property obligations page data, on top of the shared DtoBase fields.
    /// </summary>
    [Serializable]
    public class RealAssetObligationDto : DtoBase
    {
        /// <summary>
        /// Получает или задает список объектов имущественных обязательств
        /// </summary>
        public List<RealAssetObligation> RealAssetObligation { get; set; }
    }
}
