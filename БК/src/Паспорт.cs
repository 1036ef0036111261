/*
 * Models a passport as a kind of identity document, adding a division code and passport-specific
 * validation. Validate gathers the base document results and adds checks on birth and issue dates.
 * It then appends the results of the overridden series and number checks. Missing values are
 * errors, and implausible ones are warnings. Spaces in the series are stripped on every change,
 * and again inside the series check.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;

namespace БК
{
    using System.ObjectModel.DataProcessing;

    /// <summary>
    /// Модель данных паспорта.
    /// </summary>
    public class Паспорт : ДокументУдостоверяющийЛичность
    {
        /// <summary>
        /// Implements <see cref="ДокументУдостоверяющийЛичность.Тип"/> getter. 
        /// </summary>
        [Код("тип")]
        public override ТипДокументаУдостоверяющегоЛичность Тип { get { return ТипДокументаУдостоверяющегоЛичность.Паспорт; } }

        /// <summary>
        /// Код подразделения для документов, по которым необходимо его указание.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public String КодПодразделения { get; set; }

        /// <summary>
        /// Конструктор класса "Паспорт".
        /// </summary>
        public Паспорт() { }
        /// <summary>
        /// Конструктор класса "Паспорт" с явным заданием базовой части паспорта.
        /// </summary>
        /// <param name="source">Базовая часть паспорта.</param>
        public Паспорт(ДокументУдостоверяющийЛичность source) : base(source)
        {
            // The base constructor copies the shared document part. The division code exists only
            // on passports, so it is copied only when the source is itself a Паспорт.
            var p = source as Паспорт;
            if (p != null)
            {
                this.КодПодразделения = p.КодПодразделения;
            }
        }

        #region Валидация

        public override Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>[] Validate(Context<System.ObjectModel.DataProcessing.IDataErrorInfoProvider, Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>[]> context = null)
        {
            var list = new List<Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>>();
            list.AddRange(base.Validate(context));
            // DateTime.MinValue marks an unfilled date. Missing dates are errors, and the later
            // checks skip them.
            if (this.ДатаРождения == DateTime.MinValue)
            {
                list.Add(Tuple.Create(System.ObjectModel.DataProcessing.DataErrorInfoState.Error, "Не заполнено значение.", СвойствоДатаРождения.Name, (object)this));
            }
            // A birth date on or before today minus 100 years gives a warning, not an error.
            var hundredYearsAgo = DateTime.Today.AddYears(-100);
            if (this.ДатаРождения != DateTime.MinValue && this.ДатаРождения <= hundredYearsAgo)
            {
                list.Add(Tuple.Create(System.ObjectModel.DataProcessing.DataErrorInfoState.Warning, "Возраст не может быть больше 100 лет", СвойствоДатаРождения.Name, (object)this));
            }
            if (this.ДатаРождения != DateTime.MinValue && this.ДатаРождения > DateTime.Today)
            {
                list.Add(Tuple.Create(System.ObjectModel.DataProcessing.DataErrorInfoState.Warning, "Дата не может быть больше текущей", СвойствоДатаРождения.Name, (object)this));
            }
            if (this.ДатаВыдачи != DateTime.MinValue && this.ДатаВыдачи > DateTime.Today)
            {
                list.Add(Tuple.Create(System.ObjectModel.DataProcessing.DataErrorInfoState.Warning, "Дата не может быть больше текущей", СвойствоДатаВыдачи.Name, (object)this));
            }
            if (this.ДатаВыдачи == DateTime.MinValue)
            {
                list.Add(Tuple.Create(System.ObjectModel.DataProcessing.DataErrorInfoState.Error, "Не заполнено значение", СвойствоДатаВыдачи.Name, (object)this));
            }
            // Also matches an equal issue and birth date. An unfilled issue date is excluded,
            // since it would otherwise always be earlier than the birth date.
            if (this.ДатаВыдачи <= this.ДатаРождения)
            {
                if (this.ДатаВыдачи != DateTime.MinValue)
                {
                    list.Add(Tuple.Create(System.ObjectModel.DataProcessing.DataErrorInfoState.Warning, "Дата выдачи не может быть меньше, чем дата рождения", СвойствоДатаВыдачи.Name, (object)this));
                }
            }
            //Проверка на возраст в 14 лет.
            if ((ДатаВыдачи - ДатаРождения).TotalDays / 365.0 < 14)
            {
                if (this.ДатаВыдачи != DateTime.MinValue)
                {
                    list.Add(Tuple.Create(DataErrorInfoState.Warning, "Паспорт не может быть выдан раньше 14-ти лет", СвойствоДатаВыдачи.Name, (object)this));
                }
            }
            // Issue dates before the fixed cutoff in the code give a warning.
            if (this.ДатаВыдачи != DateTime.MinValue && this.ДатаВыдачи < new DateTime(1990, 1, 1))
            {
                list.Add(Tuple.Create(DataErrorInfoState.Warning, "Дата выдачи паспорта не может быть ранее 1990 года", СвойствоДатаВыдачи.Name, (object)this));
            }
            //Добавление в список сообщений о невалидности, ошибках и предупреждениях серии и номера паспорта.
            list.AddRange(this.ПроверитьСерию(this.Серия));
            // Each check returns its own list, and this method adds their entries after the date
            // messages.
            list.AddRange(this.ПроверитьНомер(this.Номер));
            return list.ToArray();
        }

        /// <summary>
        /// Removes only the space character everywhere. Trim then drops other whitespace at the
        /// ends. For example, "45 06" becomes "4506", and null stays null.
        /// </summary>
        private string RemoveInnerSpaces(string source)
        {
            if (source != null)
            {
                source = source.Replace(" ", "");
                return source.Trim();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Класс Паспорт "переопределяет" этот метод виртульного базового класса для паспортов, т.к. нумерация паспартов отличается.
        /// </summary>
        /// <param name="value">Номер документа.</param>
        protected override IList<Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>> ПроверитьНомер(string value)
        {
            //Нормализуем
            value = value.TrimIfNotNull();
            var list = new List<Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>>();
            // Adds whatever Validator.IsNullOrEmpty reports for a missing number. The format
            // checks below run for any non-null value.
            list.AddRange(Validator.IsNullOrEmpty(value, System.ObjectModel.DataProcessing.DataErrorInfoState.Error, "Номер паспорта не может быть пустым.", СвойствоНомер.Name, this));
            //Строка не пустая. Проверяем
            if (value != null)
            {
                var hasNonDigit = false;
                // Stops at the first non-digit, so "12a4b6" gives one warning. char.IsDigit
                // accepts any Unicode decimal digit, not only ASCII.
                for (int i = 0; i < value.Length; ++i)
                {
                    if (!char.IsDigit(value[i]))
                    {
                        list.Add(Tuple.Create(DataErrorInfoState.Warning, "Номер паспорта может содержать только цифры.", СвойствоНомер.Name, (object)this));
                        hasNonDigit = true;
                        break;
                    }
                }
                // The length is checked only for all-digit values, so each number gets at most one
                // format warning. For example, "12345" gets the length warning.
                if (!hasNonDigit && value.Length != 6)
                {
                    list.Add(Tuple.Create(DataErrorInfoState.Warning, "Номер паспорта может содержать только 6 цифр.", СвойствоНомер.Name, (object)this));
                }
            }
            return list;
        }

        /// <summary>
        /// Класс Паспорт "переопределяет" этот метод виртульного базового класса для паспортов, т.к. серии паспартов могут оказаться числовыми .
        /// </summary>
        /// <param name="value">Серия документа.</param>
        protected override IList<Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>> ПроверитьСерию(string value)
        {
            //Нормализуем
            value = value.TrimIfNotNull();
            var list = new List<Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>>();
            // Unlike the number, the series has its inner spaces removed before checking, so "45
            // 06" counts as four digits and passes.
            list.AddRange(Validator.IsNullOrEmpty(value, System.ObjectModel.DataProcessing.DataErrorInfoState.Error, "Значение серии паспорта не может быть пустым.", СвойствоСерия.Name, this));
            if (value != null)
            {
                value = RemoveInnerSpaces(value);
                var hasNonDigit = false;
                for (int i = 0; i < value.Length; ++i)
                {
                    if (!char.IsDigit(value[i]))
                    {
                        list.Add(Tuple.Create(DataErrorInfoState.Warning, "Значение серии паспорта может содержать только цифры.", СвойствоСерия.Name, (object)this));
                        hasNonDigit = true;
                        break;
                    }
                }
                // As with the number, the length warning appears only when every character is a
                // digit. "450" gets it, while "45A6" gets only the digit warning.
                if (!hasNonDigit && value.Length != 4)
                {
                    list.Add(Tuple.Create(DataErrorInfoState.Warning, "Значение серии паспорта может содержать только 4 цифры.", СвойствоСерия.Name, (object)this));
                }
            }
            return list;
        }

        #endregion Валидация

        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Normalizes the series each time it is set. Assigning the stripped value raises this
            // handler again, but then no space remains, so the rewrite happens only once.
            if (ReferenceEquals(e.Property, Паспорт.СвойствоСерия))
            {
                if (Серия != null && Серия.Contains(" "))
                {
                    Серия = RemoveInnerSpaces(Серия);
                }
            }
        }
        #region Данные логгера.

        /// <summary>
        /// Данные логгера.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        #endregion
    }
}
