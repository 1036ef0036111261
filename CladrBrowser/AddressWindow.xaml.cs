/*
 * Shows an address dialog with four cascading lists (Регион, Район, Город, Улица) filled from the
 * tree under DbEngine.Singletone.Корень, plus free-text fields for the rest of the address. The
 * constructor hides flagged rows, fills every level and copies the given address into the fields.
 * A change at one level refills only the levels below it, and OK turns the field texts into
 * Результат.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CladrBrowser;
using CladrBrowser.DbModel;

namespace Cladr
{
    /// <summary>
    /// Окно выбора адреса: страна, регион, район, город и улица из КЛАДР (или набранные вручную), дом, корпус,
    /// строение, квартира, дополнительная информация.
    /// </summary>
    public partial class AddressWindow : Window
    {
        private readonly ComboBox[] уровни;
        /// <summary>
        /// Kinds matched against Объект.Вид; entry i must describe уровни[i], so both arrays keep
        /// the same order.
        /// </summary>
        private static readonly string[] Виды = { "Регион", "Район", "Город", "Улица" };

        public AddressWindow(ИнтерфейсАдреса адрес, List<ИнтерфейсАдреса> адреса, IEnumerable<KeyValuePair<string, string>> страны, ПоляАдреса скрытые)
        {
            InitializeComponent();
            уровни = new[] { Регион, Район, Город, Улица };
            Адреса.ItemsSource = адреса;
            Страна.ItemsSource = страны?.Select(с => с.Value).ToList();
            // Each flag set in скрытые collapses its row; e.g. Дом | Квартира (2 | 8 = 10) hides
            // СтрокаДом and СтрокаКвартира and leaves the other two visible.
            foreach (var строка in new[] { (ПоляАдреса.Город, СтрокаГород), (ПоляАдреса.Дом, СтрокаДом), (ПоляАдреса.Корпус, СтрокаКорпус), (ПоляАдреса.Квартира, СтрокаКвартира) })
            {
                if (скрытые.HasFlag(строка.Item1))
                {
                    строка.Item2.Visibility = Visibility.Collapsed;
                }
            }
            Заполнить(0);
            Показать(адрес);
        }

        /// <summary>
        /// Выбранный адрес.
        /// </summary>
        public АдресКладр Результат { get; private set; }

        /// <summary>
        /// Списки уровней начиная с <paramref name="первый"/>: объекты КЛАДР внутри выбранного выше.
        /// </summary>
        private void Заполнить(int первый)
        {
            var узел = DbEngine.Singletone.Корень;
            // Walks down from the root: levels before первый are not refilled, but their selection
            // still narrows узел. When a level has no Объект selected, узел stays at the nearest
            // selected ancestor, so with a Регион chosen and no Район, Город lists that Регион's
            // Все() items of kind Город.
            for (var i = 0; i < уровни.Length; i++)
            {
                if (i >= первый)
                {
                    уровни[i].ItemsSource = узел.Все().Where(о => о.Вид == Виды[i]).ToList();
                }
                узел = уровни[i].SelectedItem as Объект ?? узел;
            }
        }

        /// <summary>
        /// Поля окна из адреса; уровни сверху вниз, чтобы каждый выбор уточнял списки ниже.
        /// </summary>
        private void Показать(ИнтерфейсАдреса адрес)
        {
            // A null address clears the fields by showing an empty АдресКладр, whose properties
            // are all null.
            var а = адрес ?? new АдресКладр();
            Страна.Text = а.Страна;
            Регион.Text = а.Регион;
            Район.Text = а.Район;
            Город.Text = а.Город;
            Улица.Text = а.Улица;
            Индекс.Text = а.Индекс;
            Дом.Text = а.Дом;
            Корпус.Text = а.Корпус;
            Строение.Text = а.Строение;
            Квартира.Text = а.Квартира;
            ДополнительнаяИнформация.Text = а.ДополнительнаяИнформация;
        }

        private void Уровень_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refills only the levels after the one that changed; IndexOf yields -1 for a sender
            // outside уровни, which becomes 0 and refills all levels.
            Заполнить(Array.IndexOf(уровни, sender) + 1);
            var объект = ((ComboBox)sender).SelectedItem as Объект;
            // An object without Индекс leaves the current text, so an index typed earlier
            // survives.
            if (объект?.Индекс != null)
            {
                Индекс.Text = объект.Индекс;
            }
        }

        private void Адреса_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Показать(Адреса.SelectedItem as ИнтерфейсАдреса);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // HashCode and Invalid keep their defaults (0, false), and Результат stays null unless
            // OK is pressed.
            Результат = new АдресКладр
            {
                Страна = Страна.Text,
                Индекс = Индекс.Text,
                Регион = Регион.Text,
                Район = Район.Text,
                Город = Город.Text,
                Улица = Улица.Text,
                Дом = Дом.Text,
                Корпус = Корпус.Text,
                Строение = Строение.Text,
                Квартира = Квартира.Text,
                ДополнительнаяИнформация = ДополнительнаяИнформация.Text
            };
            DialogResult = true;
        }
    }
}
