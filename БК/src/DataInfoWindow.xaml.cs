/*
 * Dialog that lists field-status items and closes on Escape or on a fast double click on an item.
 * A double click stores that item's Uri in RedirectUri for the caller to read once the window is
 * closed. GridTitle is a dependency property, so XAML can bind the status bar text to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using БК.МодельДанных.Управление;
namespace БК
{
    /// <summary>
    /// Interaction logic for DataInfoWindow.xaml
    /// </summary>
    public partial class DataInfoWindow : Window
    {
        /// <summary>
        /// Интересующие нас команды
        /// </summary>
        public static readonly RoutedUICommand CancelCommand;
        /// <summary>
        /// Time of the previous left click on an item, in DateTime ticks, used to tell a double
        /// click from two single clicks.
        /// </summary>
        private long _lastClickTicks;
        static DataInfoWindow()
        {
            CancelCommand = new RoutedUICommand("Cancel", "Cancel", typeof(DataInfoWindow));
            GridTitleProperty = DependencyProperty.Register("GridTitle", typeof(string), typeof(DataInfoWindow));
            // The binding is registered for the class, so Escape raises CancelCommand in every
            // DataInfoWindow without per-instance markup.
            CommandManager.RegisterClassInputBinding(typeof(DataInfoWindow), new InputBinding(CancelCommand, new KeyGesture(Key.Escape)));
        }

        public DataInfoWindow()
        {
            this.InitializeComponent();
        }
        #region Отмена и закрытие окна (Esc)
        private void OnCanExecuteCancelCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void OnExecuteCancelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Marks the dialog as cancelled, as opposed to the redirect path, which closes without
            // setting DialogResult.
            this.DialogResult = false;
            this.Close();
            e.Handled = true;
        }
        #endregion
        #region Название в статус-баре
        /// <summary>
        /// Название (где найдены подсказки), которое мы выводим в строке статуса.
        /// </summary>
        public string GridTitle
        {
            get { return (string)GetValue(GridTitleProperty); }
            set { SetValue(GridTitleProperty, value); }
        }
        public static DependencyProperty GridTitleProperty;
        #endregion

        #region Обработка событий окна

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Адрес, выбранный двойным щелчком по ссылке в дереве.
        /// </summary>
        public Uri RedirectUri { get; private set; }

        #region MyRegion
        private void PART_TextBlock_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var nowTicks = DateTime.Now.Ticks;
            // Ticks are 100 ns each, so 3000000 ticks is 0.3 s; a click at t=1.0 s followed by one
            // at t=1.2 s counts as a double click.
            if (nowTicks - _lastClickTicks < 3000000)
            {
                var element = (TextBlock)sender;
                // The item's DataContext must be a СтатусПолей, or the cast throws; a Значение
                // that is not a Uri leaves RedirectUri null.
                this.RedirectUri = ((СтатусПолей)element.DataContext).Значение as Uri;
                this.Close();
            }
            // Updated after every click, so in a quick series each click is measured against the
            // one just before it.
            _lastClickTicks = nowTicks;
        }
        #endregion
    }
}
