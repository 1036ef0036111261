namespace ZendaRen.SpravkaBK.Contracts
{
    public abstract class BaseZipArc
    {
        /// <summary>
        /// Признак того, архиватор должен работать с закодированными в Base64 строками
        /// </summary>
        protected bool _isUseBase64Encoding;
        /// <summary>
        /// Создает новый экземпляр BaseZipArc с указанным признаком использования кодировки Base64
        /// </summary>
        /// <param name="isUseBase64Encoding">Улавливает ли экземпляр закодированные в Base64 данные</param>
        public BaseZipArc(bool isUseBase64Encoding)
        {
            // Derived archivers read this to choose between Base64 text and one character per
            // compressed byte.
            _isUseBase64Encoding = isUseBase64Encoding;
        }
    }
}
