/*
 * Holds an address as settable strings, copies one from any ИнтерфейсАдреса, and formats it as one
 * comma-separated line; IsEmpty and ТекстАдреса both ignore values that are null or whitespace.
 */
using System.Linq;

namespace CladrBrowser
{
    /// <summary>
    /// Адрес, набранный в окне выбора адреса.
    /// </summary>
    public class АдресКладр : ИнтерфейсАдреса
    {
        public АдресКладр()
        {
        }

        /// <summary>
        /// Копия адреса.
        /// </summary>
        public АдресКладр(ИнтерфейсАдреса адрес)
        {
            // Copies every member including HashCode and Invalid; a null адрес throws
            // NullReferenceException here.
            Страна = адрес.Страна;
            Индекс = адрес.Индекс;
            Регион = адрес.Регион;
            Район = адрес.Район;
            Город = адрес.Город;
            Улица = адрес.Улица;
            Дом = адрес.Дом;
            Корпус = адрес.Корпус;
            Строение = адрес.Строение;
            Квартира = адрес.Квартира;
            ДополнительнаяИнформация = адрес.ДополнительнаяИнформация;
            HashCode = адрес.HashCode;
            Invalid = адрес.Invalid;
        }

        public string Страна { get; set; }
        public string Индекс { get; set; }
        public string Регион { get; set; }
        public string Район { get; set; }
        public string Город { get; set; }
        public string Улица { get; set; }
        public string Дом { get; set; }
        public string Корпус { get; set; }
        public string Строение { get; set; }
        public string Квартира { get; set; }
        public string ДополнительнаяИнформация { get; set; }
        public uint HashCode { get; set; }
        public bool Invalid { get; set; }

        public bool IsEmpty
        {
            get
            {
                // True only when all eleven text fields are null or whitespace; HashCode and
                // Invalid are not checked.
                return new[] { Страна, Индекс, Регион, Район, Город, Улица, Дом, Корпус, Строение, Квартира, ДополнительнаяИнформация }
                    .All(string.IsNullOrWhiteSpace);
            }
        }

        public override string ToString()
        {
            return ТекстАдреса(this);
        }

        /// <summary>
        /// Адрес одной строкой в принятом порядке: индекс, страна, регион, район, город, улица, дом, корпус,
        /// строение, квартира, дополнительная информация. Номер без обозначения получает его ("д. 19").
        /// </summary>
        public static string ТекстАдреса(ИнтерфейсАдреса адрес)
        {
            // null gives an empty string rather than an exception, so ToString and callers can
            // pass an unset address.
            if (адрес == null)
            {
                return string.Empty;
            }
            var части = new[]
            {
                адрес.Индекс, адрес.Страна, адрес.Регион, адрес.Район, адрес.Город, адрес.Улица,
                Номер("д. ", адрес.Дом), Номер("корп. ", адрес.Корпус), Номер("стр. ", адрес.Строение),
                Номер("кв. ", адрес.Квартира), адрес.ДополнительнаяИнформация
            };
            // Blank parts are dropped and the rest trimmed before joining, so no doubled
            // separators appear; e.g. Индекс "170000", Город "Тверь", Дом "5" gives "170000,
            // Тверь, д. 5".
            return string.Join(", ", части.Where(ч => !string.IsNullOrWhiteSpace(ч)).Select(ч => ч.Trim()));
        }

        private static string Номер(string обозначение, string номер)
        {
            // Adds the prefix only when the trimmed number starts with a digit: " 7" becomes "д.
            // 7" and "5А" becomes "д. 5А", while "литера Б" comes back unchanged and untrimmed, to
            // be trimmed by ТекстАдреса.
            return string.IsNullOrWhiteSpace(номер) || !char.IsDigit(номер.Trim()[0]) ? номер : обозначение + номер.Trim();
        }
    }
}
