/*
 * Shows vehicle ownership records in a grid, grouped into seven vehicle kinds, and rebuilds the
 * whole grid whenever the bound collection changes. Setting the DataContext subscribes the page to
 * the vehicles collection, restores saved column widths and calls UpdateView. UpdateView clears
 * the grid and writes, for each kind, a header row followed by one row per matching record. New
 * records come from routed commands mapped to a kind, edits work on a clone that replaces the
 * original on confirmation, and remove, cut, copy and paste act on the shared collection through
 * row tags. Column widths are written back to settings when navigation asks for the page's content
 * state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ObjectModel.DataProcessing;
using System.ObjectModel.DataProcessing.UI;
using log4net;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows.Documents;
using System.IO.Packaging;
using БК.МодельДанных.Имущество;
using БК;
using DataProcessing = System.ObjectModel.DataProcessing;
using DataGridCell = System.ObjectModel.DataProcessing.UI.DataGridCell;

namespace БК.Страницы
{
	public partial class ТранспортныеСредства : Page, IProvideCustomContentState {

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("Страницы.ТранспортныеСредства");
		/// <summary>
		/// A MenuItem bound to one of these commands takes its header from the command text, so the
		/// first constructor argument is what the user sees in the add menus.
		/// </summary>
		public static readonly RoutedUICommand ЛегковойАвтомобильКоманда = new RoutedUICommand("Легковой автомобиль в собственности", "ЛегковойАвтомобиль", typeof(ТранспортныеСредства));
		public static readonly RoutedUICommand ГрузовойАвтомобильКоманда = new RoutedUICommand("Грузовой автомобиль в собственности", "ГрузовойАвтомобиль", typeof(ТранспортныеСредства));
		public static readonly RoutedUICommand МототранспортноеСредствоКоманда = new RoutedUICommand("Мототранспортное средство в собственности", "МототранспортноеСредство", typeof(ТранспортныеСредства));
		public static readonly RoutedUICommand СельскохозяйственнаяТехникаКоманда = new RoutedUICommand("Сельскохозяйственная техника в собственности", "СельскохозяйственнаяТехника", typeof(ТранспортныеСредства));
		public static readonly RoutedUICommand ВодныйТранспортКоманда = new RoutedUICommand("Водный транспорт в собственности", "ВодныйТранспорт", typeof(ТранспортныеСредства));
		public static readonly RoutedUICommand ВоздушныйТранспортКоманда = new RoutedUICommand("Воздушный транспорт в собственности", "ВоздушныйТранспорт", typeof(ТранспортныеСредства));
		public static readonly RoutedUICommand ИноеТранспортноеСредствоКоманда = new RoutedUICommand("Иное транспортное средство в собственности", "ИноеТранспортноеСредство", typeof(ТранспортныеСредства));

		/// <summary>
		/// Lookup from the add commands to the vehicle kind they create; OnExecutedCommand leaves
		/// any command missing here unhandled, so the event keeps routing.
		/// </summary>
		private static readonly IDictionary<ICommand, ВидТранспортногоСредства> Factory = new Dictionary<ICommand, ВидТранспортногоСредства>() {
			{ ЛегковойАвтомобильКоманда, ВидТранспортногоСредства.ЛегковойАвтомобиль },
			{ ГрузовойАвтомобильКоманда, ВидТранспортногоСредства.ГрузовойАвтомобиль },
			{ МототранспортноеСредствоКоманда, ВидТранспортногоСредства.МототранспортноеСредство },
			{ СельскохозяйственнаяТехникаКоманда, ВидТранспортногоСредства.СельскохозяйственнаяТехника },
			{ ВодныйТранспортКоманда, ВидТранспортногоСредства.ВодныйТранспорт },
			{ ВоздушныйТранспортКоманда, ВидТранспортногоСредства.ВоздушныйТранспорт },
			{ ИноеТранспортноеСредствоКоманда, ВидТранспортногоСредства.ИноеТранспортноеСредство }
		};

		// Справка
		private Справка Справка;

		// Активная строка в таблице
		public int ActiveRow;

		public ТранспортныеСредства() {
			this.InitializeComponent();
		}

		/// <summary>
		/// Marks F5 handled during the tunnelling pass, so handlers further along the route never
		/// receive the key press.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e) {
			base.OnPreviewKeyDown(e);

			if (e.Key == Key.F5) {
				e.Handled = true;
			}
		}

		/// <summary>
		/// Every command bound to this handler is reported as executable at all times, whatever the
		/// state of the page.
		/// </summary>
		private void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
			e.Handled = true;
		}

		/// <summary>
		/// Creates a record of the kind tied to the command, lets the user fill it in a modal
		/// editor and adds it to the collection only if the dialog returns true; on cancel the new
		/// object is discarded.
		/// </summary>
		private void OnExecutedCommand(object sender, ExecutedRoutedEventArgs e) {
			ВидТранспортногоСредства kind;
			if (Factory.TryGetValue(e.Command, out kind)) {

				var собственность = new Собственность<ТранспортноеСредство>() { Имущество = new ТранспортноеСредство() { ВидТранспортногоСредства = kind } };
				// Both the record and its vehicle get the filter, so neither exposes the kind
				// property for editing; the kind stays as set by the command.
				собственность.Имущество.DescriptorFilter += new DecriptorFilterEventHandler(this.DescriptorFilter);
				собственность.DescriptorFilter += new DecriptorFilterEventHandler(this.DescriptorFilter);

				// Необходимо обновить скрытые поля и др.
				var transport = собственность.Имущество;
				// Reassigning through null runs the setter twice after the filter handlers are
				// attached, so anything the setter derives is computed with them in place.
				собственность.Имущество = null;
				собственность.Имущество = transport;

				var edit = new EditWindow(собственность) { Owner = MainWindow.Instance };
				if (edit.ShowDialog() == true) {
					this.Справка.ТранспортныеСредства.Add(собственность);
					this.UpdateView();

					// Выделим добавленную строку
					this.PART_View.Focus();
					// Selecting cell (0, 0) first resets the selection before moving it to the
					// found row; if the record is not found, FindObjectRow returns 0 and the first
					// header row is selected.
					this.PART_View.Select(0, 0);
					this.PART_View.Select(FindObjectRow<Собственность<ТранспортноеСредство>>(собственность), 2);
				}

				// Removing a newly created delegate works because delegate equality compares
				// target and method, so it matches the one added above.
				собственность.Имущество.DescriptorFilter -= new DecriptorFilterEventHandler(this.DescriptorFilter);
				собственность.DescriptorFilter -= new DecriptorFilterEventHandler(this.DescriptorFilter);

				// The null-and-back reassignment runs again now that the filters are detached, so
				// the stored object ends up in its unfiltered state.
				собственность.Имущество = null;
				собственность.Имущество = transport;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Removes only the first descriptor named ВидТранспортногоСредства, if any; further
		/// descriptors with the same name would stay in the list.
		/// </summary>
		private void DescriptorFilter(object sender, DescriptorFilterEventArgs e) {

			var descriptor = e.Descriptors.FirstOrDefault(i => i.Name == "ВидТранспортногоСредства");
			if (descriptor != null) {
				e.Descriptors.Remove(descriptor);
			}
		}

		/// <summary>
		/// Scans every cell row by row and returns the first row whose tag is a pair holding this
		/// exact object by reference. Only column 2 of record rows carries such a tag, so an edited
		/// clone is found only by the clone's reference. Returns 0 when nothing matches.
		/// </summary>
		private int FindObjectRow<T>(T value) {
			for (int i = 0; i < this.PART_View.RowCount; i++) {
				for (int j = 0; j < this.PART_View.ColumnCount; j++) {
					if (this.PART_View[i, j].Tag != null) {
						var tuple = this.PART_View[i, j].Tag as DataProcessing.Tuple<T, string>;
						if (tuple != null && ReferenceEquals(tuple.Item1, value)) {
							return i;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// The tag is the same object stored on the row, and RemoveButton_Click reads the record
		/// back from the button's Tag.
		/// </summary>
		private Button CreateRemoveButton(object tag) {
			var remove = new Button() {
				Focusable = false,
				VerticalContentAlignment = VerticalAlignment.Center,
				HorizontalContentAlignment = HorizontalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Left,
				Style = (Style)Application.Current.Resources["Button:Minus"],
				Content = new Image() {
					Source = (BitmapImage)Application.Current.Resources["MinusImage"],
				},
				Tag = tag,
				ToolTip = "Удалить запись"
			};
			remove.Click += new System.Windows.RoutedEventHandler(this.RemoveButton_Click);
			return remove;
		}

		/// <summary>
		/// A NaN width lets the button size to its icon and caption; unlike the remove button, its
		/// image comes from the page's resources.
		/// </summary>
		private Button CreatePlusButton() {
			var button = new System.Windows.Controls.Button() {
				Width = Double.NaN,
				Focusable = false,
				HorizontalAlignment = HorizontalAlignment.Left,
				Style = (Style)Application.Current.Resources["Button:Plus"],
				Content = new StackPanel() { Orientation = Orientation.Horizontal },
				Margin = new Thickness(0, 10, 0, 3)
			};
			var content = (StackPanel)button.Content;
			content.Children.Add(new System.Windows.Controls.Image() {
				Source = (BitmapImage)this.Resources["PlusImage"],
				Height = 16,
				Width = 16
			});
			content.Children.Add(new TextBlock() {
				Text = "Добавить",
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(2, 0, 0, 0),
				Foreground = Brushes.Green,
				FontWeight = FontWeights.Bold
			});
			return button;
		}

		/// <summary>
		/// Fills columns 1 to 4 of one record row and advances row by one; column 0 is left empty
		/// because the group header cell spans it. index is the per-group counter, e.g. 1 prints
		/// "1)" and leaves 2 for the next record.
		/// </summary>
		private void ДобавитьСобственность(ref int row, ref int index, Собственность<ТранспортноеСредство> собственность) {

			this.PART_View[row, 1].Value = String.Format("{0})", index++);
			this.PART_View[row, 1].IsReadOnly = true;
			this.PART_View[row, 1].HorizontalTextAlignment = TextAlignment.Center;

			// Column 2 is bound one way and is read-only; its tag, ellipsis and double-click all
			// lead to OnEllipsisClick, which edits the record in the dialog.
			this.PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, собственность, "НаименованиеИМаркаТранспортногоСредстваДляПечати", BindingMode.OneWay);
			this.PART_View[row, 2].IsReadOnly = true;
			this.PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
			this.PART_View[row, 2].Tag = DataProcessing.Tuple.Create<Собственность<ТранспортноеСредство>, string>(собственность, String.Empty);
			this.PART_View[row, 2].EllipsisVisibility = Visibility.Visible;
			this.PART_View[row, 2].EllipsisClick += new DataGridCellEventHandler(OnEllipsisClick);
			this.PART_View[row, 2].DoubleClick += new DataGridCellEventHandler(OnEllipsisClick);

			this.PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, собственность, "ВидСобственностиДляПечати", BindingMode.OneWay);
			this.PART_View[row, 3].IsReadOnly = true;
			this.PART_View[row, 3].TextWrapping = TextWrapping.Wrap;
			// The background binding comes from RuntimeObjectPresenter and depends on the record's
			// rights holder; its rules live there.
			this.PART_View[row, 3].SetBinding(DataGridCell.BackgroundProperty, RuntimeObjectPresenter.SetBinding_СубъектПрава(собственность, null, true));

			// The only two-way column: typing here writes the registration place straight into the
			// record, without the edit dialog.
			this.PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, собственность, "МестоРегистрации", BindingMode.TwoWay);
			this.PART_View[row, 4].TextWrapping = TextWrapping.Wrap;

			// One tag object is shared by the row, its remove button and its context menu, so
			// every handler reaches the same record.
			var tag = new DataProcessing.Tuple<object>(собственность);
			this.PART_View.RowDefinitions[row].Tag = tag;
			this.PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
			this.PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);

			row = row + 1;
		}

		/// <summary>
		/// Builds the per-row menu; each item's handler reads the record from the row tag passed in
		/// here.
		/// </summary>
		private System.Windows.Controls.ContextMenu CreateContextMenu(DataProcessing.Tuple<object> tag) {
			return ContextMenuTools.CreateContextMenu(tag,
				new List<ContextMenuTools.TMenuItem> () {
					new ContextMenuTools.TMenuItem("Удалить запись", RemoveButton_Click, "MinusImage"),
					new ContextMenuTools.TMenuSeparator(),
					new ContextMenuTools.TMenuItem("Копировать запись", CopyButton_Click),
					new ContextMenuTools.TMenuItem("Вырезать запись", CutButton_Click),
					new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)
				});
		}

		/// <summary>
		/// Asks for confirmation and removes the record by its position. The removal raises
		/// CollectionChanged, which rebuilds the grid through OnCollectionChanged, and UpdateView
		/// then rebuilds it once more.
		/// </summary>
		private void RemoveButton_Click(object sender, RoutedEventArgs e) {
			var element = sender as FrameworkElement;
			if (element != null) {
				var tag = element.Tag as DataProcessing.Tuple<object>;
				if (tag != null && MessageBox.Show("Вы действительно хотите удалить запись?", "Внимание",MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes) {
					var item = tag.Item1 as Собственность<ТранспортноеСредство>;
					if (item != null) {
						var i = this.Справка.ТранспортныеСредства.IndexOf(item);
						this.Справка.ТранспортныеСредства.RemoveAt(i);
						this.UpdateView();
					}
				}
			}
		}

		private void CopyButton_Click(object sender, RoutedEventArgs e) {
			var element = sender as FrameworkElement;
			if (element == null) return;
			var tag = element.Tag as DataProcessing.Tuple<object>;
			if (tag == null || !(tag.Item1 is Собственность<ТранспортноеСредство>)) return;
			// Hands the record object to ContextMenuTools for a later paste; the collection is not
			// changed.
			ContextMenuTools.SetData(tag.Item1);
		}

		private void CutButton_Click(object sender, RoutedEventArgs e) {
			var element = sender as FrameworkElement;
			if (element == null) return;
			var tag = element.Tag as DataProcessing.Tuple<object>;
			if (tag == null || !(tag.Item1 is Собственность<ТранспортноеСредство>)) return;
			// Cut stores the record first and then removes it, so a later paste can put the same
			// object back.
			ContextMenuTools.SetData(tag.Item1);
			var i = this.Справка.ТранспортныеСредства.IndexOf(tag.Item1 as Собственность<ТранспортноеСредство>);
			this.Справка.ТранспортныеСредства.RemoveAt(i);
			this.UpdateView();
		}

		/// <summary>
		/// Appends the stored record at the end of the collection. Its group is decided by its own
		/// vehicle kind during the rebuild, not by the header whose menu was used.
		/// </summary>
		private void PasteButton_Click(object sender, RoutedEventArgs e) {
			var transport = ContextMenuTools.GetData<Собственность<ТранспортноеСредство>>(null);
			if (transport == null) return;
			this.Справка.ТранспортныеСредства.Add(transport);
			this.UpdateView();
		}

		/// <summary>
		/// Edits a clone, so cancelling leaves the original untouched; on confirmation the clone
		/// replaces the original at the same index. The cast assumes the cell tag set in
		/// ДобавитьСобственность, which only column 2 carries.
		/// </summary>
		private void OnEllipsisClick(object sender, DataGridCellEventArgs e) {
			if (e.Cell != null) {
				// Исходное
				var source = ((DataProcessing.Tuple<Собственность<ТранспортноеСредство>, string>)e.Cell.Tag).Item1;
				// Клонированный
				var copy = (Собственность<ТранспортноеСредство>)source.Clone();
				var transport = copy.Имущество;
				// Unlike the add path, only the vehicle gets the filter here, not the ownership
				// record itself.
				transport.DescriptorFilter += new DecriptorFilterEventHandler(this.DescriptorFilter);

				// Необходимо обновить скрытые поля и др.
				copy.Имущество = null;
				copy.Имущество = transport;

				var edit = new EditWindow(copy) { Owner = MainWindow.Instance };

				if (edit.ShowDialog() == true) {
					// Stored before the rebuild so UpdateView selects the edited row index; the
					// selection is then moved to the row where the clone actually landed.
					ActiveRow = e.Cell.RowIndex;
					var i = this.Справка.ТранспортныеСредства.IndexOf(source);
					this.Справка.ТранспортныеСредства[i] = copy;
					this.UpdateView();
					// Выделим добавленную строку
					this.PART_View.Focus();
					this.PART_View.Select(0, 0);
					this.PART_View.Select(FindObjectRow<Собственность<ТранспортноеСредство>>(copy), 2);
				}

				// Detaches the filter and reassigns the vehicle, so the object now in the
				// collection is left in its unfiltered state.
				copy.Имущество.DescriptorFilter -= new DecriptorFilterEventHandler(this.DescriptorFilter);
				copy.Имущество = null;
				copy.Имущество = transport;
			}
		}

		/// <summary>
		/// Each item is bound to a command with the page as target, so choosing it routes to this
		/// page's command bindings and OnExecutedCommand.
		/// </summary>
		private ContextMenu CreateContextMenu(IEnumerable<RoutedUICommand> commands) {
			var menu = new ContextMenu();
			foreach (var command in commands) {
				menu.Items.Add(new MenuItem() { CommandTarget = this, Command = command });
			}
			return menu;
		}

		private void ExecuteCommand(RoutedUICommand command, IInputElement commandTarget) {
			command.Execute(null, commandTarget);
		}

		/// <summary>
		/// Writes one group header row: the section number in column 0 and the title in column 1
		/// spanning two columns. The optional menu is the header's right-click menu, while the
		/// command menu is kept in the cell Tag for the plus button and for clicks on the cell. It
		/// then appends the records of this kind.
		/// </summary>
		private void ДобавитьИмущества(ref int row, ref int number, ВидТранспортногоСредства kind,
			string title, IEnumerable<RoutedUICommand> commands, ContextMenu menu = null) {

			int n = 1, begin = row;

			this.PART_View[row, 0].Value = number++;
			this.PART_View[row, 0].IsReadOnly = true;
			this.PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;

			this.PART_View[row, 1].Value = title;
			this.PART_View[row, 1].ColumnSpan = 2;
			this.PART_View[row, 1].IsReadOnly = true;
			this.PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
			this.PART_View[row, 1].ContextMenu = menu;

			this.PART_View[row, 3].IsReadOnly = true;

			this.PART_View[row, 4].IsReadOnly = true;

			// CreateContextMenu
			this.PART_View[row, 1].Tag = CreateContextMenu(commands);
			// Bottom
			Button plus;
			this.PART_View[row, 1].Bottom = plus = CreatePlusButton();

			// Captured so the plus-button handler can reach the header cell's Tag after this
			// method returns.
			var cell = this.PART_View[row, 1];
			plus.Click += (sender, e) => {
				if (cell.Tag is ContextMenu) {
					var contextMenu = (ContextMenu)cell.Tag;
					
					// With several commands the menu opens under the plus button; with one command
					// it runs directly. UpdateView always passes a single command, so a click adds
					// a record at once.
					if (contextMenu.Items.Count > 1) {
						contextMenu.PlacementTarget = plus;
						contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
						contextMenu.PlacementRectangle = new Rect(0, 0, plus.ActualWidth, plus.ActualHeight);
						contextMenu.IsOpen = true;
					} else {
						this.ExecuteCommand(((MenuItem)contextMenu.Items[0]).Command as RoutedUICommand, this);
					}
				}
			};

			this.PART_View[row, 1].Click += new DataGridCellEventHandler((sender, e) => {
				if (e.Cell.Tag is ContextMenu) {
					var contextMenu = (ContextMenu)e.Cell.Tag;

					if (contextMenu.Items.Count > 1) {
						contextMenu.PlacementTarget = e.Cell.Presenter;
						contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
						contextMenu.PlacementRectangle = new Rect(0, 0, e.Cell.Presenter.ActualWidth, e.Cell.Presenter.ActualHeight);
						contextMenu.IsOpen = true;
					} else {
						this.ExecuteCommand(((MenuItem)contextMenu.Items[0]).Command as RoutedUICommand, this);
					}
				}
			});

			row = row + 1;

			foreach (var собственность in this.Справка.ТранспортныеСредства.Where(i => i.Имущество.ВидТранспортногоСредства == kind)) {
				ДобавитьСобственность(ref row, ref n, собственность);
			}

			// n ends at the record count plus one, which equals the header row plus its records;
			// e.g. two records take n from 1 to 3, and column 0 spans those three rows.
			this.PART_View[begin, 0].RowSpan = n;
			

		}

		/// <summary>
		/// Full rebuild: clears the grid, then writes the seven groups in a fixed order with
		/// section numbers 1 to 7, each continuing at the row the previous one stopped at. Does
		/// nothing until a Справка is set.
		/// </summary>
		private void UpdateView() {
			if (this.Справка != null) {
				int row = 0, number = 1;
				this.PART_View.ClearContent();
				ДобавитьИмущества(ref row, ref number, ВидТранспортногоСредства.ЛегковойАвтомобиль, "Автомобили легковые:",
					new RoutedUICommand[] { ЛегковойАвтомобильКоманда },
					ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));

				ДобавитьИмущества(ref row, ref number, ВидТранспортногоСредства.ГрузовойАвтомобиль, "Автомобили грузовые:",
					new RoutedUICommand[] { ГрузовойАвтомобильКоманда },
					ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));

				ДобавитьИмущества(ref row, ref number, ВидТранспортногоСредства.МототранспортноеСредство, "Мототранспортные средства:",
					new RoutedUICommand[] { МототранспортноеСредствоКоманда },
					ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));

				ДобавитьИмущества(ref row, ref number, ВидТранспортногоСредства.СельскохозяйственнаяТехника, "Сельскохозяйственная техника:",
					new RoutedUICommand[] { СельскохозяйственнаяТехникаКоманда },
					ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));

				ДобавитьИмущества(ref row, ref number, ВидТранспортногоСредства.ВодныйТранспорт, "Водный транспорт:",
					new RoutedUICommand[] { ВодныйТранспортКоманда },
					ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));

				ДобавитьИмущества(ref row, ref number, ВидТранспортногоСредства.ВоздушныйТранспорт, "Воздушный транспорт:",
					new RoutedUICommand[] { ВоздушныйТранспортКоманда },
					ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));

				ДобавитьИмущества(ref row, ref number, ВидТранспортногоСредства.ИноеТранспортноеСредство, "Иные транспортные средства:",
					new RoutedUICommand[] { ИноеТранспортноеСредствоКоманда },
					ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)));
				
				this.PART_View.Select(ActiveRow, 0);
			}
		}

		/// <summary>
		/// Any change to the vehicles collection, including the page's own adds, removes and
		/// replacements, rebuilds the grid.
		/// </summary>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			this.UpdateView();
		}

		/// <summary>
		/// Reacts only to DataContext changes: it unsubscribes from the previous collection,
		/// subscribes to the new one, resets the active row, restores column widths and rebuilds
		/// the grid.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			if (ReferenceEquals(e.Property, Page.DataContextProperty)) {
				this.Справка = this.DataContext as Справка;
				if (e.OldValue is Справка) ((Справка)e.OldValue).ТранспортныеСредства.CollectionChanged -= OnCollectionChanged;
				if (this.Справка != null) {
					this.Справка.ТранспортныеСредства.CollectionChanged += new NotifyCollectionChangedEventHandler(OnCollectionChanged);
				}
				ActiveRow = 0;
				// Настройки
				this.Update(this.НомерПоПорядку, "ТранспортныеСредства:НомерПоПорядку");
				this.Update(this.НомерПоПорядкуПодраздела, "ТранспортныеСредства:НомерПоПорядкуПодраздела");
				this.Update(this.ВидМаркаМодельТранспортногоСредстваГодИзготовления, "ТранспортныеСредства:ВидМаркаМодельТранспортногоСредстваГодИзготовления");
				this.Update(this.ВидСобственности, "ТранспортныеСредства:ВидСобственности");
				this.Update(this.МестоРегистрации, "ТранспортныеСредства:МестоРегистрации");
				UpdateView();
			}
		}

		/// <summary>
		/// Saves the current column widths to settings each time navigation asks for the page
		/// state, then returns the data context and section for navigation to keep.
		/// </summary>
		CustomContentState IProvideCustomContentState.GetContentState() {
			// Настройки
			Настройки.ТекущиеНастройки["ТранспортныеСредства:НомерПоПорядку"] = this.НомерПоПорядку.Width;
			Настройки.ТекущиеНастройки["ТранспортныеСредства:НомерПоПорядкуПодраздела"] = this.НомерПоПорядкуПодраздела.Width;
			Настройки.ТекущиеНастройки["ТранспортныеСредства:ВидМаркаМодельТранспортногоСредстваГодИзготовления"] = this.ВидМаркаМодельТранспортногоСредстваГодИзготовления.Width;
			Настройки.ТекущиеНастройки["ТранспортныеСредства:ВидСобственности"] = this.ВидСобственности.Width;
			Настройки.ТекущиеНастройки["ТранспортныеСредства:МестоРегистрации"] = this.МестоРегистрации.Width;
			Настройки.ТекущиеНастройки.Save();

			return new PageCustomContentState(this.DataContext, this.Tag as Раздел);
		}

		/// <summary>
		/// Applies a saved width only if the stored value is a GridLength; any other or missing
		/// value keeps the width set in markup.
		/// </summary>
		private void Update(DataGridColumnDefinition target, string key) {
			object value = Настройки.ТекущиеНастройки[key];
			if (value != null && value is GridLength) {
				target.Width = (GridLength)value;
			}
		}

		/// <summary>
		/// Looks up the bank accounts section and navigates to its Uri, passing the same Справка as
		/// the navigation state.
		/// </summary>
		private void NextButton_Click(object sender, RoutedEventArgs e) {
			if (this.NavigationService != null) {
				Раздел раздел = this.Справка.FindSectionByUri(new Uri(@"/БК;component/Страницы/СведенияОСчетахВБанкахИИныхКредитныхОрганизациях.xaml", UriKind.Relative));
				this.NavigationService.Navigate(раздел.Uri, this.Справка);
			}
		}

		/// <summary>
		/// Same as NextButton_Click, but goes back to the real estate section.
		/// </summary>
		private void PrevButton_Click(object sender, RoutedEventArgs e) {
			if (this.NavigationService != null) {
				Раздел раздел = this.Справка.FindSectionByUri(new Uri(@"/БК;component/Страницы/НедвижимоеИмущество.xaml", UriKind.Relative));
				this.NavigationService.Navigate(раздел.Uri, this.Справка);
			}
		}
	}
}
