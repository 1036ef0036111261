using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace БК.Страницы
{
    /// <summary>
    /// Страница раздела справки, состоящего из подразделов: заголовок раздела и ссылки на подразделы.
    /// Раздел (<see cref="Раздел"/>) страница получает в Tag, справку — в DataContext
    /// </summary>
    public class ГруппаРазделов : Page, IProvideCustomContentState
    {
        /// <summary>
        /// F5 is marked handled in the preview phase so it never reaches the navigation host, which
        /// would otherwise refresh the page.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.F5)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Переход к подразделу по ссылке (подраздел — DataContext ссылки)
        /// </summary>
        protected void Подраздел_Click(object sender, RoutedEventArgs e)
        {
            // A link whose DataContext is not a Раздел, or a page not hosted by navigation, does
            // nothing. The справка goes along as navigation state.
            var подраздел = ((FrameworkContentElement)sender).DataContext as Раздел;
            if (NavigationService != null && подраздел != null)
            {
                NavigationService.Navigate(подраздел.Uri, DataContext);
            }
        }

        /// <summary>
        /// The journal keeps this state, so going back restores the same справка and раздел.
        /// </summary>
        CustomContentState IProvideCustomContentState.GetContentState()
        {
            return new PageCustomContentState(DataContext, Tag as Раздел);
        }
    }

    /// <summary>
    /// Раздел 3. Сведения об имуществе
    /// </summary>
    public partial class Имущество : ГруппаРазделов
    {
        public Имущество()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Раздел 5. Сведения о ценных бумагах
    /// </summary>
    public partial class СведенияОЦенныхБумагах : ГруппаРазделов
    {
        public СведенияОЦенныхБумагах()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Раздел 6. Сведения об обязательствах имущественного характера
    /// </summary>
    public partial class Обязательства : ГруппаРазделов
    {
        public Обязательства()
        {
            InitializeComponent();
        }
    }
}
