/*
 * Shows the expenses of a Справка as a grid in four numbered sections (land plots, other real
 * estate, vehicles, securities) and lets the user add, edit, delete, copy, cut and paste
 * acquisition records. UpdateView clears PART_View and rebuilds it from Справка.Расходы: one
 * header row per section, then one row per matching expense. A rebuild follows a DataContext
 * change and every change to the list. Adding runs through routed commands: a command is mapped to
 * an asset type, a new record is edited in EditWindow and, on OK, appended and the grid rebuilt.
 * Editing an existing row works on a clone, which replaces the original in both the list and the
 * row bindings in place; column widths are restored from Настройки when the data context arrives
 * and saved back when navigation asks for content state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Collections.Generic;
using БК.Converters;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace БК.Страницы
{
    using System.ObjectModel.DataProcessing;
    using System.ObjectModel.DataProcessing.UI;

    /// <summary>
    /// Interaction logic for Расходы.xaml
    /// </summary>
    public partial class Расходы : Page, IProvideCustomContentState
    {
        /// <summary>
        /// The document being edited, taken from DataContext in OnPropertyChanged. It stays null
        /// until a Справка arrives, and while it is null UpdateView leaves the grid untouched.
        /// </summary>
        Справка Справка;

        /// <summary>
        /// Initializes a new instance of the <see cref="Расходы"/> class.
        /// </summary>
        public Расходы()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles both the ellipsis button and a double-click on an expense's name cell (column
        /// 2). The cell Tag holds a Tuple of the expense and a description string, set in
        /// ДобавитьРасход and ОбновитьРасход, and the direct cast relies on that. The user edits a
        /// clone, so Cancel leaves the stored expense and its row unchanged. On OK the clone is
        /// error-checked, and ОбновитьРасход puts it into the list and rebinds the row.
        /// </summary>
        private void OnEllipsisClick(object sender, DataGridCellEventArgs e)
        {
            if (e.Cell != null)
            {
                var old = ((Tuple<БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>, string>)e.Cell.Tag).Item1;
                var @new = old.Clone() as БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>;
                var window = new EditWindow(@new) { Owner = MainWindow.Instance };
                if (window.ShowDialog() == true)
                {
                    @new.CheckForErrors();
                    ОбновитьРасход(e.Cell.RowIndex, @new, old);
                }
            }
        }

        /// <summary>
        /// Info icon template, read once from application resources when the type is initialized.
        /// The as-cast yields null if the resource is not a ControlTemplate. The tooltips and cell
        /// icons built below share it.
        /// </summary>
        static readonly ControlTemplate InfoImageControlTemplate = Application.Current.Resources["InfoImage"] as ControlTemplate;

        /// <summary>
        /// Routed commands that create a new expense. The first constructor argument is the caption
        /// shown on menu items that CreateContextMenu builds from them. OnExecutedCommand handles a
        /// command only if it has an entry in Factory.
        /// </summary>
        public static readonly RoutedUICommand НовыйРасходПриобретениеНедвижимогоИмуществаКоманда = new RoutedUICommand("Приобретение недвижимого имущества", "НовыйРасходПриобретениеНедвижимогоИмущества", typeof(Расходы));
        public static readonly RoutedUICommand НовыйРасходПриобретениеИмуществаКоманда = new RoutedUICommand("Приобретение имущества", "НовыйРасходПриобретениеИмущества", typeof(Расходы));
        public static readonly RoutedUICommand НовыйРасходПриобретениеЗемельногоУчасткаКоманда = new RoutedUICommand("Приобретение земельного участка", "НовыйРасходПриобретениеЗемельногоУчастока", typeof(Расходы));
        public static readonly RoutedUICommand НовыйРасходПриобретениеГаражаКоманда = new RoutedUICommand("Приобретение гаража", "НовыйРасходПриобретениеГаража", typeof(Расходы));
        public static readonly RoutedUICommand НовыйРасходПриобретениеКвартирыКоманда = new RoutedUICommand("Приобретение квартиры", "НовыйРасходПриобретениеКвартиры", typeof(Расходы));
        public static readonly RoutedUICommand НовыйРасходПриобретениеТранспортногоСредстваКоманда = new RoutedUICommand("Приобретение транспортного средства", "НовыйРасходПриобретениеТранспортногоСредства", typeof(Расходы));
        public static readonly RoutedUICommand НовыйРасходПриобретениеЦеннойБумагиКоманда = new RoutedUICommand("Приобретение ценных бумаг", "НовыйРасходПриобретениеЦеннойБумаги", typeof(Расходы));
        public static readonly RoutedUICommand НовыйРасходУчастиеВКоммерческихОрганизацияхИФондах = new RoutedUICommand("Приобретение акций или долей в коммерческих организациях", "НовыйРасходУчастиеВКоммерческихОрганизацияхИФондах", typeof(Расходы));

        /// <summary>
        /// The asset types created by these three commands go through the same real-estate naming
        /// switch in OnExecutedCommand as the other real-estate commands.
        /// </summary>
        public static readonly RoutedUICommand ЖилойДомКоманда = new RoutedUICommand("Приобретение жилого дома", "ЖилойДом", typeof(Расходы));
        public static readonly RoutedUICommand ДачаКоманда = new RoutedUICommand("Приобретение дачи", "Дача", typeof(Расходы));
        public static readonly RoutedUICommand ЖилойДомИлиДачаКоманда = new RoutedUICommand("Приобретение иного имущества в категории \"Жилые дома, дачи\"", "ЖилойДомИлиДача", typeof(Расходы));


        /// <summary>
        /// Maps each creation command to the concrete asset type created for the new expense.
        /// OnExecutedCommand does not handle a command that is missing from this table, and the
        /// event keeps routing. Every type except the participation type is created through its
        /// parameterless constructor.
        /// </summary>
        static readonly IDictionary<ICommand, Type> Factory = new Dictionary<ICommand, Type>
        {
            { НовыйРасходПриобретениеНедвижимогоИмуществаКоманда, typeof(БК.МодельДанных.Имущество.НедвижимоеИмущество) },
            { НовыйРасходПриобретениеИмуществаКоманда, typeof(БК.МодельДанных.Имущество.Имущество) },
            { НовыйРасходПриобретениеЗемельногоУчасткаКоманда, typeof(БК.МодельДанных.Имущество.ЗемельныйУчасток) },
            { НовыйРасходПриобретениеГаражаКоманда, typeof(БК.МодельДанных.Имущество.Гараж) },
            { НовыйРасходПриобретениеКвартирыКоманда, typeof(БК.МодельДанных.Имущество.Квартира) },
            { НовыйРасходПриобретениеТранспортногоСредстваКоманда, typeof(БК.МодельДанных.Имущество.ТранспортноеСредство) },
            { НовыйРасходПриобретениеЦеннойБумагиКоманда, typeof(БК.МодельДанных.ЦенныеБумаги.ЦеннаяБумага) },
            { НовыйРасходУчастиеВКоммерческихОрганизацияхИФондах, typeof(БК.МодельДанных.ЦенныеБумаги.УчастиеВКоммерческихОрганизацияхИФондах) },

            { ЖилойДомКоманда, typeof(БК.МодельДанных.Имущество.ЖилойДом) },
            { ДачаКоманда, typeof(БК.МодельДанных.Имущество.Дача) },
            { ЖилойДомИлиДачаКоманда, typeof(БК.МодельДанных.Имущество.ЖилойДомИлиДача) }
        };

        /// <summary>
        /// Keeps every routed command handled here enabled, with no check of state. Marking the
        /// event handled stops CanExecute from being asked further up the tree.
        /// </summary>
        void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Creates a new expense for the command that was invoked. The command is looked up in
        /// Factory, an asset of the mapped type is wrapped in a Приобретение, and the record is
        /// edited in a modal EditWindow. Only on OK is it checked, appended to Справка.Расходы and
        /// the grid rebuilt. Real estate and vehicles can then also be copied, as clones, into the
        /// property sections of the same Справка.
        /// </summary>
        void OnExecutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Type type;
            if (Factory.TryGetValue(e.Command, out type))
            {
                // The participation type needs a constructor argument naming the filter type used
                // for expenses, so it cannot go through Activator.CreateInstance like the others.
                // The cast to Актив assumes every mapped type derives from it.
                var расход = new БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>
                {
                    Актив = type == typeof(БК.МодельДанных.ЦенныеБумаги.УчастиеВКоммерческихОрганизацияхИФондах) 
                        ? new БК.МодельДанных.ЦенныеБумаги.УчастиеВКоммерческихОрганизацияхИФондах(typeof(БК.МодельДанных.Расходы.ФильтрОбработкиУчастияВКоммерческихОрганизацияхИФондахКакРасход))
                        : (БК.МодельДанных.Имущество.Актив)Activator.CreateInstance(type)
                };
                // Only real-estate assets get a preset name, and the cast below relies on
                // ВидАктива being НедвижимоеИмущество only for НедвижимоеИмущество instances.
                // Kinds other than ЖилойДом and Дача keep whatever name the constructor gave.
                if (расход.Актив.ВидАктива == БК.МодельДанных.Имущество.ВидАктива.НедвижимоеИмущество)
                {
                    // установка полного наименования объекта
                    switch (((МодельДанных.Имущество.НедвижимоеИмущество)расход.Актив).ВидНедвижимогоИмущества)
                    {
                        case МодельДанных.Имущество.ВидНедвижимогоИмущества.ЖилойДом:
                            ((МодельДанных.Имущество.НедвижимоеИмущество)расход.Актив).НаименованиеНедвижимогоИмущества = "Жилой дом";
                            break;
                        case МодельДанных.Имущество.ВидНедвижимогоИмущества.Дача:
                            ((МодельДанных.Имущество.НедвижимоеИмущество)расход.Актив).НаименованиеНедвижимогоИмущества = "Дача";
                            break;
                    }
                }
                // Owner sets the main window as the owner of the modal dialog. ShowDialog returns
                // true only when the dialog is accepted. On false or null the new record is simply
                // dropped, since it was never added to the list.
                var window = new EditWindow(расход) { Owner = MainWindow.Instance };
                if (window.ShowDialog() == true)
                {
                    расход.CheckForErrors();
                    Справка.Расходы.Add(расход);
                    // The rebuild is needed because rows are generated rather than bound to the
                    // collection. After it, FindObjectRow finds the new row by reference and its
                    // name column is selected. If the record is not found, for example when it
                    // matches no section filter, the selection falls back to row 0.
                    UpdateView();
                    PART_View.Focus();
                    PART_View.Select(0, 0);
                    PART_View.Select(FindObjectRow(расход), 2);
                    // The MessageBox is shown only for real-estate assets, because && asks the
                    // question after the type test. The copy's basis text joins the acquisition
                    // basis and a "Источник средств: ..." part, dropping empty parts. Basis "A"
                    // and source "B" give "A, Источник средств: B", an empty basis gives just
                    // "Источник средств: B", and both empty give an empty string.
                    if (расход.Актив is МодельДанных.Имущество.НедвижимоеИмущество && MessageBox.Show("Добавить имущество в раздел \"3.1. Недвижимое имущество\"?", "Вопрос", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Справка.НедвижимоеИмущество.Add(new БК.МодельДанных.Имущество.Собственность<БК.МодельДанных.Имущество.НедвижимоеИмущество>
                        {
                            Имущество = расход.Актив.Clone() as БК.МодельДанных.Имущество.НедвижимоеИмущество,
                            ОснованиеПриобретенияИИсточникСредств = string.Join(", ", new[] 
                                {
                                    расход.ОснованиеПриобретения,
                                    string.IsNullOrEmpty(расход.ИсточникСредствДляПечати.TrimIfNotNull()) ? string.Empty : string.Format("Источник средств: {0}", расход.ИсточникСредствДляПечати.TrimIfNotNull())
                                }
                                    .Where(i => !string.IsNullOrEmpty(i))
                                    .ToArray()
                                )
                        });
                    }
                    // Vehicles are offered for section 3.2 the same way, but only the cloned asset
                    // is copied, with no basis or source text.
                    if (расход.Актив is МодельДанных.Имущество.ТранспортноеСредство && MessageBox.Show("Добавить имущество в раздел \"3.2. Транспортные средства\"?", "Вопрос", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Справка.ТранспортныеСредства.Add(new БК.МодельДанных.Имущество.Собственность<БК.МодельДанных.Имущество.ТранспортноеСредство>
                        {
                            Имущество = расход.Актив.Clone() as БК.МодельДанных.Имущество.ТранспортноеСредство
                        });
                    }

                }
                // Handled is set whether or not the dialog was accepted, but only for commands
                // found in Factory.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Finds the grid row whose cell Tag is a Tuple&lt;T, string&gt; holding exactly this
        /// object. The comparison is by reference, so an equal clone does not match. It scans rows
        /// and columns in order and returns the first hit; header cells whose Tag is a ContextMenu
        /// fail the as-cast and are skipped. T must match the Tag's static type: expense rows store
        /// Tuple&lt;Приобретение&lt;Актив&gt;, string&gt;. Returns 0 when nothing matches, which
        /// looks the same as a hit on the first row.
        /// </summary>
        int FindObjectRow<T>(T value)
        {
            for (int r = 0; r < PART_View.RowCount; r++)
            {
                for (int c = 0; c < PART_View.ColumnCount; c++)
                {
                    if (PART_View[r, c].Tag != null)
                    {
                        var tag = PART_View[r, c].Tag as Tuple<T, string>;

                        if (tag != null && Object.ReferenceEquals(tag.Item1, value))
                        {
                            return r;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds tooltip content. An auto-sized first column holds the info icon, and a star-sized
        /// second column holds the text, which wraps once it reaches width (300 by default).
        /// </summary>
        static object CreateToolTip(string value, double width = 300)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Создать иконку информации
            grid.Children.Add(new ContentControl
            {
                Template = InfoImageControlTemplate,
                Width = 32,
                Margin = new Thickness(2, 2, 10, 2),
                SnapsToDevicePixels = false,
                Opacity = 0.9,
                VerticalAlignment = VerticalAlignment.Top
            });
            grid.Children.Add(new TextBlock
            {
                Text = value,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(5, 5, 5, 5),
                MaxWidth = width,
                HorizontalAlignment = HorizontalAlignment.Left
            });

            // Children were added icon first and text second, so index 0 is the icon and index 1
            // is the text.
            Grid.SetColumn(grid.Children[0], 0);
            Grid.SetColumn(grid.Children[1], 1);
            return grid;
        }

        /// <summary>
        /// Builds the add menu for a section header. A MenuItem without a Header shows its
        /// command's Text, so the captions come from the RoutedUICommand definitions. CommandTarget
        /// = this sends execution to this page even though the menu opens in a popup outside the
        /// page's visual tree.
        /// </summary>
        ContextMenu CreateContextMenu(IEnumerable<RoutedUICommand> commands)
        {
            ContextMenu menu = new ContextMenu();
            foreach (var i in commands)
            {
                menu.Items.Add(new MenuItem
                {
                    CommandTarget = this,
                    Command = i
                });
            }
            return menu;
        }

        /// <summary>
        /// Runs a command with no parameter against the given target. It is used when a section has
        /// a single add command, so no menu is needed.
        /// </summary>
        void ExecuteCommand(RoutedUICommand command, IInputElement commandTarget)
        {
            command.Execute(null, commandTarget);
        }

        /// <summary>
        /// Builds the minus button placed in a row header. Its tag is the same Tuple&lt;object&gt;
        /// wrapping the expense that is stored on the row, which is how RemoveButton_Click finds
        /// the record to delete.
        /// </summary>
        Button CreateRemoveButton(object tag)
        {
            var button = new Button
            {
                Focusable = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)Application.Current.Resources["Button:Minus"],
                Content = new Image { Source = (BitmapImage)Application.Current.Resources["MinusImage"] },
                Tag = tag,
                ToolTip = "Удалить запись",
            };
            button.Click += RemoveButton_Click;
            return button;
        }

        /// <summary>
        /// Row context menu offering delete, copy, cut and paste. The handlers read the expense
        /// from the sender's Tag as a Tuple&lt;object&gt;, so they act on a record only when
        /// ContextMenuTools passes that tag through to the clicked element.
        /// </summary>
        ContextMenu CreateContextMenu(Tuple<object> tag)
        {
            return ContextMenuTools.CreateContextMenu(
                tag,
                new List<ContextMenuTools.TMenuItem>
                {
                    new ContextMenuTools.TMenuItem("Удалить запись", RemoveButton_Click, "MinusImage"),
                    new ContextMenuTools.TMenuSeparator(),
                    new ContextMenuTools.TMenuItem("Копировать запись" , CopyButton_Click, null),
                    new ContextMenuTools.TMenuItem("Вырезать запись" , CutButton_Click, null),
                    new ContextMenuTools.TMenuItem("Вставить запись" , PasteButton_Click, null),
                }
            );
        }

        /// <summary>
        /// Builds the green "Добавить" button placed under a section title. Width = NaN lets the
        /// button size itself to its content.
        /// </summary>
        Button CreatePlusButton()
        {
            var ret = new Button
            {
                Width = Double.NaN,
                Focusable = false,
                HorizontalAlignment = HorizontalAlignment.Left,
                Style = (Style)Application.Current.Resources["Button:Plus"],
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                },
                Margin = new Thickness(0, 10, 0, 3),
            };
            var sp = (StackPanel)ret.Content;
            // The plus image is looked up in the page's own Resources dictionary, unlike the minus
            // image and the styles, which come from Application.Current.Resources.
            sp.Children.Add(new Image
            {
                Source = (BitmapImage)Resources["PlusImage"],
                Width = 16,
                Height = 16,
            });
            sp.Children.Add(new TextBlock
            {
                Text = "Добавить",
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(2, 0, 0, 0),
                Foreground = System.Windows.Media.Brushes.Green,
                FontWeight = FontWeights.Bold,
            });
            return ret;
        }

        /// <summary>
        /// Deletes an expense after confirmation. The sender's Tag must be a Tuple&lt;object&gt;
        /// wrapping a Приобретение&lt;Актив&gt;; any other tag, or a No answer, leaves the list
        /// unchanged. The record is removed at its IndexOf position and the whole grid is rebuilt,
        /// which renumbers the remaining rows.
        /// </summary>
        void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var tag = frameworkElement.Tag as Tuple<object>;
                if (tag != null)
                {
                    if (MessageBox.Show("Вы действительно хотите удалить запись?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                    {
                        var расход = tag.Item1 as БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>;
                        if (расход != null)
                        {
                            var i = Справка.Расходы.IndexOf(расход);
                            Справка.Расходы.RemoveAt(i);
                            UpdateView();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the row's expense in the ContextMenuTools store for a later paste. Tags that do not
        /// hold an expense are ignored, and the list is not touched.
        /// </summary>
        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement == null)
            {
                return;
            }
            var tag = frameworkElement.Tag as Tuple<object>;
            if (tag == null || !(tag.Item1 is БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>))
            {
                return;
            }
            ContextMenuTools.SetData(tag.Item1);
        }

        /// <summary>
        /// Copy followed by removal: the expense is stored first, then removed from
        /// Справка.Расходы, and the grid is rebuilt, so a later paste can bring it back.
        /// </summary>
        private void CutButton_Click(object sender, RoutedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement == null)
            {
                return;
            }
            var tag = frameworkElement.Tag as Tuple<object>;
            if (tag == null || !(tag.Item1 is БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>))
            {
                return;
            }
            ContextMenuTools.SetData(tag.Item1);
            var i = Справка.Расходы.IndexOf(tag.Item1 as БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>);
            Справка.Расходы.RemoveAt(i);
            UpdateView();
        }

        /// <summary>
        /// Adds the stored expense to the end of Справка.Расходы, and does nothing when GetData
        /// yields null. After the rebuild the record appears in whichever section's filter matches
        /// its asset, not necessarily the section whose header was right-clicked.
        /// </summary>
        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            var value = ContextMenuTools.GetData<МодельДанных.Расходы.Приобретение<МодельДанных.Имущество.Актив>>();
            if (value == null) return;
            Справка.Расходы.Add(value);
            UpdateView();
        }

        /// <summary>
        /// F5 is marked handled during the tunnelling preview, so neither child elements nor the
        /// bubbling KeyDown route act on it. Other keys pass through unchanged.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            switch (e.Key)
            {
                case Key.F5:
                    e.Handled = true;
                    break;
            }
        }

        void ОбновитьРасход(int row, БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> @new, БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> old)
        {
            var описание = string.Empty;

            PART_View[row, 2].ClearBinding(DataGridCell.ValueProperty);
            PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, @new, nameof(@new.Наименование), BindingMode.OneWay);
            PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 2].IsReadOnly = true;
            PART_View[row, 2].Tag = Tuple.Create(@new, описание);
            if (!string.IsNullOrEmpty(описание))
            {
                PART_View[row, 2].LeftIcon = new ContentControl
                {
                    Template = InfoImageControlTemplate,
                    Width = 14,
                    Margin = new Thickness(2, 2, 5, 2),
                    SnapsToDevicePixels = false,
                    Cursor = Cursors.Hand,
                    ToolTip = CreateToolTip(описание, 300),
                };
            }
            // The name cell's background depends on two flags: the expense's HasError and the main
            // window's ShowInvalidAddresses. The converter picks between transparent and
            // Адрес.InvalidAddressColor from them.
            PART_View[row, 2].SetMultiBinding(
                DataGridCell.BackgroundProperty,
                BindingMode.OneWay,
                new AllBoolToColorConv(),
                new ArrayExtension(new[] { Colors.Transparent, Адрес.InvalidAddressColor }),
                new Binding(nameof(@new.HasError)) { Source = @new },
                new Binding(nameof(MainWindow.ShowInvalidAddresses)) { Source = MainWindow.Instance });
            PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, @new, nameof(@new.СуммаСделкиДляПечати), BindingMode.OneWay);
            PART_View[row, 3].HorizontalTextAlignment = TextAlignment.Right;
            PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, @new, nameof(@new.ИсточникСредствДляПечати), BindingMode.OneWay);
            PART_View[row, 4].IsReadOnly = true;
            PART_View[row, 4].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 4].SetBinding(DataGridCell.BackgroundProperty, RuntimeObjectPresenter.SetBinding_Расход(@new));
            PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, @new, nameof(@new.ОснованиеПриобретения), BindingMode.OneWay);
            PART_View[row, 5].IsReadOnly = true;
            PART_View[row, 5].TextWrapping = TextWrapping.Wrap;
            // IndexOf finds old in the list, and assigning @new at that index keeps the record's
            // position, so section order and numbering stay the same.
            var i = Справка.Расходы.IndexOf(old);
            Справка.Расходы[i] = @new;
            var tag = new Tuple<object>(@new);
            PART_View.RowDefinitions[row].Tag = tag;
            PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
            PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);
        }

        /// <summary>
        /// Fills one expense row and advances row by one. index is the running number within the
        /// section and is post-incremented, so the first row of a section shows "1)" and the next
        /// "2)". Columns are 1 running number, 2 name, 3 amount, 4 source of funds, and 5
        /// acquisition basis. Columns 1, 2, 4 and 5 are read-only and every bound value is one-way,
        /// so changes go through EditWindow.
        /// </summary>
        void ДобавитьРасход(ref int row, ref int index, БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив> расход)
        {
            PART_View[row, 1].Value = string.Format("{0})", index++);
            PART_View[row, 1].IsReadOnly = true;
            PART_View[row, 1].HorizontalTextAlignment = TextAlignment.Center;
            PART_View[row, 1].IsFocusable = false;
            PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, расход, nameof(расход.Наименование), BindingMode.OneWay);
            PART_View[row, 2].IsReadOnly = true;
            PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
            // The name cell's Tag carries the expense for OnEllipsisClick and FindObjectRow, and
            // the empty string fills the description slot.
            PART_View[row, 2].Tag = Tuple.Create(расход, string.Empty);
            // Starts asynchronous validation. The callback ORs in whether any results came back,
            // so this can raise HasError but never clear it.
            расход.ValidateAsync((so, res) => ((Расход)so).HasError |= res.Any());
            PART_View[row, 2].SetMultiBinding(
                DataGridCell.BackgroundProperty,
                BindingMode.OneWay,
                new AllBoolToColorConv(),
                new ArrayExtension(new[] { Colors.Transparent, Адрес.InvalidAddressColor }),
                new Binding(nameof(расход.HasError)) { Source = расход },
                new Binding(nameof(MainWindow.ShowInvalidAddresses)) { Source = MainWindow.Instance });
            // Both the ellipsis button and a double-click open the editor through OnEllipsisClick.
            PART_View[row, 2].EllipsisVisibility = Visibility.Visible;
            PART_View[row, 2].EllipsisClick += OnEllipsisClick;
            PART_View[row, 2].DoubleClick += OnEllipsisClick;
            PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, расход, nameof(расход.СуммаСделкиДляПечати), BindingMode.OneWay);
            PART_View[row, 3].HorizontalTextAlignment = TextAlignment.Right;
            PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, расход, nameof(расход.ИсточникСредствДляПечати), BindingMode.OneWay);
            PART_View[row, 4].IsReadOnly = true;
            PART_View[row, 4].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 4].SetBinding(DataGridCell.BackgroundProperty, RuntimeObjectPresenter.SetBinding_Расход(расход));
            PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, расход, nameof(расход.ОснованиеПриобретения), BindingMode.OneWay);
            PART_View[row, 5].IsReadOnly = true;
            PART_View[row, 5].TextWrapping = TextWrapping.Wrap;
            // The row, its remove button and its context menu share this one Tuple<object>
            // instance, so all of them identify the record by the same tag.
            var tag = new Tuple<object>(расход);
            PART_View.RowDefinitions[row].Tag = tag;
            PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
            PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);
            row++;
        }

        /// <summary>
        /// Emits one section for assets of a given ВидИмущества: a header row, then one row per
        /// matching expense. row is shared across sections and is left just past this section.
        /// number is the section number shown in column 0, incremented once. The title in column 1
        /// spans two columns, uses menu as its right-click menu, and keeps the add-command menu in
        /// its Tag for the plus button and the cell click.
        /// </summary>
        void ДобавитьРасходы(ref int row, ref int number, ВидИмущества вид, string title, IEnumerable<RoutedUICommand> commands, ContextMenu menu = null)
        {
            int index = 1;
            int firstRow = row;
            {
                PART_View[row, 0].Value = number++;
                PART_View[row, 0].IsReadOnly = true;
                PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;
                PART_View[row, 0].IsFocusable = false;
                PART_View[row, 1].Value = title;
                PART_View[row, 1].IsFocusable = true;
                PART_View[row, 1].ColumnSpan = 2;
                PART_View[row, 1].IsReadOnly = true;
                PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
                PART_View[row, 1].ContextMenu = menu;
                PART_View[row, 3].IsReadOnly = true;
                PART_View[row, 4].IsReadOnly = true;
                // The add-command menu is kept in the title cell's Tag, and both click handlers
                // below read it back from there.
                PART_View[row, 1].Tag = CreateContextMenu(commands);
                var plus = CreatePlusButton();
                PART_View[row, 1].Bottom = plus;
                var cell = PART_View[row, 1];
                // With several commands the plus button opens the menu beneath itself; with
                // exactly one, it runs that command directly against the page. commands must hold
                // at least one command, since the single-command branch reads Items[0].
                plus.Click += (sender, e) =>
                {
                    if (cell.Tag is ContextMenu)
                    {
                        var commandsMenu = cell.Tag as ContextMenu;
                        if (commandsMenu.Items.Count > 1)
                        {
                            commandsMenu.PlacementTarget = plus;
                            commandsMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                            commandsMenu.PlacementRectangle = new Rect(0, 0, plus.ActualWidth, plus.ActualHeight);
                            commandsMenu.IsOpen = true;
                        }
                        else
                        {
                            ExecuteCommand((commandsMenu.Items[0] as MenuItem).Command as RoutedUICommand, this);
                        }
                    }
                };
                // Clicking the title cell behaves like the plus button, except that the menu is
                // placed under the cell's presenter.
                PART_View[row, 1].Click += (sender, e) =>
                {
                    if (e.Cell.Tag is ContextMenu)
                    {
                        var commandsMenu = e.Cell.Tag as ContextMenu;
                        if (commandsMenu.Items.Count > 1)
                        {
                            commandsMenu.PlacementTarget = e.Cell.Presenter;
                            commandsMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                            commandsMenu.PlacementRectangle = new Rect(0, 0, e.Cell.Presenter.ActualWidth, e.Cell.Presenter.ActualHeight);
                            commandsMenu.IsOpen = true;
                        }
                        else
                        {
                            ExecuteCommand((commandsMenu.Items[0] as MenuItem).Command as RoutedUICommand, this);
                        }
                    }
                };
                PART_View[row, 5].IsReadOnly = true;
                row++;
                // Only Имущество and НедвижимоеИмущество assets reach the cast to Имущество,
                // because && short-circuits first, so securities are never cast. Matching expenses
                // keep their list order.
                foreach (var i in Справка.Расходы.Where(i => (i.Актив.ВидАктива == БК.МодельДанных.Имущество.ВидАктива.Имущество || i.Актив.ВидАктива == БК.МодельДанных.Имущество.ВидАктива.НедвижимоеИмущество) && ((МодельДанных.Имущество.Имущество)i.Актив).ВидИмущества == вид))
                {
                    ДобавитьРасход(ref row, ref index, i);
                }
            }
            // index started at 1 and went up once per expense, so it equals the number of rows in
            // the section. With 2 expenses it is 3, and the section number in column 0 spans the
            // header plus both rows.
            PART_View[firstRow, 0].RowSpan = index;
        }

        /// <summary>
        /// Same section layout as the overload above, but an arbitrary predicate over the expense
        /// decides membership. This lets a section combine several asset kinds or test ВидАктива
        /// alone.
        /// </summary>
        void ДобавитьРасходы(ref int row, ref int number, Func<БК.МодельДанных.Расходы.Приобретение<БК.МодельДанных.Имущество.Актив>, bool> predicate, string title, IEnumerable<RoutedUICommand> commands, ContextMenu menu = null)
        {
            int index = 1;
            int firstRow = row;
            {
                PART_View[row, 0].Value = number++;
                PART_View[row, 0].IsReadOnly = true;
                PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;
                PART_View[row, 0].IsFocusable = false;
                PART_View[row, 1].Value = title;
                PART_View[row, 1].ColumnSpan = 2;
                PART_View[row, 1].IsReadOnly = true;
                PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
                PART_View[row, 1].ContextMenu = menu;
                PART_View[row, 3].IsReadOnly = true;
                PART_View[row, 4].IsReadOnly = true;
                PART_View[row, 5].IsReadOnly = true;
                PART_View[row, 1].Tag = CreateContextMenu(commands);
                var plus = CreatePlusButton();
                PART_View[row, 1].Bottom = plus;
                var cell = PART_View[row, 1];
                plus.Click += (sender, e) =>
                {
                    if (cell.Tag is ContextMenu)
                    {
                        var commandsMenu = cell.Tag as ContextMenu;
                        if (commandsMenu.Items.Count > 1)
                        {
                            commandsMenu.PlacementTarget = plus;
                            commandsMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                            commandsMenu.PlacementRectangle = new Rect(0, 0, plus.ActualWidth, plus.ActualHeight);
                            commandsMenu.IsOpen = true;
                        }
                        else
                        {
                            ExecuteCommand((commandsMenu.Items[0] as MenuItem).Command as RoutedUICommand, this);
                        }
                    }
                };
                PART_View[row, 1].Click += (sender, e) =>
                {
                    if (e.Cell.Tag is ContextMenu)
                    {
                        var commandsMenu = e.Cell.Tag as ContextMenu;
                        if (commandsMenu.Items.Count > 1)
                        {
                            commandsMenu.PlacementTarget = e.Cell.Presenter;
                            commandsMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                            commandsMenu.PlacementRectangle = new Rect(0, 0, e.Cell.Presenter.ActualWidth, e.Cell.Presenter.ActualHeight);
                            commandsMenu.IsOpen = true;
                        }
                        else
                        {
                            ExecuteCommand((commandsMenu.Items[0] as MenuItem).Command as RoutedUICommand, this);
                        }
                    }
                };
                row++;

                // Each expense for which predicate returns true gets a row, in list order. An
                // expense matching the filters of two sections would appear in both.
                foreach (var i in Справка.Расходы.Where(predicate))
                {
                    ДобавитьРасход(ref row, ref index, i);
                }
            }
            // Column 0 spans the header and every expense row, as in the other overload.
            PART_View[firstRow, 0].RowSpan = index;
        }

        /// <summary>
        /// Rebuilds the whole grid from Справка.Расходы after every list change. Sections come in a
        /// fixed order: land plots, other real estate, vehicles, securities, numbered 1 to 4. Each
        /// has its own add commands and a header right-click menu that offers only paste. An
        /// expense whose asset fits none of the four filters stays in the list but is shown
        /// nowhere. Does nothing while Справка is null, leaving any earlier content in place.
        /// </summary>
        void UpdateView()
        {
            if (Справка != null)
            {
                int row = 0;
                int number = 1;
                // Existing content is cleared so each rebuild starts again from row 0.
                PART_View.ClearContent();
                ДобавитьРасходы(ref row, ref number, БК.ВидИмущества.ЗемельныйУчасток, "Земельные участки:", new[] { НовыйРасходПриобретениеЗемельногоУчасткаКоманда }, ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click, null)));
                // The other-real-estate section takes the Квартира, НедвижимоеИмущество,
                // ИноеНедвижимоеИмущество and Иное kinds. It offers seven add commands, so its
                // plus button always opens a menu.
                ДобавитьРасходы(ref row, ref number, i => (i.Актив.ВидАктива == БК.МодельДанных.Имущество.ВидАктива.Имущество || i.Актив.ВидАктива == БК.МодельДанных.Имущество.ВидАктива.НедвижимоеИмущество) && (((БК.МодельДанных.Имущество.Имущество)i.Актив).ВидИмущества == БК.ВидИмущества.ИноеНедвижимоеИмущество || ((БК.МодельДанных.Имущество.Имущество)i.Актив).ВидИмущества == БК.ВидИмущества.Квартира || ((БК.МодельДанных.Имущество.Имущество)i.Актив).ВидИмущества == БК.ВидИмущества.НедвижимоеИмущество || ((БК.МодельДанных.Имущество.Имущество)i.Актив).ВидИмущества == БК.ВидИмущества.Иное), "Иное недвижимое имущество:", new[] { НовыйРасходПриобретениеКвартирыКоманда, ЖилойДомКоманда, ДачаКоманда, ЖилойДомИлиДачаКоманда, НовыйРасходПриобретениеГаражаКоманда, НовыйРасходПриобретениеНедвижимогоИмуществаКоманда, НовыйРасходПриобретениеИмуществаКоманда }, ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click, null)));
                ДобавитьРасходы(ref row, ref number, БК.ВидИмущества.ТранспортноеСредство, "Транспортные средства:", new[] { НовыйРасходПриобретениеТранспортногоСредстваКоманда }, ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click, null)));
                // Securities and participation in commercial organizations share one section,
                // chosen by ВидАктива alone, with no cast to Имущество.
                ДобавитьРасходы(ref row, ref number, i => i.Актив.ВидАктива == БК.МодельДанных.Имущество.ВидАктива.ЦенныеБумаги || i.Актив.ВидАктива == БК.МодельДанных.Имущество.ВидАктива.УчастиеВКоммерческихОрганизацияхИФондах, "Ценные бумаги:", new[] { НовыйРасходУчастиеВКоммерческихОрганизацияхИФондах, НовыйРасходПриобретениеЦеннойБумагиКоманда }, ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click, null)));
            }
        }

        /// <summary>
        /// Reacts only to DataContext changes: it takes the new Справка, restores the six column
        /// widths saved by GetContentState, then rebuilds the grid. A DataContext that is not a
        /// Справка sets the field to null, and UpdateView then leaves the grid as it was.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (Object.ReferenceEquals(e.Property, FrameworkElement.DataContextProperty))
            {
                Справка = DataContext as Справка;
                Update(НомерПоПорядку, "СведенияОРасходах:НомерПоПорядку");
                Update(НомерПоПорядкуПодраздела, "СведенияОРасходах:НомерПоПорядкуПодраздела");
                Update(ВидИмущества, "СведенияОРасходах:ВидИмущества");
                Update(СуммаСделки, "СведенияОРасходах:СуммаСделки");
                Update(ИсточникПолученияСредств, "СведенияОРасходах:ИсточникПолученияСредств");
                Update(ОснованиеПриобретения, "СведенияОРасходах:ОснованиеПриобретения");
                UpdateView();
            }
        }

        /// <summary>
        /// Called by WPF navigation when the page is left. It saves the current column widths under
        /// the same keys Update reads and persists the settings. It returns a state holding the
        /// data context and this page's Tag as a Раздел, which is null if the Tag is something
        /// else.
        /// </summary>
        CustomContentState IProvideCustomContentState.GetContentState()
        {
            Настройки.ТекущиеНастройки["СведенияОРасходах:НомерПоПорядку"] = НомерПоПорядку.Width;
            Настройки.ТекущиеНастройки["СведенияОРасходах:НомерПоПорядкуПодраздела"] = НомерПоПорядкуПодраздела.Width;
            Настройки.ТекущиеНастройки["СведенияОРасходах:ВидИмущества"] = ВидИмущества.Width;
            Настройки.ТекущиеНастройки["СведенияОРасходах:СуммаСделки"] = СуммаСделки.Width;
            Настройки.ТекущиеНастройки["СведенияОРасходах:ИсточникПолученияСредств"] = ИсточникПолученияСредств.Width;
            Настройки.ТекущиеНастройки["СведенияОРасходах:ОснованиеПриобретения"] = ОснованиеПриобретения.Width;
            Настройки.ТекущиеНастройки.Save();
            return new PageCustomContentState(DataContext, Tag as Раздел);
        }

        /// <summary>
        /// Applies a saved width only if the stored value is a GridLength. A null or any other
        /// stored type leaves the XAML width in place.
        /// </summary>
        void Update(DataGridColumnDefinition target, string key)
        {
            var width = Настройки.ТекущиеНастройки[key];
            if (width != null && width is GridLength)
            {
                target.Width = (GridLength)width;
            }
        }

        /// <summary>
        /// Moves to the real-estate page, passing the same Справка as navigation extra data.
        /// Nothing happens when no navigation service hosts the page.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                var раздел = Справка.FindSectionByUri(new System.Uri("/БК;component/Страницы/НедвижимоеИмущество.xaml", UriKind.Relative));
                NavigationService.Navigate(раздел.Uri, Справка);
            }
        }

        /// <summary>
        /// Moves back to the income page in the same way as NextButton_Click.
        /// </summary>
        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                var раздел = Справка.FindSectionByUri(new System.Uri("/БК;component/Страницы/Доходы.xaml", UriKind.Relative));
                NavigationService.Navigate(раздел.Uri, Справка);
            }
        }
    }
}
