using System;

namespace QRLib.Data
{
    /// <summary>
    /// Резервные данные справки, которые печатаются в первом QR-коде каждой страницы
    /// </summary>
    public class ReserveData
    {
        /// <summary>
        /// Фамилия Имя Отчество декларанта
        /// </summary>
        public string Fio { get; set; }

        /// <summary>
        /// Дата рождения декларанта
        /// </summary>
        public DateTime Birthday { get; set; }

        /// <summary>
        /// Серия и номер удостоверения личности
        /// </summary>
        public string PassportData { get; set; }

        /// <summary>
        /// Дата выдачи удостоверения личности
        /// </summary>
        public DateTime PassportIssueDate { get; set; }

        /// <summary>
        /// Начало отчетного периода
        /// </summary>
        public DateTime AccountingPeriodStart { get; set; }

        /// <summary>
        /// Дата отчета
        /// </summary>
        public DateTime AccountingDate { get; set; }

        /// <summary>
        /// ФИО лица, о котором заполняется справка
        /// </summary>
        public string FamilyMemberFio { get; set; }

        /// <summary>
        /// Дата рождения лица, о котором заполняется справка
        /// </summary>
        public DateTime FamilyMemberBirthday { get; set; }

        /// <summary>
        /// Адрес регистрации
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Название организации, в которой работает декларант
        /// </summary>
        public string OrganizationName { get; set; }

        /// <summary>
        /// Должность декларанта
        /// </summary>
        public string OrganizationPost { get; set; }

        /// <summary>
        /// Основная или уточняющая справка
        /// </summary>
        public DocSpecificEnumType SpecificType { get; set; }

        /// <summary>
        /// На кого заполняется справка
        /// </summary>
        public CostEnumType CostType { get; set; }
    }
}
