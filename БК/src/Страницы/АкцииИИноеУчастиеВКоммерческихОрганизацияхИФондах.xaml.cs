/*
 * Shows a certificate's list of participations in commercial organisations and funds as a grid
 * with one row per item, and handles adding, editing, deleting, copying, cutting and pasting
 * items. Setting DataContext stores the Справка, restores saved column widths and rebuilds the
 * grid from Справка.ЦенныеБумаги through UpdateView. Each change to the list is followed by a full
 * rebuild, except an edit, which rebinds one row in place through ОбновитьИнформацию. Every row
 * and its remove button and context menu share one Tuple<object> tag holding the item, and the
 * name cell carries a Tuple<item, string> tag that editing and row lookup read. Leaving the page
 * saves the column widths under the same settings keys that were read on load.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using БК.Converters;
using БК.МодельДанных;
using БК.МодельДанных.ЦенныеБумаги;
using БК.МодельДанных.Счета;
using ContextMenuTools = БК.Tools.ContextMenuTools;

namespace БК.Страницы
{
    using System.ObjectModel.DataProcessing;
    using System.ObjectModel.DataProcessing.UI;

    /// <summary>
    /// АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах
    /// </summary>
    public partial class АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах : Page, IProvideCustomContentState
    {
        /// <summary>
        /// Taken from DataContext in OnPropertyChanged. Every handler that changes the list reads
        /// it, and UpdateView does nothing while it is null.
        /// </summary>
        private Справка Справка;

        public АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах()
        {
            InitializeComponent();
        }

        #region Implementation

        #region Overrides

        /// <summary>
        /// Runs base handling first, then marks F5 as handled so the key stops routing at this
        /// page.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.F5)
                e.Handled = true;
        }

        /// <summary>
        /// Rebuilds every grid row from Справка.ЦенныеБумаги in list order, so grid row i always
        /// shows list item i. While Справка is null the grid is left as it was, not cleared.
        /// </summary>
        void UpdateView()
        {
            if (Справка != null)
            {
                int row = 0;
                // Display number kept one ahead of the zero-based row index, so the third item
                // (row 2) shows 3.
                var rowNumber = 1;
                PART_View.ClearContent();
                foreach (УчастиеВКоммерческихОрганизацияхИФондах item in Справка.ЦенныеБумаги)
                {
                    // This one tag object is shared by the row, its remove button and its context
                    // menu, so whichever of them the user acts on, the handler gets the same item
                    // from Tag.Item1.
                    Tuple<object> tag = new Tuple<object>(item);
                    PART_View[row, 0].Value = rowNumber;
                    PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;
                    PART_View[row, 0].VerticalTextAlignment = VerticalAlignment.Top;
                    PART_View[row, 0].IsReadOnly = true;
                    PART_View[row, 1].SetBinding(DataGridCell.ValueProperty,
                        new Binding("НаименованиеИОрганизационноПравоваяФормаДляПечати")
                        {
                            Source = item.КоммерческаяОрганизация,
                            Mode = BindingMode.OneWay
                        });
                    PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 1].EllipsisVisibility = Visibility.Visible;
                    // Both the ellipsis button and a double click open the editor for this row.
                    PART_View[row, 1].EllipsisClick += OnEllipsisClick;
                    PART_View[row, 1].DoubleClick += OnEllipsisClick;
                    // OnEllipsisClick and FindObjectRow look for this two-item tuple form, not the
                    // row's one-item tag, and FindObjectRow matches the item by reference.
                    PART_View[row, 1].Tag = Tuple.Create(item, string.Empty);
                    PART_View[row, 1].IsReadOnly = true;
                    PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, item.КоммерческаяОрганизация,
                        "ЮридическийАдрес", BindingMode.OneWay);
                    PART_View[row, 2].IsReadOnly = true;
                    PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 2].VerticalTextAlignment = VerticalAlignment.Center;
                    // The background binding is added only when the organisation and its address
                    // exist. It passes the address's Invalid flag and the main window's
                    // ShowInvalidAddresses to the converter, which picks from the two colours
                    // given, transparent or the invalid-address colour.
                    if (item.КоммерческаяОрганизация != null &&
                        item.КоммерческаяОрганизация.ЮридическийАдрес != null)
                        PART_View[row, 2].SetMultiBinding(DataGridCell.BackgroundProperty, BindingMode.OneWay,
                            new AllBoolToColorConv(),
                            new ArrayExtension(new[] { Colors.Transparent, Адрес.InvalidAddressColor}),
                            new Binding("Invalid") { Source = item.КоммерческаяОрганизация.ЮридическийАдрес },
                                new Binding("ShowInvalidAddresses") { Source = MainWindow.Instance });
                    PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, item.КоммерческаяОрганизация,
                        "УставнойКапитал", BindingMode.OneWay);
                    // Custom format that groups the integer part in threes with spaces, using a
                    // non-breaking space before the last group, and always shows two decimals.
                    PART_View[row, 3].StringFormat = "### ### ###\u00A0##0.00";
                    PART_View[row, 3].HorizontalTextAlignment = TextAlignment.Right;
                    PART_View[row, 3].VerticalTextAlignment = VerticalAlignment.Center;
                    PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, item, "ДоляУчастияДляПечати",
                        BindingMode.OneWay);
                    PART_View[row, 4].HorizontalTextAlignment = TextAlignment.Left;
                    PART_View[row, 4].VerticalTextAlignment = VerticalAlignment.Center;
                    PART_View[row, 4].IsReadOnly = true;
                    PART_View[row, 4].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, item, "ОснованиеУчастия",
                        BindingMode.OneWay);
                    PART_View[row, 5].IsReadOnly = true;
                    PART_View[row, 5].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 5].VerticalTextAlignment = VerticalAlignment.Center;
                    PART_View.RowDefinitions[row].Tag = tag;
                    PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
                    PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);
                    // Validation is started again for every item each time the grid is rebuilt.
                    item.ValidateAsync();
                    rowNumber++;
                    row++;
                }
                // Gives the panel itself a paste item, so a record can be pasted even when no rows
                // exist.
                PART_Panel.ContextMenu = ContextMenuTools.CreateContextMenu(
                    new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click));
            }
        }

        /// <summary>
        /// Builds a row's menu. Every item gets the row's shared tag, which the handlers read from
        /// the sender's Tag.
        /// </summary>
        private ContextMenu CreateContextMenu(Tuple<object> tag)
        {
            return ContextMenuTools.CreateContextMenu(tag,
                new List<ContextMenuTools.TMenuItem>
                            {
                                new ContextMenuTools.TMenuItem("Удалить запись", RemoveButton_Click, "MinusImage"),
                                new ContextMenuTools.TMenuSeparator(),
                                new ContextMenuTools.TMenuItem("Копировать запись", CopyButton_Click),
                                new ContextMenuTools.TMenuItem("Вырезать запись", CutButton_Click),
                                new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)
                            });
        }

        /// <summary>
        /// Rebinds the cells of one row to the edited copy and swaps that copy into the list at the
        /// old item's position, with no full rebuild. The click handlers added in UpdateView stay
        /// attached and read the cell Tag when clicked, so replacing the tag is enough for later
        /// edits to start from the new item.
        /// </summary>
        private void ОбновитьИнформацию(int row, УчастиеВКоммерческихОрганизацияхИФондах @new,
            УчастиеВКоммерческихОрганизацияхИФондах old)
        {
            PART_View[row, 1].SetBinding(DataGridCell.ValueProperty, new
                Binding("НаименованиеИОрганизационноПравоваяФормаДляПечати")
            {
                Source = @new.КоммерческаяОрганизация,
                Mode = BindingMode.OneWay
            });
            PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 1].EllipsisVisibility = Visibility.Visible;
            PART_View[row, 1].Tag = Tuple.Create(@new, string.Empty);
            PART_View[row, 1].IsReadOnly = true;
            PART_View[row, 2].SetBinding(DataGridCell.ValueProperty,
                @new.КоммерческаяОрганизация, "ЮридическийАдрес", BindingMode.OneWay);
            PART_View[row, 2].IsReadOnly = true;
            PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 2].VerticalTextAlignment = VerticalAlignment.Center;
            if (@new.КоммерческаяОрганизация != null && @new.КоммерческаяОрганизация.ЮридическийАдрес != null)
                PART_View[row, 2].SetMultiBinding(DataGridCell.BackgroundProperty, BindingMode.OneWay,
                    new AllBoolToColorConv(),
                    new ArrayExtension(new[] { Colors.Transparent, Адрес.InvalidAddressColor}),
                    new Binding("Invalid") { Source = @new.КоммерческаяОрганизация.ЮридическийАдрес },
                        new Binding("ShowInvalidAddresses") { Source = MainWindow.Instance });
            PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, @new.КоммерческаяОрганизация, "УставнойКапитал",
                BindingMode.OneWay);
            PART_View[row, 3].StringFormat = "### ### ###\u00A0##0.00";
            PART_View[row, 3].HorizontalTextAlignment = TextAlignment.Right;
            PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, @new, "ДоляУчастияДляПечати",
                BindingMode.OneWay);
            PART_View[row, 4].HorizontalTextAlignment = TextAlignment.Right;
            PART_View[row, 4].VerticalTextAlignment = VerticalAlignment.Center;
            PART_View[row, 4].IsReadOnly = true;
            PART_View[row, 4].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, @new, "ОснованиеУчастия", BindingMode.OneWay);
            PART_View[row, 5].IsReadOnly = true;
            PART_View[row, 5].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 5].VerticalTextAlignment = VerticalAlignment.Center;

            // The old item is found by its position in the list, and the copy replaces it there,
            // so the list order and the row number stay the same.
            int index = Справка.ЦенныеБумаги.IndexOf(old);
            Справка.ЦенныеБумаги[index] = @new;
            // A fresh shared tag is made, and the remove button and context menu are rebuilt with
            // it, so delete, copy and cut act on the new item and not the replaced one.
            Tuple<object> tag = new Tuple<object>(@new);
            PART_View.RowDefinitions[row].Tag = tag;
            PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
            PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);
        }

        /// <summary>
        /// Edits a clone of the row's item, so cancelling the dialog leaves the original in the
        /// list unchanged. Only a confirmed dialog runs error checking and puts the clone in place
        /// of the original.
        /// </summary>
        private void OnEllipsisClick(object sender, DataGridCellEventArgs e)
        {
            if (e.Cell != null)
            {
                УчастиеВКоммерческихОрганизацияхИФондах old =
                    (e.Cell.Tag as Tuple<УчастиеВКоммерческихОрганизацияхИФондах, string>).Item1;
                var @new =
                    (УчастиеВКоммерческихОрганизацияхИФондах)
                        old.Clone();
                // The filter is attached only while the dialog is open and is removed afterwards
                // whatever the result.
                @new.DescriptorFilter += DescriptorFilter;
                EditWindow editWindow = new EditWindow(@new) { Owner = MainWindow.Instance };
                bool? dialogResult;
                // ShowDialog returns true only on confirmation. GetValueOrDefault is false for
                // both false and null, so the HasValue test adds nothing.
                if ((dialogResult = editWindow.ShowDialog()).GetValueOrDefault() && dialogResult.HasValue)
                {
                    @new.CheckForErrors();
                    ОбновитьИнформацию(e.Cell.RowIndex, @new, old);
                }
                @new.DescriptorFilter -= DescriptorFilter;
            }
        }

        /// <summary>
        /// Reacts only to DataContext changes. Column widths are restored before UpdateView
        /// rebuilds the rows.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (ReferenceEquals(e.Property, DataContextProperty))
            {
                Справка = DataContext as Справка;
                Update(НомерПоПорядку, "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:НомерПоПорядку");
                Update(Наименование, "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:Наименование");
                Update(Местонахождение, "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:Местонахождение");
                Update(УставнойКапитал, "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:УставнойКапитал");
                Update(ДоляУчастия, "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:ДоляУчастия");
                Update(ОснованиеУчастия, "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:ОснованиеУчастия");
                UpdateView();
            }
        }

        #endregion

        #region IProvideCustomContentState Members

        /// <summary>
        /// Called when the page is left. Each column width is stored under the same key that
        /// OnPropertyChanged passes to Update, and then the settings are saved. The returned state
        /// carries the DataContext and the page Tag, which is null when the Tag is not a Раздел.
        /// </summary>
        CustomContentState IProvideCustomContentState.GetContentState()
        {
            Настройки.ТекущиеНастройки[
                "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:НомерПоПорядку"] = НомерПоПорядку.Width;
            Настройки.ТекущиеНастройки["АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:Наименование"] =
                Наименование.Width;
            Настройки.ТекущиеНастройки[
                "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:Местонахождение"] = Местонахождение.Width;
            Настройки.ТекущиеНастройки[
                "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:УставнойКапитал"] = УставнойКапитал.Width;
            Настройки.ТекущиеНастройки["АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:ДоляУчастия"] =
                ДоляУчастия.Width;
            Настройки.ТекущиеНастройки[
                "АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах:ОснованиеУчастия"] = ОснованиеУчастия.Width;
            Настройки.ТекущиеНастройки.Save();
            return new PageCustomContentState(DataContext, Tag as Раздел);
        }

        #endregion

        /// <summary>
        /// Creates a row's delete button. Its Tag is the row's shared tag, which RemoveButton_Click
        /// reads.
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
                Content = new Image { Source = (ImageSource)Application.Current.Resources["MinusImage"] },
                Tag = tag,
                ToolTip = "Удалить запись"
            };
            button.Click += RemoveButton_Click;
            return button;
        }

        /// <summary>
        /// Handles DescriptorFilter while the editor is open. Every descriptor except ВидАкции is
        /// passed to SerializableObject.UpdateСноскаName with the same hint text.
        /// </summary>
        private void DescriptorFilter(object sender, DescriptorFilterEventArgs e)
        {
            var properties = e.Descriptors;
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i].Name != "ВидАкции")
                    SerializableObject.UpdateСноскаName(properties, properties[i].Name, "Введите номер сноски или&#10;удалите незаполненую порядковую&#10;сноску через контекстное меню");
            }
        }

        /// <summary>
        /// Applies a saved width only when the stored value is a GridLength. A missing or different
        /// value leaves the column's current width.
        /// </summary>
        private void Update(DataGridColumnDefinition target, string key)
        {
            object value = Настройки.ТекущиеНастройки[key];
            if (value != null && (value is GridLength))
                target.Width = (GridLength)value;
        }

        /// <summary>
        /// Shared by the row button and the context menu item. Both carry the row's
        /// Tuple&lt;object&gt; as Tag. The item is removed only after the user confirms, and the
        /// grid is then rebuilt so row numbers close the gap.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                Tuple<object> tag = element.Tag as Tuple<object>;
                if (tag != null &&
                    MessageBox.Show("Вы действительно хотите удалить запись?", "Внимание", MessageBoxButton.YesNo,
                        MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    var value = tag.Item1 as УчастиеВКоммерческихОрганизацияхИФондах;
                    if (value != null)
                    {
                        int index = Справка.ЦенныеБумаги.IndexOf(value);
                        Справка.ЦенныеБумаги.RemoveAt(index);
                        UpdateView();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the item to ContextMenuTools.SetData for a later paste. The list is not changed.
        /// </summary>
        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null) return;
            Tuple<object> tag = element.Tag as Tuple<object>;
            if (tag == null || !(tag.Item1 is УчастиеВКоммерческихОрганизацияхИФондах)) return;
            ContextMenuTools.SetData(tag.Item1);
        }

        /// <summary>
        /// Same as copy, then removes the item from the list and rebuilds the grid.
        /// </summary>
        private void CutButton_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null) return;
            Tuple<object> tag = element.Tag as Tuple<object>;
            if (tag == null || !(tag.Item1 is УчастиеВКоммерческихОрганизацияхИФондах)) return;
            ContextMenuTools.SetData(tag.Item1);
            int index = Справка.ЦенныеБумаги.IndexOf(tag.Item1 as УчастиеВКоммерческихОрганизацияхИФондах);
            Справка.ЦенныеБумаги.RemoveAt(index);
            UpdateView();
        }

        /// <summary>
        /// Does nothing when ContextMenuTools.GetData returns null. Otherwise the value is added at
        /// the end of the list and shows up as the last row after the rebuild.
        /// </summary>
        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            var value = ContextMenuTools.GetData<УчастиеВКоммерческихОрганизацияхИФондах>();
            if (value == null) return;
            Справка.ЦенныеБумаги.Add(value);
            UpdateView();
        }

        /// <summary>
        /// Moves on to the next section, passing the same Справка as navigation state. Nothing
        /// happens when the page is not hosted by a navigation service.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                Раздел раздел = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/ИныеЦенныеБумаги.xaml",
                    UriKind.Relative));
                NavigationService.Navigate(раздел.Uri, Справка);
            }
        }

        /// <summary>
        /// Scans every cell for a Tuple&lt;T, string&gt; tag whose first item is this exact object.
        /// Only the name cells in column 1 carry such a tag. When there is no match it returns 0,
        /// so the caller then selects the first row.
        /// </summary>
        private int FindObjectRow<T>(T value)
        {
            for (var i = 0; i < PART_View.RowCount; i++)
                for (var j = 0; j < PART_View.ColumnCount; j++)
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

            return 0;
        }
        /// <summary>
        /// Creates an empty item with a new organisation and opens the editor. On confirmation the
        /// item is added at the end, the grid is rebuilt and focus moves to the new row's name
        /// cell. On cancel the item is dropped and the list is unchanged.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var value = new УчастиеВКоммерческихОрганизацияхИФондах();
            value.КоммерческаяОрганизация = new КоммерческаяОрганизация();
            value.DescriptorFilter += DescriptorFilter;
            EditWindow editWindow = new EditWindow(value) { Owner = MainWindow.Instance };
            bool? dialogResult;
            if ((dialogResult = editWindow.ShowDialog()).GetValueOrDefault() && dialogResult.HasValue)
            {
                Справка.ЦенныеБумаги.Add(value);
                UpdateView();
                PART_View.Focus();
                // Selects the first cell before selecting the found row.
                PART_View.Select(0, 0);
                PART_View.Select(FindObjectRow(value), 1);
            }
            value.DescriptorFilter -= DescriptorFilter;
        }

        /// <summary>
        /// Goes back to the previous section, passing the same Справка as navigation state. Nothing
        /// happens when there is no navigation service.
        /// </summary>
        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                Раздел раздел =
                    Справка.FindSectionByUri(new Uri("/БК;component/Страницы/СведенияОСчетахВБанкахИИныхКредитныхОрганизациях.xaml", UriKind.Relative));
                NavigationService.Navigate(раздел.Uri, Справка);
            }
        }

        #endregion
    }
}
