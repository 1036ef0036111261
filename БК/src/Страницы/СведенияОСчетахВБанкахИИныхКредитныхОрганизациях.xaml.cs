/*
 * Shows a WPF page that lists the bank accounts held in a Справка as a table and lets the user
 * add, edit, delete, copy, cut and paste them. When the DataContext changes, the page takes the
 * Справка from it, rebuilds the grid from Справка.Счета and restores column widths from Настройки.
 * Each edit goes through an EditWindow dialog and then changes Справка.Счета. After the list
 * changes, the grid is either rebuilt in full by UpdateView or one row is rebound by ОбновитьСчет.
 * Column 1 cells and row definitions carry the account in Tag, so handlers and selection lookups
 * find the account through the UI element that raised the event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using UI = System.ObjectModel.DataProcessing.UI;

namespace БК.Страницы
{
	public partial class СведенияОСчетахВБанкахИИныхКредитныхОрганизациях : Page, IProvideCustomContentState
	{
		/// <summary>
		/// Set from DataContext in OnPropertyChanged; it is null when the DataContext is not a
		/// Справка, and the click handlers use it without a null check.
		/// </summary>
		private Справка Справка;
		
		public СведенияОСчетахВБанкахИИныхКредитныхОрганизациях()
		{
			this.InitializeComponent();
		}
		
		/// <summary>
		/// Rebuilds every row from Справка.Счета in list order, so the row index always equals the
		/// list index and the number in column 0 is that index plus one. Does nothing while Справка
		/// is null.
		/// </summary>
		private void UpdateView()
		{
			if (Справка != null)
			{
				PART_View.ClearContent();
				
				int rowIndex = 0;
				int номерПоПорядку = 1;
				foreach (БК.МодельДанных.Счета.Счет счет in Справка.Счета)
				{
					// The account goes into the Tag of the column 1 cell and of the row
					// definition, so OnEllipsisClick, OnPlusClick and FindObjectPosition can get
					// back to the model from the grid.
					БК.МодельДанных.Счета.Счет тег = счет;
					
					PART_View[rowIndex, 0].Value = номерПоПорядку;
					PART_View[rowIndex, 0].HorizontalTextAlignment = TextAlignment.Center;
					PART_View[rowIndex, 0].IsReadOnly = true;
					
					PART_View[rowIndex, 1].SetBinding(UI.DataGridCell.ValueProperty, счет, "КредитнаяОрганизацияДляПечати", System.Windows.Data.BindingMode.OneWay);
					PART_View[rowIndex, 1].TextWrapping = TextWrapping.Wrap;
					PART_View[rowIndex, 1].EllipsisVisibility = Visibility.Visible;
					// Ellipsis click and double click both open the edit dialog for this row's
					// account.
					PART_View[rowIndex, 1].EllipsisClick += OnEllipsisClick;
					PART_View[rowIndex, 1].EllipsisToolTip = "Редактировать счет";
					PART_View[rowIndex, 1].DoubleClick += OnEllipsisClick;
					PART_View[rowIndex, 1].PlusClick += OnPlusClick;
					PART_View[rowIndex, 1].PlusVisibility = Visibility.Visible;
					PART_View[rowIndex, 1].PlusToolTip = "Создать счёт в том же банке";
					PART_View[rowIndex, 1].Tag = тег;
					PART_View[rowIndex, 1].IsReadOnly = true;
					
					PART_View[rowIndex, 2].SetBinding(UI.DataGridCell.ValueProperty, счет, "ВидСчетаИВалютаДляПечати", System.Windows.Data.BindingMode.OneWay);
					PART_View[rowIndex, 2].IsReadOnly = true;
					PART_View[rowIndex, 2].TextWrapping = TextWrapping.Wrap;
					
					PART_View[rowIndex, 3].SetBinding(UI.DataGridCell.ValueProperty, new System.Windows.Data.Binding("ДатаОткрытияСчетаДляОтображения") { Source = счет, Mode = System.Windows.Data.BindingMode.OneWay });
					PART_View[rowIndex, 3].TextWrapping = TextWrapping.Wrap;
					PART_View[rowIndex, 3].HorizontalTextAlignment = TextAlignment.Center;
					PART_View[rowIndex, 3].VerticalTextAlignment = VerticalAlignment.Center;
					PART_View[rowIndex, 3].IsReadOnly = true;
					
					PART_View[rowIndex, 4].SetBinding(UI.DataGridCell.ValueProperty, счет, "ОстатокНаСчетеДляПечати", System.Windows.Data.BindingMode.OneWay);
					PART_View[rowIndex, 4].HorizontalTextAlignment = TextAlignment.Right;
					PART_View[rowIndex, 4].VerticalTextAlignment = VerticalAlignment.Center;
					PART_View[rowIndex, 4].IsReadOnly = true;
					
					PART_View[rowIndex, 5].SetBinding(UI.DataGridCell.ValueProperty, счет, "СуммаПоступившихСредствДляПечати", System.Windows.Data.BindingMode.OneWay);
					PART_View[rowIndex, 5].HorizontalTextAlignment = TextAlignment.Right;
					PART_View[rowIndex, 5].VerticalTextAlignment = VerticalAlignment.Center;
					PART_View[rowIndex, 5].TextWrapping = TextWrapping.Wrap;
					
					PART_View.RowDefinitions[rowIndex].Tag = тег;
					PART_View.RowDefinitions[rowIndex].Content = CreateRemoveButton(тег);
					PART_View.RowDefinitions[rowIndex].ContextMenu = CreateContextMenu(тег);
					
					номерПоПорядку++;
					rowIndex++;
				}
				
				// The panel-level menu offers only paste, so a record can also be pasted when no
				// row exists to right-click.
				PART_Panel.ContextMenu = ContextMenuTools.CreateContextMenu(
					new ContextMenuTools.TMenuItem("Вставить запись", this.PasteButton_Click));
			}
		}
		
		/// <summary>
		/// Edits a clone, so a cancelled dialog leaves the shown account unchanged. Only when the
		/// dialog returns true is the clone put into the list, in place of the original.
		/// </summary>
		private void OnEllipsisClick(object sender, UI.DataGridCellEventArgs e)
		{
			if (e.Cell != null)
			{
				БК.МодельДанных.Счета.Счет счет = (БК.МодельДанных.Счета.Счет)e.Cell.Tag;
				БК.МодельДанных.Счета.Счет клон = (БК.МодельДанных.Счета.Счет)счет.Clone();
				EditWindow editWindow = new EditWindow(клон) { Owner = MainWindow.Instance };
				if (editWindow.ShowDialog() == true)
				{
					ОбновитьСчет(e.Cell.RowIndex, клон, счет);
				}
			}
		}
		
		private void OnPlusClick(object sender, UI.DataGridCellEventArgs e)
		{
			// Reads the account from the cell Tag that UpdateView or ОбновитьСчет set.
			СоздатьСчетВТомЖеБанке((БК.МодельДанных.Счета.Счет)e.Cell.Tag);
		}
		
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// The base call runs first, and then F5 is marked handled so the key goes no further
			// in WPF routing, for example to a navigation refresh.
			base.OnPreviewKeyDown(e);
			
			// Отключает реакцию на нажатие кнопки F5
			if (e.Key == Key.F5)
			{
				e.Handled = true;
			}
		}
		
		private void ОбновитьСчет(int row, БК.МодельДанных.Счета.Счет @new, БК.МодельДанных.Счета.Счет old)
		{
			PART_View[row, 1].SetBinding(UI.DataGridCell.ValueProperty, @new, "КредитнаяОрганизацияДляПечати", System.Windows.Data.BindingMode.OneWay);
			PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
			PART_View[row, 1].EllipsisToolTip = "Редактировать счет";
			PART_View[row, 1].EllipsisVisibility = Visibility.Visible;
			PART_View[row, 1].PlusVisibility = Visibility.Visible;
			PART_View[row, 1].PlusToolTip = "Создать счёт в том же банке";
			PART_View[row, 1].Tag = @new;
			PART_View[row, 1].IsReadOnly = true;
			
			PART_View[row, 2].SetBinding(UI.DataGridCell.ValueProperty, @new, "ВидСчетаИВалютаДляПечати", System.Windows.Data.BindingMode.OneWay);
			PART_View[row, 2].IsReadOnly = true;
			PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
			
			PART_View[row, 3].SetBinding(UI.DataGridCell.ValueProperty, new System.Windows.Data.Binding("ДатаОткрытияСчетаДляОтображения") { Source = @new, Mode = System.Windows.Data.BindingMode.OneWay });
			PART_View[row, 3].IsReadOnly = true;
			PART_View[row, 3].HorizontalTextAlignment = TextAlignment.Center;
			PART_View[row, 3].VerticalTextAlignment = VerticalAlignment.Center;
			PART_View[row, 3].TextWrapping = TextWrapping.Wrap;
			
			PART_View[row, 4].SetBinding(UI.DataGridCell.ValueProperty, @new, "ОстатокНаСчетеДляПечати", System.Windows.Data.BindingMode.OneWay);
			PART_View[row, 4].HorizontalTextAlignment = TextAlignment.Right;
			PART_View[row, 4].VerticalTextAlignment = VerticalAlignment.Center;
			PART_View[row, 4].IsReadOnly = true;
			
			PART_View[row, 5].SetBinding(UI.DataGridCell.ValueProperty, @new, "СуммаПоступившихСредствДляПечати", System.Windows.Data.BindingMode.OneWay);
			PART_View[row, 5].HorizontalTextAlignment = TextAlignment.Right;
			PART_View[row, 5].VerticalTextAlignment = VerticalAlignment.Center;
			PART_View[row, 5].TextWrapping = TextWrapping.Wrap;
			
			// Puts the clone at the original's position, so the row order and the list order stay
			// the same.
			int index = Справка.Счета.IndexOf(old);
			Справка.Счета[index] = @new;
			
			PART_View.RowDefinitions[row].Tag = @new;
			PART_View.RowDefinitions[row].Content = CreateRemoveButton(@new);
			PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(@new);
		}
		
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			
			// Only a DataContext change triggers a rebuild. Column widths are applied after the
			// rows are built, from keys that match the ones GetContentState writes.
			if (e.Property == System.Windows.FrameworkElement.DataContextProperty)
			{
				Справка = DataContext as Справка;
				UpdateView();
				
				Update(НомерПоПорядку, "СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:НомерПоПорядку");
				Update(НаименованиеИАдресБанка, "СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:НаименованиеИАдресБанка");
				Update(ВидИВалютаСчета, "СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:ВидИВалютаСчета");
				Update(ДатаОткрытияСчета, "СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:ДатаОткрытияСчета");
				Update(ОстатокНаСчете, "СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:ОстатокНаСчете");
				Update(СуммаПоступившихСредств, "СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:СуммаПоступившихСредств");
			}
		}
		
		/// <summary>
		/// Called by WPF navigation when the page is left. It saves the current column widths and
		/// returns a state that keeps the DataContext and section, so the page can be rebuilt when
		/// the user returns to it.
		/// </summary>
		CustomContentState IProvideCustomContentState.GetContentState()
		{
			Настройки.ТекущиеНастройки["СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:НомерПоПорядку"] = НомерПоПорядку.Width;
			Настройки.ТекущиеНастройки["СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:НаименованиеИАдресБанка"] = НаименованиеИАдресБанка.Width;
			Настройки.ТекущиеНастройки["СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:ВидИВалютаСчета"] = ВидИВалютаСчета.Width;
			Настройки.ТекущиеНастройки["СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:ДатаОткрытияСчета"] = ДатаОткрытияСчета.Width;
			Настройки.ТекущиеНастройки["СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:ОстатокНаСчете"] = ОстатокНаСчете.Width;
			Настройки.ТекущиеНастройки["СведенияОСчетахВБанкахИИныхКредитныхОрганизациях:СуммаПоступившихСредств"] = СуммаПоступившихСредств.Width;
			
			Настройки.ТекущиеНастройки.Save();
			
			return new PageCustomContentState(DataContext, Tag as Раздел);
		}
		
		/// <summary>
		/// The account is stored in the button's Tag because RemoveButton_Click finds the record to
		/// delete from sender.Tag.
		/// </summary>
		private Button CreateRemoveButton(object tag)
		{
			Button button = new Button()
			{
				Focusable = false,
				VerticalContentAlignment = VerticalAlignment.Center,
				HorizontalContentAlignment = HorizontalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Left,
				Style = (Style)Application.Current.Resources["Button:Minus"],
				Content = new Image() { Source = (System.Windows.Media.Imaging.BitmapImage)Application.Current.Resources["MinusImage"] },
				Tag = tag,
				ToolTip = "Удалить запись"
			};
			button.Click += RemoveButton_Click;
			return button;
		}
		
		private ContextMenu CreateContextMenu(object tag)
		{
			// Every handler here reads the account from the sender's Tag, so the tag passed in is
			// what ties a menu command to its row.
			return ContextMenuTools.CreateContextMenu(tag, new List<ContextMenuTools.TMenuItem>()
                                             	{
                                             		new ContextMenuTools.TMenuItem("Удалить запись", this.RemoveButton_Click, "MinusImage"),
													new ContextMenuTools.TMenuItem("Создать счёт в том же банке", (sender, args) => { var element = sender as FrameworkElement; if (element == null) return; СоздатьСчетВТомЖеБанке(element.Tag as БК.МодельДанных.Счета.Счет); }),
                                             		new ContextMenuTools.TMenuSeparator(),
                                             		new ContextMenuTools.TMenuItem("Копировать запись", this.CopyButton_Click),
                                             		new ContextMenuTools.TMenuItem("Вырезать запись", this.CutButton_Click),
                                             		new ContextMenuTools.TMenuItem("Вставить запись", this.PasteButton_Click),
                                             	});
		}
		
		// Создает счёт в том же банке
		private void СоздатьСчетВТомЖеБанке(БК.МодельДанных.Счета.Счет счет)
		{
			if (счет == null) return;
			
			// The clone keeps the bank and the other fields of the source, but balance and
			// received sum are cleared so the new account starts without amounts. The source
			// account stays unchanged.
			счет = (БК.МодельДанных.Счета.Счет)счет.Clone();
			счет.ОстатокНаСчете = null;
			счет.СуммаПоступившихСредств = null;
			Создать(счет);
		}
		
		/// <summary>
		/// The account is added to the list only when the dialog returns true. The grid is then
		/// rebuilt and focus moves to the new account's cell.
		/// </summary>
		private void Создать(БК.МодельДанных.Счета.Счет счет)
		{
			EditWindow editWindow = new EditWindow(счет) { Owner = MainWindow.Instance };
			if (editWindow.ShowDialog() == true)
			{
				Справка.Счета.Add(счет);
				UpdateView();
				
				PART_View.Focus();
				// Selection is reset to the first cell before the lookup, so something is selected
				// even if FindObjectPosition falls back to (0, 0).
				PART_View.Select(0, 0);
				var position = FindObjectPosition(счет);
				PART_View.Select(position.Item1, position.Item2);
			}
		}
		
		/// <summary>
		/// A stored value is applied only if it is a GridLength. A missing key or a value of
		/// another type leaves the width set in XAML.
		/// </summary>
		private void Update(UI.DataGridColumnDefinition target, string key)
		{
			object value = Настройки.ТекущиеНастройки[key];
			if (value != null && value is GridLength)
			{
				target.Width = (GridLength)value;
			}
		}
		
		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;
			if (element != null)
			{
				БК.МодельДанных.Счета.Счет tag = element.Tag as БК.МодельДанных.Счета.Счет;
				if (tag != null)
				{
					// Nothing changes unless the user confirms with Yes.
					if (MessageBox.Show("Вы действительно хотите удалить запись?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
					{
						int index = Справка.Счета.IndexOf(tag);
						// Вычисляем объект для выбора
						var objectForSelect = (Справка.Счета.Count == index + 1) ? (Справка.Счета.Count == 1 ? null : Справка.Счета[index - 1]) : Справка.Счета[index + 1];
						
						Справка.Счета.RemoveAt(index);
						UpdateView();
						
						// For a null target, FindObjectPosition matches the first cell that has no
						// Tag, or else falls back to (0, 0).
						var position = FindObjectPosition(objectForSelect);
						PART_View.Select(position.Item1, position.Item2);
					}
				}
			}
		}
		
		private void CopyButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;
			if (element == null) return;
			БК.МодельДанных.Счета.Счет tag = element.Tag as БК.МодельДанных.Счета.Счет;
			if (tag == null) return;
			
			// Hands the account to ContextMenuTools so that PasteButton_Click can read it back
			// later.
			ContextMenuTools.SetData(tag);
		}
		
		private void CutButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;
			if (element == null) return;
			БК.МодельДанных.Счета.Счет tag = element.Tag as БК.МодельДанных.Счета.Счет;
			if (tag == null) return;
			
			// The account is stored before it is removed, so a later paste can put it back. Cut
			// asks for no confirmation and does not restore a selection.
			ContextMenuTools.SetData(tag);
			int index = Справка.Счета.IndexOf(tag);
			Справка.Счета.RemoveAt(index);
			UpdateView();
		}
		
		private void PasteButton_Click(object sender, RoutedEventArgs e)
		{
			// Whatever object GetData returns is appended to the end of the list, not at the row
			// that was clicked.
			БК.МодельДанных.Счета.Счет data = ContextMenuTools.GetData<БК.МодельДанных.Счета.Счет>();
			if (data == null) return;
			Справка.Счета.Add(data);
			UpdateView();
		}
		
		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			// NavigationService is null when the page is not hosted in a navigation container, and
			// then the button does nothing.
			if (NavigationService != null)
			{
				Раздел раздел = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах.xaml", UriKind.Relative));
				// Passes the Справка as navigation extra data, so the next page works on the same
				// data.
				NavigationService.Navigate(раздел.Uri, Справка);
			}
		}

		/// <summary>
		/// Scans rows, then columns, and returns the first cell whose Tag is this exact instance;
		/// with the tags set in UpdateView that is column 1. If nothing matches, returns (0, 0).
		/// </summary>
		private Tuple<int, int> FindObjectPosition(БК.МодельДанных.Счета.Счет счет)
		{
			for (int r = 0; r < PART_View.RowCount; r++)
			{
				for (int c = 0; c < PART_View.ColumnCount; c++)
				{
					if (object.ReferenceEquals(счет, PART_View[r, c].Tag))
					{
						return Tuple.Create(r, c);
					}
				}
			}
			return Tuple.Create(0, 0);
		}
		
		/// <summary>
		/// Matches on the row definition Tag by reference. A miss returns 0, which cannot be told
		/// apart from a match on the first row.
		/// </summary>
		private int FindObjectRow(БК.МодельДанных.Счета.Счет счет)
		{
			for (int r = 0; r < PART_View.RowCount; r++)
			{
				if (object.ReferenceEquals(PART_View.RowDefinitions[r].Tag, счет))
				{
					return r;
				}
			}
			return 0;
		}

		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			// A new, empty account goes through the same dialog-then-add path as creating an
			// account in the same bank.
			Создать(new БК.МодельДанных.Счета.Счет());
		}
		
		private void PrevButton_Click(object sender, RoutedEventArgs e)
		{
			if (NavigationService != null)
			{
				// Goes to the previous section in the same way as NextButton_Click, again passing
				// the current Справка.
				Раздел раздел = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/ТранспортныеСредства.xaml", UriKind.Relative));
				NavigationService.Navigate(раздел.Uri, Справка);
			}
		}
	}
}
