using System;
using System.Collections.Generic;
namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Real estate page data. The RealAsset list stays null until assigned.
    /// </summary>
    [Serializable]
    public class RealAssetDto : DtoBase
    {
        /// <summary>
        /// Получает или задает значение представляющее
        /// список недвижымого имущества декларанта
        /// </summary>
        public List<RealAsset> RealAsset { get; set; }
    }
}
