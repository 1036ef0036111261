/*
 * Shows the real-estate-in-use entries of the current Справка as a six-column grid and lets the
 * user add, edit, copy, cut, paste and delete them. The page's DataContext supplies the Справка;
 * each change to it restores saved column widths and rebuilds every row through UpdateView. New
 * entries are created through seven routed commands, each tied by the Factory table to a property
 * type and opened in an EditWindow before they reach the list. A flag shared between the "paste
 * as" menu handler and the command handler decides whether a new entry is pre-filled from the data
 * held by ContextMenuTools. Column widths go back to the settings store when navigation asks for
 * the page's content state.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System;
using БК.МодельДанных.Имущество;
using БК.Converters;
using БК;
using System.Windows.Markup;

namespace БК.Страницы {
    using System.ObjectModel.DataProcessing;
    using System.ObjectModel.DataProcessing.UI;

    /// <summary>
    /// Логика взаимодействия для Пользование.xaml
    /// </summary>
    public partial class Пользование : Page, IProvideCustomContentState {
        /// <summary>
        /// Popup menu of the seven creation commands, shared by the Add button and the "paste as"
        /// action; it is built once and only repositioned before each opening.
        /// </summary>
        private ContextMenu contextMenu;

        public Пользование() {
            InitializeComponent();

            // Each item leaves Header unset, so WPF shows the RoutedUICommand's Text as its
            // caption. CommandTarget is the page because the menu lives in its own popup tree, and
            // routing must start at the page to reach its command handlers.
            contextMenu = new ContextMenu();
            contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = КвартираКоманда });
            contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = ЗемельныйУчастокКоманда });
            contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = ГаражКоманда });
            contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = ДачаКоманда });
            contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = ЖилойДомКоманда });
            contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = ДачныйДомКоманда });
            contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = НедвижимоеИмуществоКоманда });
        }

        /// <summary>
        /// The key is marked handled in the tunnelling preview phase, so it never reaches the
        /// hosting navigation container, which would otherwise reload the page.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.F5) {
                // Отмена обновления страницы
                e.Handled = true;
            }
        }

        /// <summary>
        /// The text argument is the menu caption shown to the user; the second argument is the
        /// command's name, and the owner type is this page.
        /// </summary>
        public static readonly RoutedUICommand ЗемельныйУчастокКоманда = new RoutedUICommand("Земельный участок в пользовании", "ЗемельныйУчасток", typeof(Пользование));
        public static readonly RoutedUICommand ГаражКоманда = new RoutedUICommand("Гараж в пользовании", "Гараж", typeof(Пользование));
        public static readonly RoutedUICommand КвартираКоманда = new RoutedUICommand("Квартира в пользовании", "Квартира", typeof(Пользование));
        public static readonly RoutedUICommand НедвижимоеИмуществоКоманда = new RoutedUICommand("Иное недвижимое имущество в пользовании", "НедвижимоеИмущество", typeof(Пользование));
        public static readonly RoutedUICommand ЖилойДомКоманда = new RoutedUICommand("Жилой дом в пользовании", "ЖилойДом", typeof(Пользование));
        public static readonly RoutedUICommand ДачаКоманда = new RoutedUICommand("Дача в пользовании", "ЖилойДом", typeof(Пользование));
        public static readonly RoutedUICommand ДачныйДомКоманда = new RoutedUICommand("Дачный дом в пользовании", "ДачныйДом", typeof(Пользование));

        /// <summary>
        /// Maps each creation command to the concrete property type that OnExecutedCommand
        /// instantiates; a command missing from this table is ignored by that handler.
        /// </summary>
        private static readonly IDictionary<ICommand, Type> Factory = new Dictionary<ICommand, Type> {
            { ЗемельныйУчастокКоманда, typeof(ЗемельныйУчасток) },
            { ГаражКоманда, typeof(Гараж) },
            { КвартираКоманда, typeof(Квартира) },
            { НедвижимоеИмуществоКоманда, typeof(БК.МодельДанных.Имущество.НедвижимоеИмущество) },
            { ЖилойДомКоманда, typeof(ЖилойДом) },
            { ДачаКоманда, typeof(Дача) },
            { ДачныйДомКоманда, typeof(ДачныйДом) }
        };

        /// <summary>
        /// Set from DataContext in OnPropertyChanged; every list operation on this page works on
        /// its НедвижимоеИмуществоВПользовании collection.
        /// </summary>
        private Справка Справка;

#region Обработчики событий

        /// <summary>
        /// Reports every routed command that reaches this handler as executable, and marks it
        /// handled so the query stops routing further.
        /// </summary>
        private void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void OnExecutedCommand(object sender, ExecutedRoutedEventArgs e) {
            Type type;
            // Commands not present in Factory fall through without setting Handled, so they keep
            // routing to other handlers.
            if (Factory.TryGetValue(e.Command, out type)) {
                // The property is created by reflection from the mapped type, which therefore
                // needs a public parameterless constructor and must derive from
                // НедвижимоеИмущество for the cast to succeed.
                var НедвижимоеИмуществоВПользовании = new Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество> {
                    Имущество = (БК.МодельДанных.Имущество.НедвижимоеИмущество)Activator.CreateInstance(type)
                };
                // The flag is reset before anything else so that one "paste as" request affects
                // only this one creation, even when the stored data turns out to be empty.
                if (_pasteAs) {
                    _pasteAs = false;
                    // With no usable stored entry, the command is swallowed and no dialog opens,
                    // so "paste as" on empty data does nothing.
                    var item = ContextMenuTools.GetData<Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество>>();
                    if (item == null || item.Имущество == null) {
                        e.Handled = true;
                        return;
                    }
                    // The new property keeps the type chosen from the menu, and only the fields
                    // shared by all property types are carried over from the stored one;
                    // type-specific values are not copied. For example, pasting a stored garage
                    // "as" an apartment yields an apartment with the garage's address, area and
                    // notes.
                    var имущество = НедвижимоеИмуществоВПользовании.Имущество;
                    var скопированное = item.Имущество;

                    // The address is cloned rather than shared, so later edits to the new entry's
                    // address do not change the entry it was copied from.
                    if (скопированное.МестонахождениеИмущества != null) {
                        имущество.МестонахождениеИмущества = (Адрес)скопированное.МестонахождениеИмущества.Clone();
                    }
                    имущество.Площадь = скопированное.Площадь;
                    имущество.Пояснения = скопированное.Пояснения;

                    // The usage details (kind, basis and the start and end of the period) are
                    // taken from the stored wrapper itself, not from its property.
                    НедвижимоеИмуществоВПользовании.ВидПользования = item.ВидПользования;
                    НедвижимоеИмуществоВПользовании.ОснованиеПользования = item.ОснованиеПользования;
                    НедвижимоеИмуществоВПользовании.Конец = item.Конец;
                    НедвижимоеИмуществоВПользовании.Начало = item.Начало;
                }

                // Fills in the display name for the two kinds that need one; every other kind
                // keeps whatever name its constructor set. This runs after the paste step, so a
                // pasted entry also gets the name of its new kind.
                switch (НедвижимоеИмуществоВПользовании.Имущество.ВидНедвижимогоИмущества) {
                    case ВидНедвижимогоИмущества.ЖилойДом:
                        НедвижимоеИмуществоВПользовании.Имущество.НаименованиеНедвижимогоИмущества = "Жилой дом";
                        break;
                    case ВидНедвижимогоИмущества.Дача:
                        НедвижимоеИмуществоВПользовании.Имущество.НаименованиеНедвижимогоИмущества = "Дача";
                        break;
                }

                // The filter is attached to both the wrapper and its property, presumably because
                // the edit dialog reads descriptors from each of them.
                НедвижимоеИмуществоВПользовании.DescriptorFilter += DescriptorFilter;
                НедвижимоеИмуществоВПользовании.Имущество.DescriptorFilter += DescriptorFilter;
                // The modal dialog edits the new object in place, and the list only receives it
                // when the dialog returns true; on cancel the object is dropped.
                var window = new EditWindow(НедвижимоеИмуществоВПользовании) { Owner = MainWindow.Instance };
                if (window.ShowDialog() == true) {
                    Справка.НедвижимоеИмуществоВПользовании.Add(НедвижимоеИмуществоВПользовании);
                    // UpdateView rebuilds all rows, so the new entry's row index can only be found
                    // afterwards by searching the grid.
                    UpdateView();
                    // Выделяем только что добавленную строку (для наглядности и чтобы переключиться на соответствующую вкладку)
                    PART_View.Focus();
                    PART_View.Select(0, 0);
                    // FindObjectRow returns 0 when no cell holds the object, so in that case the
                    // first row is selected.
                    PART_View.Select(FindObjectRow(НедвижимоеИмуществоВПользовании), 2);
                }
                // The handlers are detached whatever the dialog result, so the object's events no
                // longer reference this page once editing ends.
                НедвижимоеИмуществоВПользовании.Имущество.DescriptorFilter -= DescriptorFilter;
                НедвижимоеИмуществоВПользовании.DescriptorFilter -= DescriptorFilter;

                e.Handled = true;
            }
        }

        /// <summary>
        /// Поиск номера строки в таблице по заданным данным
        /// </summary>
        /// <typeparam name="T">Тип объекта, записанного в таблице (нужен только для снижения класса до Object)</typeparam>
        /// <param name="value">Объект, который должен быть записан в таблице</param>
        /// <returns>Номер строки</returns>
        private int FindObjectRow<T>(T value) {
            // Scans every cell, but only column 1 gets a Tuple<T, string> tag in UpdateView and
            // ОбновитьПользование, so matches come from that column. The match is by reference
            // identity, not by equality.
            for (int row = 0; row < PART_View.RowCount; row++) {
                for (int col = 0; col < PART_View.ColumnCount; col++) {
                    if (PART_View[row, col].Tag != null) {
                        // The cast succeeds only when T is exactly the tuple's first type
                        // argument, so callers must pass a variable statically typed as the
                        // wrapper type.
                        var tuple = PART_View[row, col].Tag as Tuple<T, string>;
                        if ((tuple != null) && (ReferenceEquals(tuple.Item1, value))) {
                            return row;
                        }
                    }
                }
            }
            // Zero is also a valid row, so callers cannot tell "first row" from "not found".
            return 0;
        }

        /// <summary>
        /// Создание кнопки удаления строки из таблицы
        /// </summary>
        /// <param name="tag">Данные, которые должны быть размещены в кнопке</param>
        /// <returns>Сформированная кнопка</returns>
        private Button CreateRemoveButton(object tag) {
            // The button is not focusable, so clicking it does not move keyboard focus out of the
            // grid.
            var результат = new Button {
                Focusable = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)Application.Current.Resources["Button:Minus"],
                Content = new Image { Source = (BitmapImage)Application.Current.Resources["MinusImage"] },
                Tag = tag,
                ToolTip = "Удалить запись"
            };
            // The tag passed in is the same Tuple<object> that RemoveButton_Click reads back from
            // the sender.
            результат.Click += RemoveButton_Click;
            return результат;
        }

        /// <summary>
        /// Обработка команды удаления записи из таблицы
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e) {
            // Both the row button and the row context menu route here, so the sender is handled as
            // any FrameworkElement carrying the row's tag.
            var button = sender as FrameworkElement;
            if (button == null)
                return;
            var tuple = button.Tag as Tuple<object>;
            if (tuple == null)
                return;
            if (MessageBox.Show("Вы действительно хотите удалить запись?",
                                "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) ==
                MessageBoxResult.Yes) {
                // The confirmation is asked before the type check, so a tag holding another type
                // still shows the question but then changes nothing.
                var пользование = tuple.Item1 as Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество>;
                if (пользование == null)
                    return;
                // The entry is located by IndexOf on the list, and the whole grid is rebuilt
                // afterwards, so row numbers shift up by one below the removed row.
                var index = Справка.НедвижимоеИмуществоВПользовании.IndexOf(пользование);
                Справка.НедвижимоеИмуществоВПользовании.RemoveAt(index);
                UpdateView();
            }
        }

        /// <summary>
        /// Обработчик команды копирования записи из таблицы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyButton_Click(object sender, RoutedEventArgs e) {
            var button = sender as FrameworkElement;
            if (button == null)
                return;
            var tuple = button.Tag as Tuple<object>;
            if (tuple == null)
                return;
            // Only the wrapper type is accepted, since PasteButton_Click and OnExecutedCommand
            // read the stored data back as that type.
            if (!(tuple.Item1 is Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество>))
                return;
            // Stores the entry itself in ContextMenuTools; the list is left untouched.
            ContextMenuTools.SetData(tuple.Item1);
        }

        /// <summary>
        /// Обработчик команды вырезания записи из таблицы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CutButton_Click(object sender, RoutedEventArgs e) {
            var button = sender as FrameworkElement;
            if (button == null)
                return;
            var tuple = button.Tag as Tuple<object>;
            if (tuple == null)
                return;
            if (!(
                tuple.Item1 is Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество>))
                return;
            // Stores the entry first and then removes it, so the cut entry stays available for a
            // later paste.
            ContextMenuTools.SetData(tuple.Item1);
            var index = Справка.НедвижимоеИмуществоВПользовании.IndexOf(tuple.Item1 as Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество>);
            Справка.НедвижимоеИмуществоВПользовании.RemoveAt(index);
            UpdateView();
        }

        /// <summary>
        /// Set by PasteAsButton_Click, reset by AddButton_Click, and consumed and cleared by
        /// OnExecutedCommand. It tells the next creation command to pre-fill from the stored entry.
        /// </summary>
        private bool _pasteAs = false;

        /// <summary>
        /// Обработчик команды вставки записи в таблицу как...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasteAsButton_Click(object sender, RoutedEventArgs e) {
            // The flag must be set before the menu opens, because choosing a menu item runs
            // OnExecutedCommand, which reads it. The menu opens wherever it was last placed.
            _pasteAs = true;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Обработчик команды вставки записи в таблицу
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasteButton_Click(object sender, RoutedEventArgs e) {
            // A null result means nothing suitable is stored, and then the list is left unchanged.
            var value = ContextMenuTools.GetData<Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество>>();
            if (value == null)
                return;
            // Appends the object returned by ContextMenuTools at the end of the list, with no edit
            // dialog and no type change.
            Справка.НедвижимоеИмуществоВПользовании.Add(value);
            UpdateView();
        }

        /// <summary>
        /// Обработчик фильтрации дескрипторов
        /// </summary>
        private void DescriptorFilter(object sender, DescriptorFilterEventArgs e) {
            // Calls SerializableObject.UpdateСноскаName once for each descriptor name other than
            // "Пояснения", passing the full collection each time.
            var сноски = e.Descriptors;
            for (int i = 0; i < сноски.Count; i++) {
                if (сноски[i].Name != "Пояснения")
                    SerializableObject.UpdateСноскаName(сноски, сноски[i].Name);
            }
        }

#endregion

        /// <summary>
        /// Обновление таблицы
        /// </summary>
        private void UpdateView() {
            // Before a DataContext of type Справка arrives there is nothing to show, and the grid
            // keeps its previous content.
            if (Справка != null) {
                var row = 0;
                var index = 1;
                // The grid is cleared and rebuilt from the list on every call, so cell tags,
                // buttons and handlers always match the current list order.
                PART_View.ClearContent();
                foreach (var value in Справка.НедвижимоеИмуществоВПользовании) {
                    // This one tuple serves as the row tag, the remove button's tag and the
                    // context menu's tag, so all three resolve to the same entry.
                    var editData = new Tuple<object>(value);

                    // The displayed number is one-based while the row is zero-based: the first
                    // entry sits in row 0 and shows 1.
                    PART_View[row, 0].Value = index;
                    PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;
                    PART_View[row, 0].VerticalTextAlignment = VerticalAlignment.Center;

                    // The cell is read-only and bound one way; editing happens only through the
                    // ellipsis or a double-click, both of which open the edit dialog on a clone.
                    PART_View[row, 1].SetBinding(DataGridCell.ValueProperty, value, "НаименованиеНедвижимогоИмуществаСПояснением", BindingMode.OneWay);
                    PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 1].IsReadOnly = true;
                    PART_View[row, 1].EllipsisVisibility = Visibility.Visible;
                    PART_View[row, 1].EllipsisClick += OnEllipsisClick;
                    PART_View[row, 1].DoubleClick += OnEllipsisClick;
                    // OnEllipsisClick and FindObjectRow read the entry back from this tag.
                    PART_View[row, 1].Tag = Tuple.Create(value, String.Empty);
                    PART_View[row, 1].VerticalTextAlignment = VerticalAlignment.Center;

                    PART_View[row, 2].IsReadOnly = true;
                    PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, value, "ВидИСрокиПользованияДляОтображения", BindingMode.OneWay);
                    PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 2].VerticalTextAlignment = VerticalAlignment.Center;

                    PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, value, "ОснованиеПользования", BindingMode.OneWay);
                    PART_View[row, 3].IsReadOnly = true;
                    PART_View[row, 3].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 3].VerticalTextAlignment = VerticalAlignment.Center;

                    // Binds the address for display; the address cell alone is made non-focusable.
                    PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, value, "МестонахождениеИмущества", BindingMode.OneWay);
                    PART_View[row, 4].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 4].VerticalTextAlignment = VerticalAlignment.Center;
                    PART_View[row, 4].IsFocusable = false;
                    if (value.Имущество != null && value.Имущество.МестонахождениеИмущества != null) {
                        // The background is computed by a converter from two inputs, the address's
                        // Invalid flag and the main window's ShowInvalidAddresses switch, and
                        // picks either transparent or the invalid-address colour. Entries without
                        // an address get no background binding.
                        PART_View[row, 4].SetMultiBinding(DataGridCell.BackgroundProperty, BindingMode.OneWay, new AllBoolToColorConv(), new ArrayExtension(new Color[] { Colors.Transparent, Адрес.InvalidAddressColor }), new Binding("Invalid") { Source = value.Имущество.МестонахождениеИмущества }, new Binding("ShowInvalidAddresses") { Source = MainWindow.Instance });
                    }

                    PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, value, "ПлощадьДляПечати", BindingMode.OneWay);
                    PART_View[row, 5].IsReadOnly = true;
                    PART_View[row, 5].HorizontalTextAlignment = TextAlignment.Right;
                    PART_View[row, 5].VerticalTextAlignment = VerticalAlignment.Center;
                    PART_View[row, 5].TextWrapping = TextWrapping.Wrap;

                    // Row tag, delete button and per-row context menu all share the editData tuple
                    // built above.
                    PART_View.RowDefinitions[row].Tag = editData;
                    PART_View.RowDefinitions[row].Content = CreateRemoveButton(editData);
                    PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(editData);
                    // Validation starts for each row as it is filled; the rebuild does not wait
                    // for it.
                    value.ValidateAsync();

                    index++;
                    row++;
                }
                // The panel's own menu offers only the two paste actions, so pasting still works
                // when the list is empty and no row menus exist.
                PART_Panel.ContextMenu = ContextMenuTools.CreateContextMenu(null,
                new List<ContextMenuTools.TMenuItem> {
                    new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click),
                    new ContextMenuTools.TMenuItem("Вставить запись как...", PasteAsButton_Click),
                });
            }
        }

        /// <summary>
        /// Обработка события - выбор "..." в ячейке таблицы
        /// </summary>
        private void OnEllipsisClick(object sender, DataGridCellEventArgs e) {
            if (e.Cell != null) {
                // The tag is the Tuple<entry, string> set on column 1, the only cell with the
                // ellipsis and double-click handlers attached.
                var value = (e.Cell.Tag as Tuple<Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество>, string>).Item1;
                // The dialog edits a clone, so cancelling leaves the listed entry and its row
                // exactly as they were.
                var new_value = (Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество>)value.Clone();
                new_value.DescriptorFilter += DescriptorFilter;
                var window = new EditWindow(new_value) { Owner = MainWindow.Instance };
                // Only a confirmed dialog replaces the entry, and only in this one row; no full
                // rebuild takes place.
                if (window.ShowDialog() == true) {
                    ОбновитьПользование(e.Cell.RowIndex, new_value, value);
                }
                // The filter is detached after the dialog in both outcomes.
                new_value.DescriptorFilter -= DescriptorFilter;
            }
        }

        /// <summary>
        /// Обновить ячейку таблицы
        /// </summary>
        /// <param name="new">Новое значение</param>
        /// <param name="old">Старое значение</param>
        private void ОбновитьПользование(int row, Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество> @new,
                                     Пользование<БК.МодельДанных.Имущество.НедвижимоеИмущество> old) {
            // Rebinds the row's cells to the new object. The ellipsis and double-click handlers
            // are not subscribed again: they stay on the cell from UpdateView, and adding them
            // twice would open the dialog twice per click.
            PART_View[row, 1].SetBinding(DataGridCell.ValueProperty, @new, "НаименованиеНедвижимогоИмуществаСПояснением", BindingMode.OneWay);
            PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 1].IsReadOnly = true;
            PART_View[row, 1].EllipsisVisibility = Visibility.Visible;
            PART_View[row, 1].VerticalTextAlignment = VerticalAlignment.Center;
            PART_View[row, 1].Tag = Tuple.Create(@new, String.Empty);

            PART_View[row, 2].IsReadOnly = true;
            PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, @new, "ВидИСрокиПользованияДляОтображения", BindingMode.OneWay);
            PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 2].VerticalTextAlignment = VerticalAlignment.Center;

            PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, @new, "ОснованиеПользования", BindingMode.OneWay);
            PART_View[row, 3].IsReadOnly = true;
            PART_View[row, 3].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 3].VerticalTextAlignment = VerticalAlignment.Center;

            PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, @new, "МестонахождениеИмущества", BindingMode.OneWay);
            PART_View[row, 4].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 4].VerticalTextAlignment = VerticalAlignment.Center;
            if (@new.Имущество != null && @new.Имущество.МестонахождениеИмущества != null) {
                PART_View[row, 4].SetMultiBinding(DataGridCell.BackgroundProperty, BindingMode.OneWay, new AllBoolToColorConv(), new ArrayExtension( new Color[] { Colors.Transparent, Адрес.InvalidAddressColor }), new Binding("Invalid") { Source = @new.Имущество.МестонахождениеИмущества }, new Binding("ShowInvalidAddresses") { Source = MainWindow.Instance });
            }

            PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, @new, "ПлощадьДляПечати", BindingMode.OneWay);
            PART_View[row, 5].IsReadOnly = true;
            PART_View[row, 5].HorizontalTextAlignment = TextAlignment.Right;
            PART_View[row, 5].VerticalTextAlignment = VerticalAlignment.Center;
            PART_View[row, 5].TextWrapping = TextWrapping.Wrap;

            // The old entry's list position is found by IndexOf, and the new object takes that
            // same slot, so row order and numbering stay unchanged.
            int index = Справка.НедвижимоеИмуществоВПользовании.IndexOf(old);
            Справка.НедвижимоеИмуществоВПользовании[index] = @new;
            // A fresh tuple is made so that the delete button and the row menu operate on the new
            // object, not on the replaced one.
            var tag = new Tuple<object>(@new);
            PART_View.RowDefinitions[row].Tag = tag;
            PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
            PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);
            // Validates the replacement just as UpdateView validates each entry.
            @new.ValidateAsync();
        }

        /// <summary>
        /// Создание контекстного меню
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        private ContextMenu CreateContextMenu(Tuple<object> tag) {
            // Every row menu carries its own tag, so each action resolves to that row's entry
            // through the sender's Tag.
            return ContextMenuTools.CreateContextMenu(tag,
                                                new List<ContextMenuTools.TMenuItem>() {
                                        new ContextMenuTools.TMenuItem("Удалить запись", RemoveButton_Click, "MinusImage"),
                                        new ContextMenuTools.TMenuSeparator(),
                                        new ContextMenuTools.TMenuItem("Копировать запись", CopyButton_Click),
                                        new ContextMenuTools.TMenuItem("Вырезать запись", CutButton_Click),
                                        new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click),
                                        new ContextMenuTools.TMenuItem("Вставить запись как...", PasteAsButton_Click),
                                                        });
        }

        /// <summary>
        /// Обработчик события "при изменении значения свойства" (в том числе на присоединение к контексту)
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            // Only a DataContext change triggers the reload; other property changes just pass
            // through the base class.
            if (ReferenceEquals(e.Property, DataContextProperty)) {
                // A DataContext of another type leaves Справка null, and UpdateView then skips the
                // rebuild.
                Справка = DataContext as Справка;
                // Each key must match the one written in GetContentState, or the saved width is
                // never restored.
                Update(НомерПоПорядку, "ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:НомерПоПорядку");
                Update(ВидИмущества, "ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:ВидИмущества");
                Update(ВидИСрокиПользования, "ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:ВидИСрокиПользования");
                Update(ОснованиеПользования, "ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:ОснованиеПользования");
                Update(Местонахождение, "ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:Местонахождение");
                Update(Площадь, "ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:Площадь");
                // Widths are restored before the rows are built.
                UpdateView();
            }
        }

        #region IProvideCustomContentState

        /// <summary>
        /// Called when navigation journals this page; the widths are saved to the settings store at
        /// that point.
        /// </summary>
        CustomContentState IProvideCustomContentState.GetContentState() {
            Настройки.ТекущиеНастройки["ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:НомерПоПорядку"] = НомерПоПорядку.Width;
            Настройки.ТекущиеНастройки["ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:ВидИмущества"] = ВидИмущества.Width;
            Настройки.ТекущиеНастройки["ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:ВидИСрокиПользования"] = ВидИСрокиПользования.Width;
            Настройки.ТекущиеНастройки["ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:ОснованиеПользования"] = ОснованиеПользования.Width;
            Настройки.ТекущиеНастройки["ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:Местонахождение"] = Местонахождение.Width;
            Настройки.ТекущиеНастройки["ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании:Площадь"] = Площадь.Width;
            // Settings are written out immediately, so the widths persist even if the application
            // closes before it saves again.
            Настройки.ТекущиеНастройки.Save();

            // The returned state carries the DataContext and the page's section tag, so the page
            // can be restored with its data when the journal returns to it.
            return new PageCustomContentState(DataContext, Tag as Раздел);
        }

        /// <summary>
        /// Applies a stored width only when it is a GridLength; a missing key or a value of another
        /// type leaves the column's current width in place.
        /// </summary>
        private void Update(DataGridColumnDefinition target, string key) {
            object value = Настройки.ТекущиеНастройки[key];
            if ((value != null) && (value is GridLength))
                target.Width = (GridLength)value;
        }

#endregion

        /// <summary>
        /// Moves forward to the section stored under the given page URI and passes the Справка
        /// along as navigation data.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e) {
            if (NavigationService != null) {
                // The section is looked up on the Справка, and its Uri is used for navigation
                // rather than the literal path.
                Раздел section = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/СрочныеОбязательстваФинансовогоХарактера.xaml", UriKind.Relative));
                NavigationService.Navigate(section.Uri, Справка);
            }
        }

        /// <summary>
        /// Opens the creation menu for a plain add, so any earlier "paste as" request is cancelled
        /// first.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e) {
            _pasteAs = false;
            contextMenu.PlacementTarget = sender as UIElement;
            contextMenu.Placement = PlacementMode.Bottom;
            // The placement rectangle spans the whole button, so with Bottom placement the menu
            // opens directly under it.
            contextMenu.PlacementRectangle = new Rect(0, 0, (sender as Button).ActualWidth, (sender as Button).ActualHeight);
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Moves back to the section stored under the given page URI, passing the Справка along in
        /// the same way as the Next button.
        /// </summary>
        private void PrevButton_Click(object sender, RoutedEventArgs e) {
            if (NavigationService != null) {
                Раздел section = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/ИныеЦенныеБумаги.xaml", UriKind.Relative));
                NavigationService.Navigate(section.Uri, Справка);
            }
        }
    }
}
