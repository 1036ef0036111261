using System;
using System.Collections.Generic;
namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Movable property page data. The Movable list stays null until assigned.
    /// </summary>
    [Serializable]
    public class MovableDto : DtoBase
    {
        /// <summary>
        /// Получает или задает значение представляющее 
        /// список движимого имущества декларанта
        /// </summary>
        public List<Movable> Movable { get; set; }
    }
}
