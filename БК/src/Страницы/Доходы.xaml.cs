/*
 * Builds the income section of a Справка as a grid page and keeps the grid in step with the list
 * Справка.Доходы. UpdateView rebuilds the grid from that list. Ordinary incomes come first, one
 * numbered row each. Then comes an "Иные доходы" header with a button opening the add menu, then
 * one row per ИнойДоход, and last a total row whose value comes from a MultiBinding over every
 * income's ВеличинаДохода. Adding goes through routed commands: the static Factory maps each
 * command to a model type, and the dialog result is appended. Editing replaces one row in place
 * through ОбновитьДоход, and cut, copy, paste and remove act on ИнойДоход rows through the Tag
 * tuples stored on cells and rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ObjectModel.DataProcessing.Converters;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using БК.Converters;
using БК.Help;
using BindingOperations = System.Windows.Data.BindingOperations;
using DataGrid = System.ObjectModel.DataProcessing.UI.DataGrid;
using DataGridCell = System.ObjectModel.DataProcessing.UI.DataGridCell;
using DataGridCellEventArgs = System.ObjectModel.DataProcessing.UI.DataGridCellEventArgs;
using DataGridCellEventHandler = System.ObjectModel.DataProcessing.UI.DataGridCellEventHandler;
using DataGridColumnDefinition = System.ObjectModel.DataProcessing.UI.DataGridColumnDefinition;
using DataGridRowDefinition = System.ObjectModel.DataProcessing.UI.DataGridRowDefinition;
using DropDownButton = System.ObjectModel.DataProcessing.UI.DropDownButton;
using LengthConverter = System.ObjectModel.DataProcessing.Converters.LengthConverter;
using Page = System.Windows.Controls.Page;
using БК.МодельДанных;

namespace БК.Страницы
{
	using System.ObjectModel.DataProcessing;

	public partial class Доходы : Page, IProvideCustomContentState
	{
		/// <summary>
		/// Marks F5 as handled in the preview phase so the key stops here, for example before a
		/// refresh key binding on a navigation host could reload the page.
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
		/// The data being edited, set whenever DataContext changes; it stays null if the
		/// DataContext is not a Справка, and then UpdateView only clears the grid.
		/// </summary>
		private Справка Справка;

		public Доходы()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each of these commands is a key in Factory. OnExecutedCommand creates the model type
		/// paired with the command, so a command without a Factory entry is not handled there.
		/// </summary>
		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиТранспортногоСредстваКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиТранспортногоСредства, "НовыйДоходПолученныйОтПродажиТранспортногоСредства", typeof(Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиГаражаКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиГаража, "НовыйДоходПолученныйОтПродажиГаража", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиКвартирыКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиКвартиры, "НовыйДоходПолученныйОтПродажиКвартиры", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиЗемельногоУчасткаКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиЗемельногоУчастка, "НовыйДоходПолученныйОтПродажиЗемельногоУчастка", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиЖилогоДомаКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиЖилогоДома, "НовыйДоходПолученныйОтПродажиЖилогоДома", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиЖилогоДомаСУчасткомКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиЖилогоДомаСУчастком, "НовыйДоходПолученныйОтПродажиЖилогоДомаСУчастком", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиДолиВУставномКапиталеКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиДолиВУставномКапитале, "НовыйДоходПолученныйОтПродажиДолиВУставномКапитале", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиЦенныхБумагКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиЦенныхБумаг, "НовыйДоходПолученныйОтПродажиЦенныхБумаг", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтСдачиТранспортногоСредстваВАрендуКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтСдачиТранспортногоСредстваВАренду, "НовыйДоходПолученныйОтСдачиТранспортногоСредстваВАренду", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтСдачиКвартирыВАрендуКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтСдачиКвартирыВАренду, "НовыйДоходПолученныйОтСдачиКвартирыВАренду", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиИмуществаКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиИмущества, "НовыйДоходПолученныйОтПродажиИмущества", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтПродажиНедвижимогоИмуществаКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтПродажиНедвижимогоИмущества, "НовыйДоходПолученныйОтПродажиНедвижимогоИмущества", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтСдачиИмуществаВАрендуКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтСдачиИмуществаВАренду, "НовыйДоходПолученныйОтСдачиИмуществаВАренду", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйОтСдачиНедвижимогоИмуществаВАрендуКоманда = new RoutedUICommand(Properties.Resources.НовыйДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду, "НовыйДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду", typeof (Доходы));

		/// <summary>
		/// These three commands get no Factory entry in the static constructor, so
		/// OnExecutedCommand leaves them unhandled.
		/// </summary>
		public static readonly RoutedUICommand НовыйВыплатыУчастникамБоевыхДействий = new RoutedUICommand("Выплаты участникам боевых действий", "НовыйВыплатыУчастникамБоевыхДействий", typeof (Доходы));

		public static readonly RoutedUICommand НовыйАлименты = new RoutedUICommand("Алименты", "НовыйАлименты", typeof (Доходы));

		public static readonly RoutedUICommand НовыйПенсия = new RoutedUICommand("Пенсия", "НовыйПенсия", typeof (Доходы));

		public static readonly RoutedUICommand НовыйИнойДоходКоманда = new RoutedUICommand("Добавить иной доход", "НовыйИнойДоход", typeof (Доходы));

		public static readonly RoutedUICommand НовыйИнойДоходПолученныйОтФизическогоЛицаКоманда = new RoutedUICommand("Добавить иной доход, полученный от физического лица", "НовыйИнойДоходПолученныйОтФизическогоЛица", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйВПорядкеДаренияКоманда = new RoutedUICommand("Добавить доход, полученный в порядке дарения", "НовыйДоходПолученныйВПорядкеДарения", typeof (Доходы));

		public static readonly RoutedUICommand НовыйДоходПолученныйВПорядкеНаследованияКоманда = new RoutedUICommand("Добавить доход, полученный в порядке наследования", "НовыйДоходПолученныйВПорядкеНаследования", typeof (Доходы));

		/// <summary>
		/// Maps a command to the Доход subtype it creates, plus a string that OnExecutedCommand may
		/// copy into КатегорияДохода. Every entry registered below uses an empty string.
		/// </summary>
		private static readonly IDictionary<ICommand, Tuple<Type, string>> Factory = new Dictionary<ICommand, Tuple<Type, string>>();

		private static Lazy<Classifier> TypeOfIncomeClassifier = new Lazy<Classifier>(() => Classifier.Load("C02", null));

		/// <summary>
		/// Runs once per type, before any instance exists, so Factory and InfoImageControlTemplate
		/// are ready before the first UpdateView.
		/// </summary>
		static Доходы()
		{
			Factory[НовыйДоходПолученныйОтПродажиТранспортногоСредстваКоманда] = Tuple.Create(typeof (ДоходПолученныйОтПродажиТранспортногоСредства), "");
			Factory[НовыйДоходПолученныйОтПродажиГаражаКоманда] = Tuple.Create(typeof (ДоходПолученныйОтПродажиГаража), "");
			Factory[НовыйДоходПолученныйОтПродажиКвартирыКоманда] = Tuple.Create(typeof (ДоходПолученныйОтПродажиКвартиры), "");
			Factory[НовыйДоходПолученныйОтПродажиЗемельногоУчасткаКоманда] = Tuple.Create(typeof (ДоходПолученныйОтПродажиЗемельногоУчастка), "");
			Factory[НовыйДоходПолученныйОтПродажиЖилогоДомаКоманда] = Tuple.Create(typeof (МодельДанных.Доходы.ДоходПолученныйОтПродажиЖилогоДома), "");
			Factory[НовыйДоходПолученныйОтПродажиЖилогоДомаСУчасткомКоманда] = Tuple.Create(typeof (МодельДанных.Доходы.ДоходПолученныйОтПродажиЖилогоДомаСУчастком), "");
			Factory[НовыйДоходПолученныйОтПродажиДолиВУставномКапиталеКоманда] = Tuple.Create(typeof (ДоходПолученныйОтПродажиДолиВУставномКапитале), "");
			Factory[НовыйДоходПолученныйОтПродажиЦенныхБумагКоманда] = Tuple.Create(typeof (ДоходПолученныйОтПродажиЦенныхБумаг), "");
			Factory[НовыйДоходПолученныйОтСдачиТранспортногоСредстваВАрендуКоманда] = Tuple.Create(typeof (ДоходПолученныйОтСдачиТранспортногоСредстваВАренду), "");
			Factory[НовыйДоходПолученныйОтСдачиКвартирыВАрендуКоманда] = Tuple.Create(typeof (ДоходПолученныйОтСдачиКвартирыВАренду), "");
			Factory[НовыйДоходПолученныйОтПродажиИмуществаКоманда] = Tuple.Create(typeof (ДоходПолученныйОтПродажиИмущества), "");
			Factory[НовыйДоходПолученныйОтПродажиНедвижимогоИмуществаКоманда] = Tuple.Create(typeof (МодельДанных.Доходы.ДоходПолученныйОтПродажиИногоНедвижимогоИмущества), "");
			Factory[НовыйДоходПолученныйОтСдачиИмуществаВАрендуКоманда] = Tuple.Create(typeof (ДоходПолученныйОтСдачиИмуществаВАренду), "");
			Factory[НовыйДоходПолученныйОтСдачиНедвижимогоИмуществаВАрендуКоманда] = Tuple.Create(typeof (МодельДанных.Доходы.ДоходПолученныйОтСдачиИногоНедвижимогоИмуществаВАренду), "");
			Factory[НовыйИнойДоходПолученныйОтФизическогоЛицаКоманда] = Tuple.Create(typeof (МодельДанных.Доходы.ИнойДоходПолученныйОтФизическогоЛица), "");
			Factory[НовыйДоходПолученныйВПорядкеДаренияКоманда] = Tuple.Create(typeof (МодельДанных.Доходы.ДоходПолученныйВПорядкеДарения), "");
			Factory[НовыйДоходПолученныйВПорядкеНаследованияКоманда] = Tuple.Create(typeof (МодельДанных.Доходы.ДоходПолученныйВПорядкеНаследования), "");
			Factory[НовыйИнойДоходКоманда] = Tuple.Create(typeof (МодельДанных.Доходы.ИнойДоходПрочее), "");

			// The "as" cast leaves the template null if the application resource is missing or of
			// another type; info icons then render without a template.
			InfoImageControlTemplate = Application.Current.Resources["InfoImage"] as ControlTemplate;
		}

		/// <summary>
		/// Every routed command reaching this handler is reported as executable, including ones
		/// with no Factory entry.
		/// </summary>
		private void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		/// <summary>
		/// Creates a blank income of the mapped type and shows it in a modal EditWindow. The income
		/// joins Справка.Доходы only if the dialog returns true; on cancel the new object is
		/// discarded and the list is untouched.
		/// </summary>
		private void OnExecutedCommand(object sender, ExecutedRoutedEventArgs e)
		{
			Tuple<Type, string> tuple;
			if (Factory.TryGetValue(e.Command, out tuple))
			{
				// Activator.CreateInstance needs a public parameterless constructor on every type
				// stored in Factory.
				var доход = (Доход)Activator.CreateInstance(tuple.Item1);

				if (tuple.Item1 == typeof(ИнойДоход))
				{
					(доход as ИнойДоход).КатегорияДохода = tuple.Item2;
				}

				// Owning the dialog by the main window keeps it on top of that window and centred
				// relative to it.
				var window = new EditWindow(доход)
				{
					Owner = MainWindow.Instance
				};

				// ShowDialog returns bool?, and a null result counts as cancel here.
				if ((window.ShowDialog() ?? false) == true)
				{
					// Checks errors before adding, so the row's error colouring is correct as soon
					// as the rebuilt grid binds to HasError.
					доход.CheckForErrors();
					Справка.Доходы.Add(доход);
					UpdateView();
					PART_View.Focus();

					// UpdateView has just recreated every cell, so the new record's position is
					// found by scanning the cells again.
					Select(доход);
				}
				// Handled is set only for commands found in Factory, so other commands keep
				// routing.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Moves the grid selection to the first cell whose tag refers to this exact object.
		/// </summary>
		private void Select(Доход доход)
		{
			var tuple = FindObjectPosition(доход);
			PART_View.Select(tuple.Item1, tuple.Item2);
		}

		/// <summary>
		/// Scans rows and then columns, and returns the first cell whose Tag tuple holds the same
		/// instance, compared by reference and not by value. Ordinary incomes are tagged in column
		/// 1 and other incomes in column 2.
		/// </summary>
		private Tuple<int, int> FindObjectPosition(Доход value)
		{
			for (int row = 0; row < PART_View.RowCount; row++)
			{
				for (int column = 0; column < PART_View.ColumnCount; column++)
				{
					var tuple = PART_View[row, column].Tag as Tuple<Доход, string, int>;
					if (tuple != null && object.ReferenceEquals(value, tuple.Item1))
					{
						return Tuple.Create(row, column);
					}
				}
			}

			// Falls back to the top-left cell when no cell refers to the object.
			return Tuple.Create(0, 0);
		}

		/// <summary>
		/// The tag is stored on the button so that RemoveButton_Click can read the record back from
		/// the sender.
		/// </summary>
		private Button CreateRemoveButton(object tag)
		{
			var result = new Button
			{
				Focusable = false,
				VerticalContentAlignment = VerticalAlignment.Center,
				HorizontalContentAlignment = HorizontalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Left,
				Style = (Style)Application.Current.Resources["Button:Minus"],
				Content = new Image
				{
					Source = (BitmapImage)Application.Current.Resources["MinusImage"]
				},
				Tag = tag,
				ToolTip = "Удалить запись"
			};

			result.Click += RemoveButton_Click;

			return result;
		}

		/// <summary>
		/// Shared by the row button and the "Удалить запись" menu item. Both read the record from
		/// the sender's Tag, and the user must confirm. Only ИнойДоход records are removed; for any
		/// other record nothing changes even after "Yes".
		/// </summary>
		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			var fe = sender as FrameworkElement;
			if (fe != null)
			{
				var tag = fe.Tag as Tuple<Доход, string, int>;
				if (tag != null && MessageBox.Show("Вы действительно хотите удалить запись?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
				{
					// Ordinary incomes fail this cast, so confirming removal of one of them has no
					// effect.
					var иной = tag.Item1 as ИнойДоход;
					if (иной != null)
					{
						// Removal is by position, found with IndexOf, and the whole grid is then
						// rebuilt so numbering and the total binding match the shortened list.
						int index = Справка.Доходы.IndexOf(иной);
						Справка.Доходы.RemoveAt(index);
						UpdateView();
					}
				}
			}
		}

		/// <summary>
		/// Puts an ИнойДоход record into the ContextMenuTools store without changing the list;
		/// PasteButton_Click can read it back later.
		/// </summary>
		private void CopyButton_Click(object sender, RoutedEventArgs e)
		{
			var fe = sender as FrameworkElement;
			if (fe == null)
			{
				return;
			}

			var tag = fe.Tag as Tuple<Доход, string, int>;
			if (tag == null || !(tag.Item1 is ИнойДоход))
			{
				return;
			}

			ContextMenuTools.SetData(tag.Item1);
		}

		/// <summary>
		/// Stores the record first and then removes it from the list, so a later paste can put it
		/// back at the end of the list.
		/// </summary>
		private void CutButton_Click(object sender, RoutedEventArgs e)
		{
			var fe = sender as FrameworkElement;
			if (fe == null)
			{
				return;
			}

			var tag = fe.Tag as Tuple<Доход, string, int>;
			if (tag == null || !(tag.Item1 is ИнойДоход))
			{
				return;
			}

			// The same instance that is stored is also removed from the list, so pasting adds that
			// object back and not a copy made here.
			ContextMenuTools.SetData(tag.Item1);
			int index = Справка.Доходы.IndexOf(tag.Item1 as ИнойДоход);
			Справка.Доходы.RemoveAt(index);
			UpdateView();
		}

		/// <summary>
		/// Reads an ИнойДоход from the ContextMenuTools store and appends it to Справка.Доходы.
		/// When the store holds nothing of that type, it returns without change.
		/// </summary>
		private void PasteButton_Click(object sender, RoutedEventArgs e)
		{
			var data = ContextMenuTools.GetData<ИнойДоход>();
			if (data == null)
			{
				return;
			}
			Справка.Доходы.Add(data);
			UpdateView();
		}

		/// <summary>
		/// A context menu lives in its own popup tree, so its MenuItem commands would not route to
		/// this page by themselves. Setting CommandTarget on every item sends them to the target
		/// given here.
		/// </summary>
		private void UpdateTarget(ContextMenu source, IInputElement target)
		{
			foreach (object item in source.Items)
			{
				if (item is MenuItem)
				{
					UpdateTarget((MenuItem)item, target);
				}
			}
		}

		/// <summary>
		/// Recurses into submenus so nested MenuItems get the same CommandTarget; items that are
		/// not MenuItem, such as separators, are skipped.
		/// </summary>
		private void UpdateTarget(MenuItem source, IInputElement target)
		{
			source.CommandTarget = target;
			foreach (object item in source.Items)
			{
				if (item is MenuItem)
				{
					UpdateTarget((MenuItem)item, target);
				}
			}
		}

		/// <summary>
		/// Builds the green "Добавить" button that opens the page's CommonContextMenu resource.
		/// UpdateView hooks its Click to place and open that menu.
		/// </summary>
		private Button CreatePlusButton()
		{
			var content = new StackPanel();
			content.Orientation = System.Windows.Controls.Orientation.Horizontal;

			// Width NaN lets the button size itself to the icon and text.
			var result = new Button
			{
				Width = Double.NaN,
				ContextMenu = (ContextMenu)Resources["CommonContextMenu"],
				Focusable = false,
				HorizontalAlignment = HorizontalAlignment.Left,
				Style = (Style)Application.Current.Resources["Button:Plus"],
				Content = content,
				Margin = new Thickness(0, 10, 0, 3)
			};

			content.Children.Add(
				new Image
				{
					Source = (BitmapImage)Resources["PlusImage"],
					Height = 16,
					Width = 16
				});

			content.Children.Add(
				new TextBlock
				{
					Text = "Добавить",
					VerticalAlignment = VerticalAlignment.Center,
					Margin = new Thickness(2, 0, 0, 0),
					Foreground = System.Windows.Media.Brushes.Green,
					FontWeight = FontWeights.Bold
				});

			return result;
		}

		/// <summary>
		/// Rebuilds the total row's MultiBinding from the current Bindings list. ОбновитьДоход
		/// calls it after swapping one entry, because the existing MultiBinding would keep using
		/// the old child binding.
		/// </summary>
		private void UpdateTotalBinding()
		{
			var total = new System.Windows.Data.MultiBinding()
			{
				Converter = new LengthConverter()
				{
					DebugInfo = 1
				},
				ConverterParameter = "+",
				Mode = System.Windows.Data.BindingMode.OneWay
			};
			total.Bindings.AddRange(Bindings);
			PART_View[TotalValueRowIndex, 3].SetBinding(
				DataGridCell.ValueProperty,
				total);
		}

		/// <summary>
		/// Rebuilds the whole grid. The order of steps fixes the row layout. Example with 3
		/// ordinary and 2 other incomes: rows 0–2 hold the ordinary incomes numbered 1–3, row 3 is
		/// the header numbered 4, rows 4–5 are "1)" and "2)", and row 6 is the total numbered 5.
		/// </summary>
		private void UpdateView()
		{
			// Clearing first means each call starts from an empty grid, so calling it again after
			// any list change does not duplicate rows.
			PART_View.ClearContent();
			if (Справка != null)
			{
				// current_row is the next free grid row, i the number shown in column 0, and
				// total_index the position of the next income in the bindings list.
				int current_row = 0;
				int i = 1;
				int total_index = 0;
				var bindings = new List<System.Windows.Data.BindingBase>();
				// ДобавитьДоход advances current_row itself through the ref parameter.
				foreach (var доход in Справка.Доходы.Where(доход => доход.ВидДохода != БК.ВидДохода.ИнойДоход))
				{
					ДобавитьДоход(ref current_row, доход, i);
					bindings.Add(
						new System.Windows.Data.Binding("ВеличинаДохода")
						{
							Source = доход,
							Mode = System.Windows.Data.BindingMode.OneWay
						});
					total_index++;
					i++;
				}

				// The header row takes the next number after the ordinary incomes; its column 0
				// cell later spans the header and all its sub-rows.
				PART_View[current_row, 0].Value = i;
				PART_View[current_row, 0].HorizontalTextAlignment = TextAlignment.Center;
				PART_View[current_row, 0].VerticalTextAlignment = VerticalAlignment.Top;
				PART_View[current_row, 0].IsReadOnly = true;

				PART_View[current_row, 1].LeftIcon = HelpInvoker.CreateHelpToolTip("ВидДохода:ИнойДоход");
				PART_View[current_row, 1].Value = "Иные доходы";
				PART_View[current_row, 1].TextWrapping = TextWrapping.Wrap;
				PART_View[current_row, 1].VerticalTextAlignment = VerticalAlignment.Center;
				PART_View[current_row, 1].IsReadOnly = true;
				PART_View[current_row, 1].ColumnSpan = 2;
				Button dropDownButton;
				// The same button object is used as the cell's Bottom content and in the handlers
				// below, which read its ContextMenu.
				PART_View[current_row, 1].Bottom = dropDownButton = CreatePlusButton();

				PART_View[current_row, 1].ContextMenu = ContextMenuTools.CreateContextMenu(
					new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click));

				// Binds the button's command target to the nearest ancestor Page, so commands
				// issued from the button route to this page.
				BindingOperations.SetBinding(
					dropDownButton,
					DropDownButton.CommandTargetProperty,
					new System.Windows.Data.Binding
					{
						RelativeSource = new System.Windows.Data.RelativeSource
						{
							AncestorType = typeof(Page),
							AncestorLevel = 1,
							Mode = System.Windows.Data.RelativeSourceMode.FindAncestor
						}
					});

				// Places the menu directly under the button and points its items at this page
				// before opening it.
				dropDownButton.Click += delegate
				{
					dropDownButton.ContextMenu.PlacementTarget = dropDownButton;
					dropDownButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
					dropDownButton.ContextMenu.PlacementRectangle = new Rect(0, 0, dropDownButton.ActualWidth, dropDownButton.ActualHeight);
					UpdateTarget(dropDownButton.ContextMenu, this);
					dropDownButton.ContextMenu.IsOpen = true;
				};

				// Clicking the header cell opens the same menu, placed under the cell's presenter
				// instead of under the button.
				PART_View[current_row, 1].Click += delegate(object sender, DataGridCellEventArgs e)
				{
					dropDownButton.ContextMenu.PlacementTarget = e.Cell.Presenter;
					dropDownButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
					dropDownButton.ContextMenu.PlacementRectangle = new Rect(0, 0, e.Cell.Presenter.ActualWidth, e.Cell.Presenter.ActualHeight);
					UpdateTarget(dropDownButton.ContextMenu, this);
					dropDownButton.ContextMenu.IsOpen = true;
				};

				PART_View[current_row, 3].IsReadOnly = true;

				// Moves past the header row; i now holds the number the total row will show.
				current_row++;
				i++;
				int j = 1;
				// Other incomes are shown in list order with local numbers "1)", "2)", and so on,
				// in column 1; their details go in column 2.
				foreach (var доход in Справка.Доходы.Where(доход => доход.ВидДохода == БК.ВидДохода.ИнойДоход))
				{
					var description = ParseDescriptionAttribute(((ИнойДоход)доход).ВидИногоДохода.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault()).Trim();
					// Item3 is this income's index in the bindings list; ОбновитьДоход uses it to
					// replace the right child binding of the total after an edit.
					Tuple<Доход, string, int> tag = Tuple.Create<Доход, string, int>(доход, description, total_index);

					// Column 1 here is not spanned, unlike the ordinary rows, so the local number
					// and the detail cell sit side by side.
					PART_View[current_row, 1].Value = String.Format("{0})", j);
					PART_View[current_row, 1].HorizontalTextAlignment = TextAlignment.Right;

					PART_View[current_row, 2].LeftIcon = HelpInvoker.CreateHelpToolTip("ВидИногоДохода:" + ((ИнойДоход)доход).ВидИногоДохода);
					PART_View[current_row, 2].SetBinding(DataGridCell.ValueProperty, доход, "СведениеОДоходеДляОтображения", System.Windows.Data.BindingMode.OneWay);
					PART_View[current_row, 2].TextWrapping = TextWrapping.Wrap;
					PART_View[current_row, 2].VerticalTextAlignment = VerticalAlignment.Center;
					PART_View[current_row, 2].IsReadOnly = true;
					PART_View[current_row, 2].Tag = tag;

					if (!String.IsNullOrEmpty(description))
					{
						PART_View[current_row, 2].LeftIcon = new ContentControl()
						{
							Template = InfoImageControlTemplate,
							Width = 14,
							Margin = new Thickness(2, 2, 5, 2),
							SnapsToDevicePixels = false,
							Cursor = System.Windows.Input.Cursors.Hand,
							ToolTip = CreateToolTip(description, 300)
						};
					}

					// The callback ORs in the result, so a record already flagged with HasError
					// stays flagged even when this validation finds nothing.
					доход.ValidateAsync(
						(so, res) =>
						{
							((Доход)so).HasError |= res.Any();
						});

					// The converter receives the record's HasError and the main window's
					// ShowInvalidAddresses and picks one of the two colours given as its
					// parameter.
					PART_View[current_row, 2].SetMultiBinding(
						DataGridCell.BackgroundProperty,
						System.Windows.Data.BindingMode.OneWay,
						new AllBoolToColorConv(),
						new ArrayExtension(new[] { Colors.Transparent, Адрес.InvalidAddressColor }),
						new System.Windows.Data.Binding("HasError") { Source = доход },
						new System.Windows.Data.Binding("ShowInvalidAddresses") { Source = MainWindow.Instance });

					// Both the ellipsis button and a double click open the edit dialog for this
					// row.
					PART_View[current_row, 2].EllipsisClick += OnEllipsisClick;
					PART_View[current_row, 2].DoubleClick += OnEllipsisClick;
					PART_View[current_row, 2].EllipsisVisibility = Visibility.Visible;
					// The cell reads its value from the income's ВеличинаДохода; IsReadOnly below
					// prevents typing, so changes come only through the edit dialog.
					PART_View[current_row, 3].SetBinding(
						DataGridCell.ValueProperty,
						доход,
						"ВеличинаДохода",
						System.Windows.Data.BindingMode.TwoWay);
					// Formats the amount with space-separated groups of three digits, a
					// non-breaking space before the last group, and two decimal places.
					PART_View[current_row, 3].StringFormat = "### ### ###\u00A0##0.00";
					PART_View[current_row, 3].HorizontalTextAlignment = TextAlignment.Right;
					PART_View[current_row, 3].VerticalTextAlignment = VerticalAlignment.Center;
					PART_View[current_row, 3].IsReadOnly = true;

					// The row definition carries the same tag as the detail cell, so the remove
					// button and the context menu act on this record.
					PART_View.RowDefinitions[current_row].Tag = tag;
					PART_View.RowDefinitions[current_row].Content = CreateRemoveButton(tag);
					PART_View.RowDefinitions[current_row].ContextMenu = CreateContextMenu(tag);

					current_row++;
					j++;

					bindings.Add(
						new System.Windows.Data.Binding("ВеличинаДохода")
						{
							Source = доход,
							Mode = System.Windows.Data.BindingMode.OneWay
						});
					total_index++;
				}

				// i − 2 is the header row, because i was raised once for the header and once more
				// after it. In the example above i is 5, so row 3 spans j = 3 rows: the header and
				// its two sub-rows.
				PART_View[i - 2, 0].RowSpan = j;
				PART_View.RowDefinitions[i - 2].Tag = null;
				PART_View.RowDefinitions[i - 2].ContextMenu = null;

				// The total row's value is built from the bindings collected for every income,
				// ordinary and other, in list order.
				var total = new System.Windows.Data.MultiBinding()
				{
					Converter = new LengthConverter()
					{
						DebugInfo = 1
					},
					ConverterParameter = "+",
					Mode = System.Windows.Data.BindingMode.OneWay
				};
				total.Bindings.AddRange(bindings);

				// The list is kept so that ОбновитьДоход can replace one entry and
				// UpdateTotalBinding can rebuild the total.
				Bindings = bindings;

				PART_View[current_row, 0].Value = i;
				PART_View[current_row, 0].HorizontalTextAlignment = TextAlignment.Center;
				PART_View[current_row, 0].VerticalTextAlignment = VerticalAlignment.Center;
				PART_View[current_row, 0].IsReadOnly = true;

				PART_View[current_row, 1].Value = "Итого доход за отчётный период";
				PART_View[current_row, 1].TextWrapping = TextWrapping.Wrap;
				PART_View[current_row, 1].VerticalTextAlignment = VerticalAlignment.Center;
				PART_View[current_row, 1].IsReadOnly = true;
				PART_View[current_row, 1].ColumnSpan = 2;

				PART_View[current_row, 3].SetBinding(
					DataGridCell.ValueProperty,
					total);
				PART_View[current_row, 3].StringFormat = "### ### ###\u00A0##0.00";
				PART_View[current_row, 3].IsReadOnly = true;
				PART_View[current_row, 3].HorizontalTextAlignment = TextAlignment.Right;
				PART_View[current_row, 3].FontWeight = FontWeights.Bold;
				PART_View[current_row, 3].Foreground = System.Windows.Media.Brushes.Blue;
				// Remembered so UpdateTotalBinding can find the total cell without scanning.
				TotalValueRowIndex = current_row;
				PART_View.Select(0, 0);
			}
		}

		/// <summary>
		/// Builds the per-row menu. Each item's handler receives the tag through ContextMenuTools,
		/// and those handlers act only on ИнойДоход records.
		/// </summary>
		private ContextMenu CreateContextMenu(Tuple<Доход, string, int> tag)
		{
			return
				ContextMenuTools.CreateContextMenu(
					tag,
					new List<ContextMenuTools.TMenuItem>
					{
						new ContextMenuTools.TMenuItem("Удалить запись", RemoveButton_Click, "MinusImage"),
						new ContextMenuTools.TMenuSeparator(),
						new ContextMenuTools.TMenuItem("Копировать запись", CopyButton_Click),
						new ContextMenuTools.TMenuItem("Вырезать запись", CutButton_Click),
						new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click),
					});
		}

		/// <summary>
		/// Edits a clone rather than the stored record, so cancelling the dialog leaves the
		/// original and its bindings unchanged.
		/// </summary>
		private void OnEllipsisClick(object sender, DataGridCellEventArgs e)
		{
			if (e.Cell != null)
			{
				var tag = (Tuple<Доход, string, int>)e.Cell.Tag;
				var data = tag.Item1;
				// The clone is cast back to Доход after the dialog, so Clone must return an object
				// of a Доход subtype.
				var copy = data.Clone();
				var window = new EditWindow(copy)
				{
					Owner = MainWindow.Instance
				};
				// On OK the clone replaces the original in place: same row, same list position and
				// same slot in the total's bindings.
				if ((window.ShowDialog() ?? false) == true)
				{
					var result = (Доход)copy;
					result.CheckForErrors();
					// tag.Item3 is the slot in Bindings recorded when the row was built.
					ОбновитьДоход(e.Cell.RowIndex, tag.Item3, result, data);
					Select(result);
				}
			}
		}

		/// <summary>
		/// Rebinds one grid row to the new object and puts the new object at the old one's position
		/// in Справка.Доходы. Only ИнойДоход rows are handled; for other kinds nothing changes.
		/// </summary>
		private void ОбновитьДоход(
			int row,
			int bindingIndex,
			Доход @new,
			Доход old)
		{
			Tuple<Доход, string, int> tag = null;
			// Rows are rebound one cell at a time instead of calling UpdateView, so the other rows
			// are left as they are.
			if (@new.ВидДохода == БК.ВидДохода.ИнойДоход)
			{
				var description = ParseDescriptionAttribute(((ИнойДоход)@new).ВидИногоДохода.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault()).Trim();
				PART_View[row, 2].ClearBinding(DataGridCell.ValueProperty);
				PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, @new, "СведениеОДоходеДляОтображения", System.Windows.Data.BindingMode.OneWay);
				PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
				PART_View[row, 2].VerticalTextAlignment = VerticalAlignment.Center;
				PART_View[row, 2].IsReadOnly = true;
				PART_View[row, 2].Tag = tag = new Tuple<Доход, string, int>(@new, description, bindingIndex);

				if (!String.IsNullOrEmpty(description))
				{
					PART_View[row, 2].LeftIcon = new ContentControl()
					{
						Template = InfoImageControlTemplate,
						Width = 14,
						Margin = new Thickness(2, 2, 5, 2),
						SnapsToDevicePixels = false,
						Cursor = System.Windows.Input.Cursors.Hand,
						ToolTip = CreateToolTip(description)
					};
				}

				PART_View[row, 2].SetMultiBinding(
					DataGridCell.BackgroundProperty,
					System.Windows.Data.BindingMode.OneWay,
					new AllBoolToColorConv(),
					new ArrayExtension(new[] { Colors.Transparent, Адрес.InvalidAddressColor }),
					new System.Windows.Data.Binding("HasError") { Source = @new },
					new System.Windows.Data.Binding("ShowInvalidAddresses") { Source = MainWindow.Instance });

				// The binding returned here takes over the old one's slot, so the total follows
				// the new object's ВеличинаДохода.
				var binding = PART_View[row, 3].SetBinding(
					DataGridCell.ValueProperty,
					@new,
					"ВеличинаДохода",
					System.Windows.Data.BindingMode.TwoWay);
				// bindingIndex must be a valid index into Bindings; UpdateView assigns these
				// indices in the same order it fills the list.
				Bindings[bindingIndex] = binding;
				PART_View[row, 3].StringFormat = "### ### ###\u00A0##0.00";
				PART_View[row, 3].HorizontalTextAlignment = TextAlignment.Right;
				PART_View[row, 3].VerticalTextAlignment = VerticalAlignment.Center;
				PART_View[row, 3].IsReadOnly = true;
				// Replacement is by position, found with IndexOf on the old instance, so the
				// record keeps its place in the list.
				var index = Справка.Доходы.IndexOf(old);
				Справка.Доходы[index] = @new;
				PART_View.RowDefinitions[row].Tag = tag;
				PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
				PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);

				// The old MultiBinding still holds the replaced child binding, so the total is
				// rebuilt last, after Bindings has been updated.
				UpdateTotalBinding();
			}
		}

		/// <summary>
		/// Builds a two-column grid: the info icon in an auto-sized column and the text wrapping at
		/// the given width in the other. Passing PositiveInfinity removes the wrap limit.
		/// </summary>
		private static object CreateToolTip(string value, double width = 300)
		{
			var content = new Grid();
			content.ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = GridLength.Auto
			});
			content.ColumnDefinitions.Add(new ColumnDefinition());
			content.Children.Add(
				new ContentControl()
				{
					Template = InfoImageControlTemplate,
					Width = 32,
					Margin = new Thickness(2, 2, 10, 2),
					SnapsToDevicePixels = false,
					Opacity = 0.9,
					VerticalAlignment = VerticalAlignment.Top
				});
			content.Children.Add(
				new TextBlock
				{
					Text = value,
					TextWrapping = TextWrapping.Wrap,
					VerticalAlignment = VerticalAlignment.Top,
					Margin = new Thickness(5, 5, 5, 5),
					MaxWidth = width,
					HorizontalAlignment = HorizontalAlignment.Left
				});
			Grid.SetColumn(content.Children[0], 0);
			Grid.SetColumn(content.Children[1], 1);
			return content;
		}

		/// <summary>
		/// Shared by every icon and tooltip built here; set once in the static constructor.
		/// </summary>
		private static readonly ControlTemplate InfoImageControlTemplate;
		/// <summary>
		/// One binding per income in list order, rebuilt by UpdateView and edited in place by
		/// ОбновитьДоход.
		/// </summary>
		private System.Collections.Generic.List<System.Windows.Data.BindingBase> Bindings;
		/// <summary>
		/// Row of the total cell from the last UpdateView.
		/// </summary>
		private int TotalValueRowIndex;

		private static string ParseDescriptionAttribute(DescriptionAttribute attribute)
		{
			return String.Empty;
		}

		/// <summary>
		/// Fills one ordinary-income row at the given row and then increments row through the ref
		/// parameter. Columns 1–2 are merged for the description, and column 3 holds the amount,
		/// left editable.
		/// </summary>
		private void ДобавитьДоход(ref int row, Доход доход, int i)
		{
			var description = ParseDescriptionAttribute(доход.ВидДохода.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault()).Trim();

			PART_View[row, 0].Value = i;
			PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;
			PART_View[row, 0].VerticalTextAlignment = VerticalAlignment.Center;
			PART_View[row, 0].IsReadOnly = true;

			PART_View[row, 1].LeftIcon = HelpInvoker.CreateHelpToolTip("ВидДохода:" + доход.ВидДохода);
			PART_View[row, 1].SetBinding(DataGridCell.ValueProperty, доход, "СведениеОДоходе", System.Windows.Data.BindingMode.OneWay);
			PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
			PART_View[row, 1].VerticalTextAlignment = VerticalAlignment.Center;
			PART_View[row, 1].IsReadOnly = true;
			PART_View[row, 1].ColumnSpan = 2;
			// Item3 is 0 for ordinary incomes; their rows have no edit handler that would read it.
			PART_View[row, 1].Tag = new Tuple<Доход, string, int>(доход, description, 0);

			if (!String.IsNullOrEmpty(description))
			{
				PART_View[row, 1].LeftIcon = new ContentControl()
				{
					Template = InfoImageControlTemplate,
					Width = 14,
					Margin = new Thickness(2, 2, 5, 2),
					SnapsToDevicePixels = false,
					Cursor = System.Windows.Input.Cursors.Hand,
					ToolTip = CreateToolTip(description)
				};
			}

			PART_View[row, 1].SetMultiBinding(
				DataGridCell.BackgroundProperty,
				System.Windows.Data.BindingMode.OneWay,
				new AllBoolToColorConv(),
				new ArrayExtension(new[] { Colors.Transparent, Адрес.InvalidAddressColor }),
				new System.Windows.Data.Binding("HasError") { Source = доход },
				new System.Windows.Data.Binding("ShowInvalidAddresses") { Source = MainWindow.Instance });

			// TwoWay with IsReadOnly false below lets the user type the amount directly into the
			// grid, and the total follows through its bound ВеличинаДохода.
			PART_View[row, 3].SetBinding(
				DataGridCell.ValueProperty,
				доход,
				"ВеличинаДохода",
				System.Windows.Data.BindingMode.TwoWay);
			PART_View[row, 3].StringFormat = "### ### ###\u00A0##0.00";
			PART_View[row, 3].HorizontalTextAlignment = TextAlignment.Right;
			PART_View[row, 3].VerticalTextAlignment = VerticalAlignment.Center;
			PART_View[row, 3].Foreground = System.Windows.Media.Brushes.Blue;
			// This is the only amount cell left editable; other-income amounts change only through
			// the edit dialog.
			PART_View[row, 3].IsReadOnly = false;
			row++;
		}

		/// <summary>
		/// Subscribes when the page loads, so selection changes that happen before loading are not
		/// handled.
		/// </summary>
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			PART_View.SelectedItemChanged += PartViewSelectedItemChanged;
		}

		/// <summary>
		/// Shows the selected cell's description text in the info panel, or clears the panel. The
		/// layout is then updated so the grid resizes around the panel's new content.
		/// </summary>
		void PartViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<DataGridCell> e)
		{
			var cell = e.NewValue;
			var tag = cell != null ? cell.Tag as Tuple<Доход, string> : null;
			if (tag != null && !String.IsNullOrEmpty(tag.Item2))
			{
				PART_InfoPanel.Content = CreateToolTip(tag.Item2, Double.PositiveInfinity);
			}
			else
			{
				PART_InfoPanel.Content = null;
			}
			PART_View.UpdateLayout();
			PART_View.InvalidateMeasure();
		}

		/// <summary>
		/// A new DataContext restores the saved column widths and rebuilds the grid. Other property
		/// changes only reach the base handler.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (object.ReferenceEquals(e.Property, DataContextProperty))
			{
				// Read before the Update calls and UpdateView, which both need the current
				// Справка.
				Справка = DataContext as Справка;
				Update(НомерПоПорядку, "СведенияОДоходах:НомерПоПорядку");
				Update(НомерПоПорядкуПодраздела, "СведенияОДоходах:НомерПоПорядкуПодраздела");
				Update(ВидДохода, "СведенияОДоходах:ВидДохода");
				Update(ВеличинаДохода, "СведенияОДоходах:ВеличинаДохода");
				UpdateView();
			}
		}

		/// <summary>
		/// Called when the page is navigated away from. It saves the current column widths under
		/// the keys that Update reads on the next DataContext change, then hands the data and
		/// section to the navigation journal.
		/// </summary>
		CustomContentState IProvideCustomContentState.GetContentState()
		{
			Настройки.ТекущиеНастройки["СведенияОДоходах:НомерПоПорядку"] = НомерПоПорядку.Width;
			Настройки.ТекущиеНастройки["СведенияОДоходах:НомерПоПорядкуПодраздела"] = НомерПоПорядкуПодраздела.Width;
			Настройки.ТекущиеНастройки["СведенияОДоходах:ВидДохода"] = ВидДохода.Width;
			Настройки.ТекущиеНастройки["СведенияОДоходах:ВеличинаДохода"] = ВеличинаДохода.Width;
			Настройки.ТекущиеНастройки.Save();
			// Tag is passed through only if it is a Раздел; otherwise null is stored in the state.
			return new PageCustomContentState(DataContext, this.Tag as Раздел);
		}

		/// <summary>
		/// Applies a saved width only when the setting exists and holds a GridLength; otherwise the
		/// column keeps its XAML width.
		/// </summary>
		private void Update(DataGridColumnDefinition target, string key)
		{
			var width = Настройки.ТекущиеНастройки[key];
			if (width != null && width is GridLength)
			{
				target.Width = (GridLength)width;
			}
		}

		/// <summary>
		/// Moves on to the expenses page, passing the same Справка as navigation data so the next
		/// page works on the same object.
		/// </summary>
		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			if (NavigationService != null)
			{
				var раздел = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/Расходы.xaml", System.UriKind.Relative));
					NavigationService.Navigate(раздел.Uri, Справка);
			}
		}

		/// <summary>
		/// Goes back to the general-information page that fits whom the form is being filled for:
		/// self, spouse, or, in the remaining case, a minor.
		/// </summary>
		private void PrevButton_Click(object sender, RoutedEventArgs e)
		{
			if (NavigationService != null)
			{
				var раздел = Справка.FillingFor == FillingFor.НаСебя ?
					Справка.FindSectionByUri(new Uri("/БК;component/Страницы/ИнформацияОЗаявителе.xaml", System.UriKind.Relative)) :
						Справка.FillingFor == FillingFor.НаСупругаИлиСупругу ?
							Справка.FindSectionByUri(new Uri("/БК;component/Страницы/GeneralInformation_ForSpouse.xaml", System.UriKind.Relative)) :
							// Заполнение на несовершеннолетнего
							Справка.FindSectionByUri(new Uri("/БК;component/Страницы/GeneralInformation_ForUnderage.xaml", System.UriKind.Relative));

				NavigationService.Navigate(раздел.Uri, Справка);
			}
		}
	}
}
