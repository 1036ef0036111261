using System;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Исключение возникающее при ошибке заполнения или печати декларации
    /// </summary>
    public class DeclarationPrintingException : Exception
    {
        /// <summary>
        /// Получает содержимое которое приводит к ошибке
        /// </summary>
        public object Content { get; private set; }

        /// <summary>
        /// Content holds whatever the caller passed, null included, so handlers can show the object
        /// whose filling or printing failed.
        /// </summary>
        public DeclarationPrintingException(string message, Exception innerException, object content)
            : base(message, innerException)
        {
            Content = content;
        }
    }
}
