namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Дата (ссылочный тип: отсутствие даты — null).
    /// </summary>
    public class Date
    {
        public Date(DateTime value)
        {
            Value = value;
        }

        /// <summary>
        /// Текущие дата и время.
        /// </summary>
        public static Date Now
        {
            get { return new Date(DateTime.Now); }
        }

        /// <summary>
        /// Значение даты.
        /// </summary>
        public DateTime Value { get; private set; }
    }
}
