/*
 * Shows the real-estate records of the current Справка in the PART_View grid, grouped into five
 * numbered sections: land plots, houses and dachas, flats, garages and other property. UpdateView
 * clears the grid and rebuilds everything. Each section gets a header row with a plus button and a
 * command menu, followed by one row per matching record with bindings, a remove button and a
 * context menu. The routed commands reach OnExecutedCommand, which builds a new record through
 * Factory and appends it after the edit dialog is confirmed. Edits work on a clone and are written
 * back by ОбновитьИмущество. Column widths are restored from Настройки.ТекущиеНастройки when
 * DataContext changes and saved again in GetContentState.
 */
using System;
using System.ObjectModel.DataProcessing.UI;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Type = System.Type;
using Binding = System.Windows.Data.Binding;
using ContextMenu=System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using DataGridCell = System.ObjectModel.DataProcessing.UI.DataGridCell;
using System.Windows.Navigation;
using Brushes = System.Windows.Media.Brushes;
using Colors = System.Windows.Media.Colors;
using БК.МодельДанных;
using БК.МодельДанных.Имущество;
using System.Windows.Markup;
using System.Collections.Generic;
using БК.Converters;
using System.Windows.Data;

namespace БК.Страницы
{
    using System.ObjectModel.DataProcessing;

    /// <summary>
    /// Логика взаимодействия для НедвижимоеИмущество.xaml
    /// </summary>
    public partial class НедвижимоеИмущество : Page, IProvideCustomContentState
    {
        /// <summary>
        /// The document being shown, taken from DataContext in OnPropertyChanged. It is null until
        /// then, or when DataContext is not a Справка, and UpdateView draws nothing while it is
        /// null.
        /// </summary>
        private Справка Справка;

        /// <summary>
        /// The command texts become the menu item captions, because CreateContextMenu sets only
        /// Command and a MenuItem with no Header shows the RoutedUICommand text.
        /// </summary>
        public static readonly RoutedUICommand ЗемельныйУчастокКоманда = new RoutedUICommand("Земельный участок в собственности", "ЗемельныйУчасток", typeof(НедвижимоеИмущество));
        public static readonly RoutedUICommand ГаражКоманда = new RoutedUICommand("Гараж в собственности", "Гараж", typeof(НедвижимоеИмущество));
        public static readonly RoutedUICommand КвартираКоманда = new RoutedUICommand("Квартира в собственности", "Квартира", typeof(НедвижимоеИмущество));
        public static readonly RoutedUICommand НедвижимоеИмуществоКоманда = new RoutedUICommand("Иное недвижимое имущество в собственности", "НедвижимоеИмущество", typeof(НедвижимоеИмущество));
        public static readonly RoutedUICommand ЖилойДомКоманда = new RoutedUICommand("Жилой дом в собственности", "ЖилойДом", typeof(НедвижимоеИмущество));
        public static readonly RoutedUICommand ДачаКоманда = new RoutedUICommand("Дача в собственности", "Дача", typeof(НедвижимоеИмущество));
        public static readonly RoutedUICommand ЖилойДомИлиДачаКоманда = new RoutedUICommand("Иное", "ЖилойДомИлиДача", typeof(НедвижимоеИмущество));
        /// <summary>
        /// Maps each add-command to the concrete model type that OnExecutedCommand instantiates. A
        /// command missing from this map is left unhandled and keeps routing.
        /// </summary>
        private static readonly IDictionary<ICommand, Type> Factory = new Dictionary<ICommand, Type>()
        {
            {ЗемельныйУчастокКоманда, typeof(ЗемельныйУчасток)},
            {ГаражКоманда, typeof(Гараж)},
            {КвартираКоманда, typeof(Квартира)},
            {НедвижимоеИмуществоКоманда, typeof(МодельДанных.Имущество.НедвижимоеИмущество)},
            {ЖилойДомКоманда, typeof(ЖилойДом)},
            {ДачаКоманда, typeof(Дача)},
            {ЖилойДомИлиДачаКоманда, typeof(ЖилойДомИлиДача)}
        };
        public НедвижимоеИмущество()
        {
            InitializeComponent();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The base call runs first, so other preview handlers still see the key; only F5 is
            // then marked handled.
            base.OnPreviewKeyDown(e);

            // Marking F5 handled here in the preview phase keeps it from reaching the elements and
            // command bindings further along the route.
            if (e.Key == Key.F5)
            {
                e.Handled = true;
            }
        }

        private void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every command routed to this page is always enabled; there is no per-command check.
            e.CanExecute = true;
            e.Handled = true;
        }
        private void OnExecutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Type type;
            // Only the commands listed in Factory are acted on, and for any other command
            // e.Handled stays false.
            if (Factory.TryGetValue(e.Command, out type))
            {
                // The record is created through Activator from the mapped type, so each model
                // class must have a public parameterless constructor. The FilterObject is a fresh
                // ФильтрСвойствНедвижимогоИмущества, just as OnEllipsisClick sets for edits.
                var собственность = new Собственность<МодельДанных.Имущество.НедвижимоеИмущество>()
                {
                    FilterObject = Activator.CreateInstance(typeof(ФильтрСвойствНедвижимогоИмущества)),
                    Имущество = (МодельДанных.Имущество.НедвижимоеИмущество)Activator.CreateInstance(type)
                };
                // The kind is read from the freshly built model, so it is fixed by the model
                // class. Only houses and dachas get a preset name; every other kind keeps the name
                // its constructor gives.
                switch (собственность.Имущество.ВидНедвижимогоИмущества)
                {
                    case ВидНедвижимогоИмущества.ЖилойДом:
                        собственность.Имущество.НаименованиеНедвижимогоИмущества = "Жилой дом";
                        break;
                    case ВидНедвижимогоИмущества.Дача:
                        собственность.Имущество.НаименованиеНедвижимогоИмущества = "Дача";
                        break;
                }
                var window = new EditWindow(собственность) { Owner = MainWindow.Instance };
                // When the dialog is cancelled, the new record is dropped and the list is not
                // touched.
                if (window.ShowDialog() is true)
                {
                    Справка.НедвижимоеИмущество.Add(собственность);
                    // UpdateView rebuilds every row, so the new record's row position is only
                    // known after the rebuild, and FindObjectRow must search the rebuilt grid.
                    UpdateView();

                    PART_View.Focus();
                    PART_View.Select(0, 0);
                    // Column 2 is the name cell, the only cell whose Tag carries the record. If
                    // the record is not found, FindObjectRow returns 0 and the top-left cell stays
                    // selected.
                    PART_View.Select(FindObjectRow(собственность), 2);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Scans every cell row by row for a Tag of type Tuple&lt;T, string&gt; whose first item is
        /// this exact instance, compared by reference. On this page only the name cells in column 2
        /// carry such tags, created in ДобавитьСобственность and ОбновитьИмущество. It returns 0
        /// when nothing matches, so a miss cannot be told apart from a match in row 0.
        /// </summary>
        private int FindObjectRow<T>(T value)
        {
            for (int i = 0; i < PART_View.RowCount; i++)
            {
                for (int j = 0; j < PART_View.ColumnCount; j++)
                {
                    if (PART_View[i, j].Tag != null)
                    {
                        var tag = PART_View[i, j].Tag as Tuple<T, string>;
                        if (tag != null && ReferenceEquals(tag.Item1, value))
                        {
                            return i;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds a section's add-menu, with one item per command. CommandTarget is the page, so
        /// each item's command routes from this page no matter where the menu pops up.
        /// </summary>
        private ContextMenu CreateContextMenu(IEnumerable<RoutedUICommand> commands)
        {
            var menu = new ContextMenu();
            foreach (var item in commands)
            {
                menu.Items.Add(new MenuItem()
                {
                    CommandTarget = this,
                    Command = item
                });
            }
            return menu;
        }
        private void ExecuteCommand(RoutedUICommand command, IInputElement commandTarget)
        {
            // Runs a section's only command directly, with a null parameter, targeting the page so
            // it reaches OnExecutedCommand.
            command.Execute(null, commandTarget);
        }
        /// <summary>
        /// The tag is the same Tuple&lt;object&gt; stored on the row definition. RemoveButton_Click
        /// reads it back from the button's Tag to find the record. The button is not focusable, so
        /// clicking it leaves grid focus alone.
        /// </summary>
        private Button CreateRemoveButton(object tag)
        {
            var button = new Button
            {
                Focusable = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)Application.Current.Resources["Button:Minus"],
                Content = new Image { Source = (System.Windows.Media.Imaging.BitmapImage)Application.Current.Resources["MinusImage"] },
                Tag = tag,
                ToolTip = "Удалить запись",
            };
            button.Click += RemoveButton_Click;
            return button;
        }
        /// <summary>
        /// Builds the right-click menu for a record row. Its handlers read the sender's Tag as a
        /// Tuple&lt;object&gt; holding the Собственность, which is this tag.
        /// </summary>
        private ContextMenu CreateContextMenu(Tuple<object> tag)
        {
            return ContextMenuTools.CreateContextMenu(tag, new List<ContextMenuTools.TMenuItem>
            {
                new ContextMenuTools.TMenuItem("Удалить запись", RemoveButton_Click, "MinusImage"),
                new ContextMenuTools.TMenuSeparator(),
                new ContextMenuTools.TMenuItem("Копировать запись", CopyButton_Click),
                new ContextMenuTools.TMenuItem("Вырезать запись", CutButton_Click),
                new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)
            });
        }

        /// <summary>
        /// Removes the ВидТранспортногоСредства descriptor if present. It then sets the footnote
        /// text of each remaining descriptor: Пояснения is marked as optional, and every other
        /// field's footnote is cleared to an empty string.
        /// </summary>
        private void DescriptorFilter(object sender, DescriptorFilterEventArgs e)
        {
            var descriptor = e.Descriptors.FirstOrDefault(i => i.Name == "ВидТранспортногоСредства");
            if (descriptor != null)
                e.Descriptors.Remove(descriptor);

            var descriptors = e.Descriptors;
            for (int i = 0; i < descriptors.Count; i++)
            {
                if (descriptors[i].Name == "Пояснения")
                    SerializableObject.UpdateСноскаName(descriptors, descriptors[i].Name, "Поле, необязательное для заполнения");
                else
                    SerializableObject.UpdateСноскаName(descriptors, descriptors[i].Name, "");
            }
        }
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button != null)
            {
                var tag = button.Tag as Tuple<object>;

                // Confirmation is asked only when the tag is a Tuple<object>; other senders are
                // ignored without a prompt.
                if (tag != null && MessageBox.Show("Вы действительно хотите удалить запись?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    var property = tag.Item1 as Собственность<МодельДанных.Имущество.НедвижимоеИмущество>;
                    if (property != null)
                    {
                        // The record is located by IndexOf in the list. The grid is then fully
                        // rebuilt, so the numbering of the rows after it shifts down.
                        var index = Справка.НедвижимоеИмущество.IndexOf(property);
                        Справка.НедвижимоеИмущество.RemoveAt(index);
                        UpdateView();
                    }
                }
            }
        }
        /// <summary>
        /// Only copies the record into ContextMenuTools storage; the list and the grid are not
        /// changed.
        /// </summary>
        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null) return;

            var tag = button.Tag as Tuple<object>;
            if (tag == null || !(tag.Item1 is Собственность<МодельДанных.Имущество.НедвижимоеИмущество>)) return;

            ContextMenuTools.SetData(tag.Item1);
        }
        /// <summary>
        /// Stores the record for pasting first, then removes it from the list and rebuilds, so a
        /// later paste puts the same instance back.
        /// </summary>
        private void CutButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null) return;

            var tag = button.Tag as Tuple<object>;
            if (tag == null || !(tag.Item1 is Собственность<МодельДанных.Имущество.НедвижимоеИмущество>)) return;

            ContextMenuTools.SetData(tag.Item1);

            var index = Справка.НедвижимоеИмущество.IndexOf(tag.Item1 as Собственность<МодельДанных.Имущество.НедвижимоеИмущество>);
            Справка.НедвижимоеИмущество.RemoveAt(index);
            UpdateView();
        }
        /// <summary>
        /// Appends the stored record to the end of the list. Pasting from any section's header menu
        /// gives the same result, because the rebuild puts the record in the section that matches
        /// its own ВидНедвижимогоИмущества.
        /// </summary>
        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            var собственность = ContextMenuTools.GetData<Собственность<МодельДанных.Имущество.НедвижимоеИмущество>>();
            // Nothing happens when ContextMenuTools holds no record of this type.
            if (собственность == null) return;

            Справка.НедвижимоеИмущество.Add(собственность);
            UpdateView();
        }
        private void OnEllipsisClick(object sender, DataGridCellEventArgs e)
        {
            if (e.Cell != null)
            {
                // This handler is attached only to column-2 name cells, whose Tag is always a
                // Tuple<Собственность<...>, string>, so the hard cast holds.
                Собственность<МодельДанных.Имущество.НедвижимоеИмущество> owner = ((Tuple<Собственность<МодельДанных.Имущество.НедвижимоеИмущество>, string>)e.Cell.Tag).Item1;
                // The dialog edits a clone, so a cancelled edit leaves the original record, which
                // the list and grid bindings still point to, unchanged.
                Собственность<МодельДанных.Имущество.НедвижимоеИмущество> clone = (Собственность<МодельДанных.Имущество.НедвижимоеИмущество>)owner.Clone();
                clone.FilterObject = Activator.CreateInstance(typeof(ФильтрСвойствНедвижимогоИмущества));

                var window = new EditWindow(clone) { Owner = MainWindow.Instance };
                if (window.ShowDialog() is true)
                {
                    // On confirmation, CheckForErrors runs on the clone, and the clone then
                    // replaces the original both in the list and in the existing row's bindings.
                    clone.CheckForErrors();
                    ОбновитьИмущество(e.Cell.RowIndex, clone, owner);
                }
                else
                {
                    // On cancel, the clone's location and the original's location are both passed
                    // to AddressList.Revert; either can be null when Имущество is null.
                    AddressList.Revert(
                        clone.Имущество?.МестонахождениеИмущества,
                        owner.Имущество?.МестонахождениеИмущества
                    );
                }
            }
        }

        private Button CreatePlusButton()
        {
            // Width = NaN makes the button size to its content in WPF. The content panel holds an
            // icon and the "Добавить" caption, which are added below.
            var button = new Button
            {
                Width = Double.NaN,
                Focusable = false,

                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)Application.Current.Resources["Button:Plus"],
                Content = new StackPanel { Orientation = Orientation.Horizontal },
                Margin = new Thickness(0, 10, 0, 3)
            };
            var panel = (StackPanel)button.Content;
            // The icon is looked up in this page's own Resources, while the remove button's icon
            // comes from Application.Current.Resources.
            panel.Children.Add(new Image { Source = (System.Windows.Media.Imaging.BitmapImage)Resources["PlusImage"], Height = 16, Width = 16 });
            panel.Children.Add(new TextBlock { Text = "Добавить", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 0, 0), Foreground = Brushes.Green, FontWeight = FontWeights.Bold });
            return button;
        }
        /// <summary>
        /// Rebinds an existing record row to the edited object in place instead of rebuilding the
        /// grid. Column 1 (the number) and the EllipsisClick and DoubleClick handlers set up in
        /// ДобавитьСобственность stay as they were. The column-2 Tag is replaced so the next edit
        /// opens the new object.
        /// </summary>
        private void ОбновитьИмущество(int row, Собственность<МодельДанных.Имущество.НедвижимоеИмущество> @new, Собственность<МодельДанных.Имущество.НедвижимоеИмущество> old)
        {
            PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, @new.Имущество, "НаименованиеНедвижимогоИмуществаСПояснением");
            PART_View[row, 2].IsReadOnly = true;
            PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 2].Tag = Tuple.Create(@new, string.Empty);
            PART_View[row, 2].EllipsisVisibility = Visibility.Visible;
            PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, @new, "ВидСобственностиДляПечати");
            PART_View[row, 3].IsReadOnly = true;
            PART_View[row, 3].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 3].SetBinding(DataGridCell.BackgroundProperty, RuntimeObjectPresenter.SetBinding_СубъектПрава(@new));
            PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, @new.Имущество, "МестонахождениеИмущества");
            PART_View[row, 4].IsReadOnly = true;
            PART_View[row, 4].TextWrapping = TextWrapping.Wrap;
            // The invalid-address highlight is bound only when a location exists; otherwise the
            // cell keeps whatever background it already had.
            if (@new.Имущество != null && @new.Имущество.МестонахождениеИмущества != null)
            {
                PART_View[row, 4].SetMultiBinding(DataGridCell.BackgroundProperty, 
                    BindingMode.OneWay,
                    new AllBoolToColorConv(), 
                    new ArrayExtension(new System.Windows.Media.Color[] { Colors.Transparent, Адрес.InvalidAddressColor }), 
                    new Binding[]
                    {
                        new Binding("Invalid") { Source = @new.Имущество.МестонахождениеИмущества },
                        new Binding("ShowInvalidAddresses") { Source = MainWindow.Instance }
                    });
            }
            PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, @new.Имущество, "ПлощадьДляПечати");
            PART_View[row, 5].IsReadOnly = true;
            PART_View[row, 5].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 6].SetBinding(DataGridCell.ValueProperty, @new, "ОснованиеПриобретенияИИсточникСредств");
            PART_View[row, 6].IsReadOnly = true;
            PART_View[row, 6].TextWrapping = TextWrapping.Wrap;

            // The list element is replaced at the old object's position, so the order and the
            // section numbering stay the same.
            var index = Справка.НедвижимоеИмущество.IndexOf(old);
            Справка.НедвижимоеИмущество[index] = @new;

            // A new tag is made for the new object, and the remove button and context menu are
            // rebuilt around it, so delete, copy and cut act on the edited instance rather than
            // the discarded one.
            var tag = new Tuple<object>(@new);
            PART_View.RowDefinitions[row].Tag = tag;
            PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
            PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);
        }

        /// <summary>
        /// Fills one record row. Column 1 holds the sub-number, 2 the name (with ellipsis and
        /// double-click editing), 3 the ownership type, 4 the location, 5 the area and 6 the basis
        /// of acquisition. Both ref counters advance, so consecutive calls fill consecutive rows.
        /// </summary>
        private void ДобавитьСобственность(ref int row, ref int index, Собственность<МодельДанных.Имущество.НедвижимоеИмущество> собственность)
        {
            var tag = new Tuple<object>(собственность);

            // Post-increment: with index = 1 the cell shows "1)" and index becomes 2 for the next
            // record in the section.
            PART_View[row, 1].Value = $"{index++})";
            PART_View[row, 1].IsReadOnly = true;
            PART_View[row, 1].HorizontalTextAlignment = TextAlignment.Center;
            PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, собственность.Имущество, "НаименованиеНедвижимогоИмуществаСПояснением");
            PART_View[row, 2].IsReadOnly = true;
            PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 2].Tag = Tuple.Create(собственность, string.Empty);
            PART_View[row, 2].EllipsisVisibility = Visibility.Visible;
            PART_View[row, 2].EllipsisClick += OnEllipsisClick;
            PART_View[row, 2].DoubleClick += OnEllipsisClick;
            PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, собственность, "ВидСобственностиДляПечати");
            PART_View[row, 3].IsReadOnly = true;
            PART_View[row, 3].TextWrapping = TextWrapping.Wrap;
            // The ownership cell's background comes from a binding built by
            // RuntimeObjectPresenter.SetBinding_СубъектПрава for this record.
            PART_View[row, 3].SetBinding(DataGridCell.BackgroundProperty, RuntimeObjectPresenter.SetBinding_СубъектПрава(собственность));
            PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, собственность.Имущество, "МестонахождениеИмущества");
            PART_View[row, 4].IsReadOnly = true;
            PART_View[row, 4].TextWrapping = TextWrapping.Wrap;
            if (собственность.Имущество != null && собственность.Имущество.МестонахождениеИмущества != null)
            {
                // The background combines the address's Invalid flag and MainWindow's
                // ShowInvalidAddresses through AllBoolToColorConv, choosing between Transparent
                // and Адрес.InvalidAddressColor, and updates one way as either value changes.
                PART_View[row, 4].SetMultiBinding(DataGridCell.BackgroundProperty, 
                    BindingMode.OneWay,
                    new AllBoolToColorConv(), 
                    new ArrayExtension(new System.Windows.Media.Color[] { Colors.Transparent, Адрес.InvalidAddressColor }),
                    new Binding[]
                    {
                        new Binding("Invalid") { Source = собственность.Имущество.МестонахождениеИмущества },
                        new Binding("ShowInvalidAddresses") { Source = MainWindow.Instance }
                    });
            }
            PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, собственность.Имущество, "ПлощадьДляПечати");
            PART_View[row, 5].IsReadOnly = true;
            PART_View[row, 5].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 6].SetBinding(DataGridCell.ValueProperty, собственность, "ОснованиеПриобретенияИИсточникСредств");
            PART_View[row, 6].IsReadOnly = true;
            PART_View[row, 6].TextWrapping = TextWrapping.Wrap;

            PART_View.RowDefinitions[row].Tag = tag;
            PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
            PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);

            ++row;

            // Validation is started without awaiting it, and the row setup does not wait for the
            // result.
            собственность.ValidateAsync();
        }
        /// <summary>
        /// Writes a section header row for one exact kind, then a row for each record of that kind.
        /// Column 0 holds the section number, and column 1 spans two columns with the title, the
        /// add-menu kept in its Tag and a plus button at its Bottom. The optional menu is the
        /// header's right-click menu, the paste menu in UpdateView.
        /// </summary>
        private void ДобавитьСобственность(ref int row, ref int number, ВидНедвижимогоИмущества kind, string title, IEnumerable<RoutedUICommand> commands, ContextMenu menu = null)
        {
            int index = 1;
            int offset = row;
            Button plus;
            DataGridCell cell;

            PART_View[row, 0].Value = number++;
            PART_View[row, 0].IsReadOnly = true;
            PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;

            PART_View[row, 1].Value = title;
            PART_View[row, 1].ColumnSpan = 2;
            PART_View[row, 1].IsReadOnly = true;
            PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 1].ContextMenu = menu;

            PART_View[row, 3].IsReadOnly = true;
            PART_View[row, 4].IsReadOnly = true;
            PART_View[row, 5].IsReadOnly = true;
            PART_View[row, 6].IsReadOnly = true;
            PART_View[row, 1].Tag = CreateContextMenu(commands);
            PART_View[row, 1].Bottom = plus = CreatePlusButton();
            cell = PART_View[row, 1];
            // With several commands the menu opens under the plus button; with exactly one, that
            // command runs at once. For example, the houses section has three commands and shows a
            // menu, while the land section adds a plot directly.
            plus.Click += delegate
            {
                if (cell.Tag is ContextMenu)
                {
                    var value = (ContextMenu)cell.Tag;
                    if (value.Items.Count > 1)
                    {
                        value.PlacementTarget = plus;
                        value.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        value.PlacementRectangle = new Rect(0, 0, plus.ActualWidth, plus.ActualHeight);
                        value.IsOpen = true;
                    }
                    else
                    {
                        ExecuteCommand((value.Items[0] as MenuItem).Command as RoutedUICommand, this);
                    }
                }
            };
            // Clicking the header cell behaves like the plus button, but the menu is placed under
            // the cell's presenter.
            PART_View[row, 1].Click += delegate (object sender, DataGridCellEventArgs e)
            {
                if (e.Cell.Tag is ContextMenu)
                {
                    var value = (ContextMenu)e.Cell.Tag;
                    if (value.Items.Count > 1)
                    {
                        value.PlacementTarget = e.Cell.Presenter;
                        value.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        value.PlacementRectangle = new Rect(0, 0, e.Cell.Presenter.ActualWidth, e.Cell.Presenter.ActualHeight);
                        value.IsOpen = true;
                    }
                    else
                    {
                        ExecuteCommand((value.Items[0] as MenuItem).Command as RoutedUICommand, this);
                    }
                }
            };
            ++row;

            // The filter is exact equality on the kind, and records keep their list order within
            // the section.
            foreach (var item in Справка.НедвижимоеИмущество.Where(i => i.Имущество.ВидНедвижимогоИмущества == kind))
            {
                ДобавитьСобственность(ref row, ref index, item);
            }

            // index starts at 1 and grows once per record, so it equals the header row plus the
            // record rows. For example, two records leave index at 3, and the section number spans
            // three rows.
            PART_View[offset, 0].RowSpan = index;
        }

        /// <summary>
        /// Same as the overload above, but records are chosen by a predicate on the model, so one
        /// section can hold several kinds.
        /// </summary>
        private void ДобавитьСобственность(ref int row, ref int number, System.Func<МодельДанных.Имущество.НедвижимоеИмущество, bool> predicate, string title, IEnumerable<RoutedUICommand> commands, ContextMenu menu = null)
        {
            int index = 1;
            int offset = row;
            Button plus;
            DataGridCell cell;

            PART_View[row, 0].Value = number++;
            PART_View[row, 0].IsReadOnly = true;
            PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;

            PART_View[row, 1].Value = title;
            PART_View[row, 1].ColumnSpan = 2;
            PART_View[row, 1].IsReadOnly = true;
            PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 1].ContextMenu = menu;

            PART_View[row, 3].IsReadOnly = true;
            PART_View[row, 4].IsReadOnly = true;
            PART_View[row, 5].IsReadOnly = true;
            PART_View[row, 6].IsReadOnly = true;
            PART_View[row, 1].Tag = CreateContextMenu(commands);
            PART_View[row, 1].Bottom = plus = CreatePlusButton();
            cell = PART_View[row, 1];
            plus.Click += delegate
            {
                if (cell.Tag is ContextMenu)
                {
                    var value = (ContextMenu)cell.Tag;
                    if (value.Items.Count > 1)
                    {
                        value.PlacementTarget = plus;
                        value.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        value.PlacementRectangle = new Rect(0, 0, plus.ActualWidth, plus.ActualHeight);
                        value.IsOpen = true;
                    }
                    else
                    {
                        ExecuteCommand((value.Items[0] as MenuItem).Command as RoutedUICommand, this);
                    }
                }
            };
            PART_View[row, 1].Click += delegate (object sender, DataGridCellEventArgs e)
            {
                if (e.Cell.Tag is ContextMenu)
                {
                    var value = (ContextMenu)e.Cell.Tag;
                    if (value.Items.Count > 1)
                    {
                        value.PlacementTarget = e.Cell.Presenter;
                        value.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        value.PlacementRectangle = new Rect(0, 0, e.Cell.Presenter.ActualWidth, e.Cell.Presenter.ActualHeight);
                        value.IsOpen = true;
                    }
                    else
                    {
                        ExecuteCommand((value.Items[0] as MenuItem).Command as RoutedUICommand, this);
                    }
                }
            };
            ++row;

            foreach (var item in Справка.НедвижимоеИмущество.Where(i => predicate(i.Имущество)))
            {
                ДобавитьСобственность(ref row, ref index, item);
            }

            PART_View[offset, 0].RowSpan = index;
        }
        /// <summary>
        /// Row 0 is the first header and sections are numbered from 1, in the fixed order of the
        /// calls below. Every call moves index past its rows, so each section starts right after
        /// the previous one.
        /// </summary>
        private void UpdateView()
        {
            if (Справка != null)
            {
                int index = 0;
                int number = 1;

                // Existing content is cleared only when Справка is set; with a null Справка the
                // grid keeps what it had.
                PART_View.ClearContent();

                ДобавитьСобственность(ref index, ref number, ВидНедвижимогоИмущества.ЗемельныйУчасток, "Земельные участки:", new RoutedUICommand[] { ЗемельныйУчастокКоманда }, ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));
                // The predicate matches every kind whose flags contain all bits of
                // ЖилойДомИлиДача, so houses, dachas and the mixed kind share one section with
                // three add-commands.
                ДобавитьСобственность(ref index, ref number, i => (i.ВидНедвижимогоИмущества & ВидНедвижимогоИмущества.ЖилойДомИлиДача) == ВидНедвижимогоИмущества.ЖилойДомИлиДача, "Жилые дома, дачи:", new RoutedUICommand[] { ЖилойДомКоманда, ДачаКоманда, ЖилойДомИлиДачаКоманда }, ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));
                ДобавитьСобственность(ref index, ref number, ВидНедвижимогоИмущества.Квартира, "Квартиры:", new RoutedUICommand[] { КвартираКоманда }, ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));
                ДобавитьСобственность(ref index, ref number, ВидНедвижимогоИмущества.Гараж, "Гаражи:", new RoutedUICommand[] { ГаражКоманда }, ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));
                ДобавитьСобственность(ref index, ref number, ВидНедвижимогоИмущества.Иное, "Иное недвижимое имущество:", new RoutedUICommand[] { НедвижимоеИмуществоКоманда }, ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));
            }
        }

        #region Page
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only a DataContext change is handled: the document is taken, saved column widths are
            // applied and the grid is rebuilt.
            if (ReferenceEquals(e.Property, DataContextProperty))
            {
                Справка = DataContext as Справка;

                Update(НомерПоПорядку, "НедвижимоеИмущество:НомерПоПорядку");
                Update(НомерПоПорядкуПодраздела, "НедвижимоеИмущество:НомерПоПорядкуПодраздела");
                Update(ВидИмущества, "НедвижимоеИмущество:ВидИмущества");
                Update(ВидСобственности, "НедвижимоеИмущество:ВидСобственности");
                Update(Местонахождение, "НедвижимоеИмущество:Местонахождение");
                Update(Площадь, "НедвижимоеИмущество:Площадь");
                Update(ОснованиеПриобретения, "НедвижимоеИмущество:ОснованиеПриобретения");

                UpdateView();
            }
        }

        /// <summary>
        /// Saves the current widths of the seven columns under the same keys that OnPropertyChanged
        /// reads, and persists the settings. The returned state carries the DataContext and the
        /// page Tag; the Tag becomes null if it is not a Раздел.
        /// </summary>
        CustomContentState IProvideCustomContentState.GetContentState()
        {
            Настройки.ТекущиеНастройки["НедвижимоеИмущество:НомерПоПорядку"] = НомерПоПорядку.Width;
            Настройки.ТекущиеНастройки["НедвижимоеИмущество:НомерПоПорядкуПодраздела"] = НомерПоПорядкуПодраздела.Width;
            Настройки.ТекущиеНастройки["НедвижимоеИмущество:ВидИмущества"] = ВидИмущества.Width;
            Настройки.ТекущиеНастройки["НедвижимоеИмущество:ВидСобственности"] = ВидСобственности.Width;
            Настройки.ТекущиеНастройки["НедвижимоеИмущество:Местонахождение"] = Местонахождение.Width;
            Настройки.ТекущиеНастройки["НедвижимоеИмущество:Площадь"] = Площадь.Width;
            Настройки.ТекущиеНастройки["НедвижимоеИмущество:ОснованиеПриобретения"] = ОснованиеПриобретения.Width;
            Настройки.ТекущиеНастройки.Save();
            return new PageCustomContentState(DataContext, Tag as Раздел);
        }
        /// <summary>
        /// A saved width is applied only when it is a GridLength. A missing value or any other type
        /// leaves the width set in XAML.
        /// </summary>
        private void Update(DataGridColumnDefinition target, string key)
        {
            var value = Настройки.ТекущиеНастройки[key];
            if (value != null && value is GridLength)
            {
                target.Width = (GridLength)value;
            }
        }
        /// <summary>
        /// Goes to the vehicles section and passes the Справка as navigation data. Nothing happens
        /// when the page is not hosted in a NavigationService.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                var section = Справка.FindSectionByUri(new System.Uri(@"/БК;component/Страницы/ТранспортныеСредства.xaml", UriKind.Relative));
                NavigationService.Navigate(section.Uri, Справка);
            }
        }
        /// <summary>
        /// Goes back to the expenses section in the same way.
        /// </summary>
        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                var section = Справка.FindSectionByUri(new System.Uri(@"/БК;component/Страницы/Расходы.xaml", UriKind.Relative));
                NavigationService.Navigate(section.Uri, Справка);
            }
        }
        #endregion
    }
}
