using System;

namespace CladrBrowser
{
    /// <summary>
    /// Адрес, который вводится и проверяется по КЛАДР.
    /// </summary>
    public interface ИнтерфейсАдреса
    {
        string Страна { get; }
        string Индекс { get; }
        string Регион { get; }
        string Район { get; }
        string Город { get; }
        string Улица { get; }
        string Дом { get; }
        string Корпус { get; }
        string Строение { get; }
        string Квартира { get; }
        string ДополнительнаяИнформация { get; }
        uint HashCode { get; }
        /// <summary>
        /// Адрес не найден в КЛАДР.
        /// </summary>
        bool Invalid { get; set; }
        bool IsEmpty { get; }
    }

    /// <summary>
    /// Данные события изменения адреса.
    /// </summary>
    public class ChangeAddressArgs : EventArgs
    {
        public ChangeAddressArgs(ИнтерфейсАдреса старыйАдрес, ИнтерфейсАдреса новыйАдрес)
        {
            СтарыйАдрес = старыйАдрес;
            НовыйАдрес = новыйАдрес;
        }

        public ИнтерфейсАдреса СтарыйАдрес { get; private set; }
        public ИнтерфейсАдреса НовыйАдрес { get; private set; }
    }

    /// <summary>
    /// Поля адреса, которые можно скрыть при вводе.
    /// </summary>
    [Flags]
    public enum ПоляАдреса
    {
        Город = 1,
        Дом = 2,
        Корпус = 4,
        Квартира = 8
    }
}
