using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CladrBrowser;
using CladrBrowser.DbModel;

namespace Cladr
{
    /// <summary>
    /// Поле адреса: адрес одной строкой и кнопка, открывающая окно выбора адреса по КЛАДР.
    /// </summary>
    public class CladrBrowser : ContentControl
    {
        /// <summary>
        /// Адрес, который показывается и редактируется. После выбора в окне получает новый объект
        /// (<see cref="АдресКладр"/>); привязка к свойству модели типа Адрес идёт через конвертер.
        /// </summary>
        public static readonly DependencyProperty АдресProperty = DependencyProperty.Register("Адрес", typeof(ИнтерфейсАдреса), typeof(CladrBrowser),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((CladrBrowser)d).текст.Text = MakeAddressText((ИнтерфейсАдреса)e.NewValue)));

        /// <summary>
        /// Поля адреса, которые не вводятся для этого свойства.
        /// </summary>
        public static readonly DependencyProperty СкрытыеПоляProperty = DependencyProperty.Register("СкрытыеПоля", typeof(ПоляАдреса), typeof(CladrBrowser));

        private readonly TextBox текст = new TextBox { IsReadOnly = true };

        public CladrBrowser()
        {
            var кнопка = new Button { Content = "...", Padding = new Thickness(6, 0, 6, 0), ToolTip = "Выбрать адрес" };
            кнопка.Click += (sender, args) => Выбрать();
            DockPanel.SetDock(кнопка, Dock.Right);
            Content = new DockPanel { Children = { кнопка, текст } };
        }

        public ИнтерфейсАдреса Адрес
        {
            get { return (ИнтерфейсАдреса)GetValue(АдресProperty); }
            set { SetValue(АдресProperty, value); }
        }

        public ПоляАдреса СкрытыеПоля
        {
            get { return (ПоляАдреса)GetValue(СкрытыеПоляProperty); }
            set { SetValue(СкрытыеПоляProperty, value); }
        }

        /// <summary>
        /// Адрес изменён пользователем.
        /// </summary>
        public event EventHandler<ChangeAddressArgs> AddressChanged;

        /// <summary>
        /// Владелец окна выбора адреса.
        /// </summary>
        public Window Owner { get; set; }

        /// <summary>
        /// Ранее введённые адреса, предлагаемые для повторного выбора.
        /// </summary>
        public List<ИнтерфейсАдреса> Адреса { get; set; }

        /// <summary>
        /// Страны (код, наименование), предлагаемые при вводе адреса.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> Countries { get; set; }

        /// <summary>
        /// Адрес одной строкой (для показа и печати).
        /// </summary>
        public static string MakeAddressText(ИнтерфейсАдреса address)
        {
            return АдресКладр.ТекстАдреса(address);
        }

        /// <summary>
        /// Проверка адреса по КЛАДР в фоне; <paramref name="callback"/> вызывается через <paramref name="dispatcher"/>.
        /// </summary>
        public static void CheckAddress(ИнтерфейсАдреса address, Action<ИнтерфейсАдреса> callback, bool пометить, Dispatcher dispatcher)
        {
            DbEngine.CheckAddress(address, callback, пометить, dispatcher);
        }

        private void Выбрать()
        {
            var окно = new AddressWindow(Адрес, Адреса, Countries, СкрытыеПоля) { Owner = Owner };
            if (окно.ShowDialog() != true)
            {
                return;
            }
            var старый = Адрес;
            SetCurrentValue(АдресProperty, окно.Результат);
            AddressChanged?.Invoke(this, new ChangeAddressArgs(старый, окно.Результат));
        }
    }
}
