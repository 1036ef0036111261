/*
 * Holds a declaration's reserve data in fields with Russian names and converts it to the
 * QRLib.Data.ReserveData type through an explicit cast, copying fields one by one and mapping the
 * report-type and ownership enums by switch. The nested Address class packs eleven address parts
 * into one string joined by "&" and splits such a string back into parts. SerializeToString and
 * Parse are paired: Parse accepts only exactly eleven fragments, so the two must agree on the
 * separator and the part order.
 */
using System.Linq;
using System;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Класс, содержащий резервные данные.
    /// </summary>
    [Serializable]
    public class ReserveData
    {
        /// <summary>
        /// Тип справки.
        /// </summary>
        public SpravkaType ТипСправки;

        /// <summary>
        /// Фамилия Имя Отчество.
        /// </summary>
        public string Фио;

        /// <summary>
        /// Дата рождения.
        /// </summary>
        public DateTime ДатаРождения;

        /// <summary>
        /// Серия и номер удостоверения личности.
        /// </summary>
        public string УдостоверениеЛичностиСерияНомер;

        /// <summary>
        /// Дата выдачи удостоверения личности.
        /// </summary>
        public DateTime УдостоверениеЛичностиДатаВыдачи;
        
        /// <summary>
        /// Начало отчетного периода.
        /// </summary>
        public DateTime ОтчетныйПериодНачало;

        /// <summary>
        /// ДатаОтчета.
        /// </summary>
        public DateTime ДатаОтчета;

        /// <summary>
        /// На кого заполняется.
        /// </summary>
        public Ownership ЗаполняетсяНа;

        /// <summary>
        /// ФИО лица, о котором заполняется справка.
        /// </summary>
        public string РодственникФио;

        /// <summary>
        /// Дата рождения лица, о котором заполняется справка.
        /// </summary>
        public DateTime РодственникДатаРождения;

        /// <summary>
        /// Адрес регистрации.
        /// </summary>
        public string РегистрацияАдрес;

        /// <summary>
        /// Название организации, в которой работает декларант. Поле может быть пустым.
        /// </summary>
        public string ЗанятостьНазваниеОрганизации;

        /// <summary>
        /// Должность, которую занимает декларант в организации Занятость.
        /// Поле может быть пустым.
        /// </summary>
        public string ЗанятостьДолжность;

        /// <summary>
        /// Explicit conversion, so callers must write a cast. Plain fields are copied directly, and
        /// the two enum fields are mapped separately below.
        /// </summary>
        public static explicit operator QRLib.Data.ReserveData(ReserveData src)
        {
            var dst = new QRLib.Data.ReserveData()
            {
                Fio = src.Фио,
                Birthday = src.ДатаРождения,
                PassportData = src.УдостоверениеЛичностиСерияНомер,
                PassportIssueDate = src.УдостоверениеЛичностиДатаВыдачи,
                AccountingPeriodStart = src.ОтчетныйПериодНачало,
                AccountingDate = src.ДатаОтчета,
                FamilyMemberFio = src.РодственникФио,
                FamilyMemberBirthday = src.РодственникДатаРождения,
                Address = src.РегистрацияАдрес,
                OrganizationName = src.ЗанятостьНазваниеОрганизации,
                OrganizationPost = src.ЗанятостьДолжность
            };

            // Only the two listed SpravkaType values set SpecificType. Any other value leaves it
            // unassigned by this method.
            switch (src.ТипСправки)
            {
                case SpravkaType.Уточняющая:
                    dst.SpecificType = QRLib.DocSpecificEnumType.Corrective;
                    break;
                case SpravkaType.Основная:
                    dst.SpecificType = QRLib.DocSpecificEnumType.Main;
                    break;
            }

            // Wife and Husband both map to Spouse. Ownership values not listed here leave CostType
            // unassigned by this method.
            switch (src.ЗаполняетсяНа)
            {
                case Ownership.Self:
                    dst.CostType = QRLib.CostEnumType.Declarant;
                    break;

                case Ownership.Wife:
                case Ownership.Husband:
                    dst.CostType = QRLib.CostEnumType.Spouse;
                    break;

                case Ownership.Child:
                    dst.CostType = QRLib.CostEnumType.Child;
                    break;
            }

            return dst;
        }

        /// <summary>
        /// Адрес, специальный класс.
        /// </summary>
        public class Address
        {
            /// <summary>
            /// No part may contain the separator itself. Otherwise Parse would get more than eleven
            /// fragments and reject the string.
            /// </summary>
            private const string Separator = "&";

            public string Страна { get; private set; }
            public string Индекс { get; private set; }
            public string Регион { get; private set; }
            public string Район { get; private set; }
            public string Город { get; private set; }
            public string Улица { get; private set; }
            public string Дом { get; private set; }
            public string Корпус { get; private set; }
            public string Строение { get; private set; }
            public string Квартира { get; private set; }
            public string ДопИнформация { get; private set; }

            /// <summary>
            /// The constructor is private, so instances come only from Parse.
            /// </summary>
            private Address()
            {
            }

            /// <summary>
            /// Сериализация адреса в строку, со значением 'НераспознанныйАдрес' в качестве резервного варианта
            /// </summary>
            public static string SerializeToString(
                string _Страна,
                string _Индекс,
                string _Регион,
                string _Район,
                string _Город,
                string _Улица,
                string _Дом,
                string _Корпус,
                string _Строение,
                string _Квартира,
                string _ДопИнформация,
                string _НераспознанныйАдрес)
            {
                // Защита от дурака
                var elements = new[]
                {
                    _Страна, _Индекс, _Регион, _Район, _Город, _Улица, _Дом, _Корпус, _Строение, _Квартира, _ДопИнформация
                };

                // A part that contains the separator makes the joined string ambiguous. For
                // example, a street "A&B" would split into twelve fragments. In that case the
                // caller's fallback string is returned unchanged instead.
                if (elements.Any(s => !string.IsNullOrEmpty(s) && s.Contains(Separator)))
                {
                    return _НераспознанныйАдрес;
                }

                // string.Join writes null parts as empty segments, and eleven parts always give
                // ten separators. So all-empty input yields "&&&&&&&&&&", which Parse reads back
                // as eleven empty strings; null parts do not come back as null.
                return string.Join(Separator, new []
                {
                    _Страна, _Индекс, _Регион, _Район, _Город, _Улица, _Дом, _Корпус, _Строение, _Квартира, _ДопИнформация
                });
            }

            /// <summary>
            /// Десериализация строки в объект Address.
            /// </summary>
            public static Address Parse(string str)
            {
                // StringSplitOptions.None keeps empty segments, so each part stays at its fixed
                // position. A null str throws here.
                var fragments = str.Split(new[] {Separator}, StringSplitOptions.None);
                // Any other count returns null. For example, a fallback string with no "&" splits
                // into one fragment.
                if (fragments.Length == 11)
                {
                    // The index order must match the argument order of SerializeToString.
                    var address = new Address
                    {
                        Страна = fragments[0],
                        Индекс = fragments[1],
                        Регион = fragments[2],
                        Район = fragments[3],
                        Город = fragments[4],
                        Улица = fragments[5],
                        Дом = fragments[6],
                        Корпус = fragments[7],
                        Строение = fragments[8],
                        Квартира = fragments[9],
                        ДопИнформация = fragments[10]
                    };
                    return address;
                }
                return null;
            }
        }
    }
}
