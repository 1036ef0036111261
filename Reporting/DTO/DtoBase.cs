using System;
using System.Xml;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Fields common to every page DTO. [Serializable] is not inherited, so each derived DTO must
    /// carry its own attribute.
    /// </summary>
    [Serializable]
    public abstract class DtoBase
    {
        /// <summary>
        /// Получает или задает сведения о документе
        /// </summary>
        public XmlDocument Xml { get; set; }
        /// <summary>
        /// Значение времени формирования печатной формы декларации 
        /// </summary>
        public DateTime PrintingTime { get; set; }
        /// <summary>
        /// Получает или задает значение указывающее,
        /// на кого заполняется декларация
        /// </summary>
        public Ownership Ownership { get; set; }
        /// <summary>
        /// Получает или задает данные поясняющей информации для декларанта
        /// </summary>
        public ReserveData ReserveData { get; set; }
    }
}
