/*
 * Shows the term obligations of the current statement in a read-only grid and lets the user add,
 * edit, remove, copy, cut and paste them. A DataContext change stores the statement in the Справка
 * field, restores the saved column widths and rebuilds the grid. Each command that changes the
 * list calls UpdateView again, because the cells are one-way bindings set up row by row. Edits go
 * through a modal window working on a new object or a clone, and leaving the page saves the column
 * widths through the navigation content state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using БК.МодельДанных.Счета;

namespace БК.Страницы
{
    using System.ObjectModel.DataProcessing;
    using System.ObjectModel.DataProcessing.UI;

    /// <summary>
    /// Раздел 6.2. Срочные обязательства финансового характера
    /// </summary>
    public partial class СрочныеОбязательстваФинансовогоХарактера : Page, IProvideCustomContentState
    {
        private const string ФорматСуммы = "### ### ###\u00A0##0.00";

        /// <summary>
        /// Stays null until a DataContext that is a Справка arrives; UpdateView does nothing while
        /// it is null.
        /// </summary>
        private Справка Справка;

        public СрочныеОбязательстваФинансовогоХарактера()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking F5 as handled keeps the key from reaching the navigation host, where F5 would
        /// refresh the page.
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
        /// Заполняет таблицу обязательствами справки
        /// </summary>
        private void UpdateView()
        {
            if (Справка != null)
            {
                // Existing content is dropped and every row is rebuilt from the list, so the
                // display order always matches the list order.
                PART_View.ClearContent();
                for (int row = 0; row < Справка.СрочныеОбязательства.Count; row++)
                {
                    var обязательство = Справка.СрочныеОбязательства[row];
                    // This single-item tuple is the key that Обязательство(sender) later reads
                    // back from the row, its remove button and its context menu.
                    var tag = new Tuple<object>(обязательство);
                    // Column 0 holds the 1-based position, so the third record shows 3; rows are
                    // renumbered on every rebuild.
                    PART_View[row, 0].Value = row + 1;
                    PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;
                    PART_View[row, 0].IsReadOnly = true;
                    // Содержание обязательства с пояснениями (ToString обязательства)
                    PART_View[row, 1].SetBinding(DataGridCell.ValueProperty, обязательство, "", BindingMode.OneWay);
                    PART_View[row, 1].EllipsisVisibility = Visibility.Visible;
                    PART_View[row, 1].EllipsisClick += OnEllipsisClick;
                    PART_View[row, 1].DoubleClick += OnEllipsisClick;
                    // The cell tag is a different tuple type, Tuple<СрочноеОбязательство, string>.
                    // OnEllipsisClick casts to exactly that type, so the two places must change
                    // together.
                    PART_View[row, 1].Tag = Tuple.Create(обязательство, String.Empty);
                    // One-way bindings only display values. Changes are made on a copy in the edit
                    // window and put back into the list, after which the grid is rebuilt.
                    PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, обязательство, "ВтораяСторонаОбязательства", BindingMode.OneWay);
                    PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, обязательство, "ОснованиеВозникновения", BindingMode.OneWay);
                    PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, обязательство, "СуммаОбязательства", BindingMode.OneWay);
                    PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, обязательство, "РазмерОбязательства", BindingMode.OneWay);
                    PART_View[row, 6].SetBinding(DataGridCell.ValueProperty, обязательство, "УсловиеОбязательства", BindingMode.OneWay);
                    // Starts at column 1 because column 0 was already made read-only and centred
                    // above.
                    for (int column = 1; column < PART_View.ColumnCount; column++)
                    {
                        PART_View[row, column].IsReadOnly = true;
                        PART_View[row, column].TextWrapping = TextWrapping.Wrap;
                        PART_View[row, column].VerticalTextAlignment = VerticalAlignment.Center;
                    }
                    // Columns 4 and 5 hold the two amounts, so only those columns get the number
                    // format and right alignment.
                    PART_View[row, 4].StringFormat = PART_View[row, 5].StringFormat = ФорматСуммы;
                    PART_View[row, 4].HorizontalTextAlignment = PART_View[row, 5].HorizontalTextAlignment = TextAlignment.Right;
                    PART_View.RowDefinitions[row].Tag = tag;
                    PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
                    PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);
                    // Validation is started for each record as its row is built, so every record
                    // on screen is checked.
                    обязательство.ValidateAsync();
                }
                // The panel's own menu offers only paste, so a record can be pasted even when the
                // list has no rows.
                PART_Panel.ContextMenu = ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click));
            }
        }

        private ContextMenu CreateContextMenu(Tuple<object> tag)
        {
            // The row's tag is passed along with the items, and the handlers find their record
            // through Обязательство(sender).
            return ContextMenuTools.CreateContextMenu(tag, new List<ContextMenuTools.TMenuItem>
            {
                new ContextMenuTools.TMenuItem("Удалить запись", RemoveButton_Click, "MinusImage"),
                new ContextMenuTools.TMenuSeparator(),
                new ContextMenuTools.TMenuItem("Копировать запись", CopyButton_Click),
                new ContextMenuTools.TMenuItem("Вырезать запись", CutButton_Click),
                new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)
            });
        }

        private Button CreateRemoveButton(object tag)
        {
            // The button is not focusable, so clicking it leaves keyboard focus in the grid. Its
            // Tag carries the row tuple for RemoveButton_Click.
            var button = new Button
            {
                Focusable = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)Application.Current.Resources["Button:Minus"],
                Content = new Image { Source = (BitmapImage)Application.Current.Resources["MinusImage"] },
                Tag = tag,
                ToolTip = "Удалить запись"
            };
            button.Click += RemoveButton_Click;
            return button;
        }

        /// <summary>
        /// Обязательство строки, из которой вызвана команда (кнопка или контекстное меню)
        /// </summary>
        private static СрочноеОбязательство Обязательство(object sender)
        {
            // Returns null when the sender is not a FrameworkElement, has no Tuple<object> tag, or
            // holds something other than an obligation. Each caller checks for null before acting.
            var element = sender as FrameworkElement;
            var tag = element != null ? element.Tag as Tuple<object> : null;
            return tag != null ? tag.Item1 as СрочноеОбязательство : null;
        }

        /// <summary>
        /// Редактирует обязательство в окне и показывает его в таблице
        /// </summary>
        private void Изменить(СрочноеОбязательство обязательство, СрочноеОбязательство прежнее)
        {
            // The window edits the object passed in, which is either a new record or a clone. If
            // the user cancels, the list is left exactly as it was.
            var window = new EditWindow(обязательство) { Owner = MainWindow.Instance };
            if (window.ShowDialog() == true)
            {
                обязательство.CheckForErrors();
                // A null previous record means the new one is appended. Otherwise the edited clone
                // replaces the original at the same index, so the row keeps its position.
                if (прежнее == null)
                {
                    Справка.СрочныеОбязательства.Add(обязательство);
                }
                else
                {
                    Справка.СрочныеОбязательства[Справка.СрочныеОбязательства.IndexOf(прежнее)] = обязательство;
                }
                // After the rebuild, the grid gets focus and the accepted record is selected again
                // through its index in the list.
                UpdateView();
                PART_View.Focus();
                PART_View.Select(Справка.СрочныеОбязательства.IndexOf(обязательство), 1);
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            Изменить(new СрочноеОбязательство(), null);
        }

        private void OnEllipsisClick(object sender, DataGridCellEventArgs e)
        {
            if (e.Cell != null)
            {
                // The cell tag is the tuple set in UpdateView. The record is cloned so the dialog
                // works on a copy, and the original is replaced only when the user confirms.
                var прежнее = ((Tuple<СрочноеОбязательство, string>)e.Cell.Tag).Item1;
                Изменить((СрочноеОбязательство)прежнее.Clone(), прежнее);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var обязательство = Обязательство(sender);
            // The record is removed only after the user answers Yes.
            if (обязательство != null && MessageBox.Show("Вы действительно хотите удалить запись?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                Справка.СрочныеОбязательства.Remove(обязательство);
                UpdateView();
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            var обязательство = Обязательство(sender);
            if (обязательство != null)
            {
                ContextMenuTools.SetData(обязательство);
            }
        }

        private void CutButton_Click(object sender, RoutedEventArgs e)
        {
            var обязательство = Обязательство(sender);
            if (обязательство != null)
            {
                // Cut stores the record through ContextMenuTools.SetData first and then removes it
                // from the list, so it can still be pasted afterwards.
                ContextMenuTools.SetData(обязательство);
                Справка.СрочныеОбязательства.Remove(обязательство);
                UpdateView();
            }
        }

        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            // GetData returns null when nothing of this type is stored, and then nothing is added.
            // A pasted record goes to the end of the list.
            var обязательство = ContextMenuTools.GetData<СрочноеОбязательство>();
            if (обязательство != null)
            {
                Справка.СрочныеОбязательства.Add(обязательство);
                UpdateView();
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only a DataContext change reloads the page. A context that is not a Справка leaves
            // the field null and the grid as it was.
            if (ReferenceEquals(e.Property, DataContextProperty))
            {
                Справка = DataContext as Справка;
                // Widths are restored before the rebuild. These keys must match the ones written
                // in GetContentState, or saved widths are never read back.
                Update(НомерПоПорядку, "СрочныеОбязательстваФинансовогоХарактера:НомерПоПорядку");
                Update(СодержаниеОбязательства, "СрочныеОбязательстваФинансовогоХарактера:СодержаниеОбязательства");
                Update(КредиторДолжник, "СрочныеОбязательстваФинансовогоХарактера:КредиторДолжник");
                Update(ОснованиеВозникновения, "СрочныеОбязательстваФинансовогоХарактера:ОснованиеВозникновения");
                Update(СуммаОбязательства, "СрочныеОбязательстваФинансовогоХарактера:СуммаОбязательства");
                Update(РазмерОбязательства, "СрочныеОбязательстваФинансовогоХарактера:РазмерОбязательства");
                Update(УсловиеОбязательства, "СрочныеОбязательстваФинансовогоХарактера:УсловиеОбязательства");
                UpdateView();
            }
        }

        /// <summary>
        /// Called when navigating away from the page: the current column widths are written to the
        /// settings and saved. The statement and the section are then carried in the state for
        /// navigation back.
        /// </summary>
        CustomContentState IProvideCustomContentState.GetContentState()
        {
            Настройки.ТекущиеНастройки["СрочныеОбязательстваФинансовогоХарактера:НомерПоПорядку"] = НомерПоПорядку.Width;
            Настройки.ТекущиеНастройки["СрочныеОбязательстваФинансовогоХарактера:СодержаниеОбязательства"] = СодержаниеОбязательства.Width;
            Настройки.ТекущиеНастройки["СрочныеОбязательстваФинансовогоХарактера:КредиторДолжник"] = КредиторДолжник.Width;
            Настройки.ТекущиеНастройки["СрочныеОбязательстваФинансовогоХарактера:ОснованиеВозникновения"] = ОснованиеВозникновения.Width;
            Настройки.ТекущиеНастройки["СрочныеОбязательстваФинансовогоХарактера:СуммаОбязательства"] = СуммаОбязательства.Width;
            Настройки.ТекущиеНастройки["СрочныеОбязательстваФинансовогоХарактера:РазмерОбязательства"] = РазмерОбязательства.Width;
            Настройки.ТекущиеНастройки["СрочныеОбязательстваФинансовогоХарактера:УсловиеОбязательства"] = УсловиеОбязательства.Width;
            Настройки.ТекущиеНастройки.Save();
            return new PageCustomContentState(DataContext, Tag as Раздел);
        }

        private void Update(DataGridColumnDefinition target, string key)
        {
            // A missing key, or a value of any other type, fails the GridLength check, so the
            // width set in XAML stays.
            var value = Настройки.ТекущиеНастройки[key];
            if (value is GridLength)
            {
                target.Width = (GridLength)value;
            }
        }

        private void Перейти(string страница)
        {
            if (NavigationService != null)
            {
                // The section is found by its relative page path, and navigation goes to that
                // section's own Uri. Справка is passed as navigation state so the next page
                // receives the statement.
                var раздел = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/" + страница, UriKind.Relative));
                NavigationService.Navigate(раздел.Uri, Справка);
            }
        }

        /// <summary>
        /// The neighbouring pages are named directly, so renaming a page file means updating these
        /// strings.
        /// </summary>
        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            Перейти("Пользование.xaml");
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            Перейти("Приложение.xaml");
        }
    }
}
