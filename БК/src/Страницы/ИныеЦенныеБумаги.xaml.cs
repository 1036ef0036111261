/*
 * Code-behind for a page that shows the ЦеннаяБумага items of the current Справка (its
 * ИныеЦенныеБумаги list) in the PART_View grid, one row per item and six columns, and lets the
 * user add, edit, remove, copy, cut and paste them. Setting DataContext caches the Справка,
 * restores saved column widths from Настройки and builds the grid. Each add, remove, cut or paste
 * ends in a full rebuild through UpdateView, while a dialog edit rebinds one row in place. Each
 * row carries two tag shapes: a Tuple<Object> on the row for removal and menus, and a
 * Tuple<ICloneable, String> on column 1 for editing and row lookup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using БК.МодельДанных.ЦенныеБумаги;

namespace БК.Страницы
    {
    using System.ObjectModel.DataProcessing;
    using System.ObjectModel.DataProcessing.UI;

    /// <summary>
    /// ИНЫЕ ЦЕННЫЕ БУМАГИ
    /// </summary>
    public partial class ИныеЦенныеБумаги : Page, IProvideCustomContentState
        {
        /// <summary>
        /// The data set this page shows; it stays null until a Справка arrives as DataContext, and
        /// while it is null UpdateView builds no rows.
        /// </summary>
        private Справка Справка;

        public ИныеЦенныеБумаги()
            {
            this.InitializeComponent();
            }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
            {
            base.OnPreviewKeyDown(e);
            // Handling F5 in the tunnelling preview phase stops the key before child elements or
            // key bindings further along the route see it, so it has no effect on this page.
            if (e.Key == Key.F5)
                {
                e.Handled = true;
                }
            }

        /// <summary>
        /// Clears the grid and rebuilds it from Справка.ИныеЦенныеБумаги, so rows always follow the
        /// list order after each change. The shown number runs one ahead of the zero-based row: the
        /// third item lands in row 2 and shows 3. With no Справка no rows are built, but the
        /// panel's paste menu is still set.
        /// </summary>
        private void UpdateView()
            {
            if (Справка != null)
                {
                Int32 row = 0;
                Int32 num = 1;
                PART_View.ClearContent();
                foreach (ЦеннаяБумага цб in Справка.ИныеЦенныеБумаги)
                    {
                    // Row-level tag shared by the remove button and the context menu; their
                    // handlers read the item back from Item1.
                    var tag = new Tuple<Object>(цб);
                    PART_View[row, 0].Value = num;
                    PART_View[row, 0].HorizontalTextAlignment = TextAlignment.Center;
                    PART_View[row, 0].IsReadOnly = true;
                    PART_View[row, 1].SetBinding(DataGridCell.ValueProperty, цб, "ВидЦеннойБумагиДляПечати", BindingMode.OneWay);
                    PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 1].EllipsisVisibility = Visibility.Visible;
                    // Both the ellipsis button and a double click open the edit dialog for this
                    // row.
                    PART_View[row, 1].EllipsisClick += OnEllipsisClick;
                    PART_View[row, 1].DoubleClick += OnEllipsisClick;
                    // Column 1's tag has a different shape from the row tag; OnEllipsisClick and
                    // FindObjectRow both expect exactly Tuple<ICloneable, String> here.
                    PART_View[row, 1].Tag = Tuple.Create((ICloneable)цб, String.Empty);
                    PART_View[row, 1].IsReadOnly = true;
                    PART_View[row, 1].VerticalTextAlignment = VerticalAlignment.Center;

                    PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, цб, "Эмитент", BindingMode.OneWay);
                    PART_View[row, 2].IsReadOnly = true;
                    PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
                    PART_View[row, 2].VerticalTextAlignment = VerticalAlignment.Center;

                    // Two-way binding: an amount typed into this cell is written straight back to
                    // the ЦеннаяБумага.
                    PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, цб, "НоминальнаяВеличинаОбязательства", BindingMode.TwoWay);
                    // Shows two decimals and splits digit groups with literal spaces, the last
                    // separator being a non-breaking space.
                    PART_View[row, 3].StringFormat = "### ### ###\u00A0##0.00";
                    PART_View[row, 3].HorizontalTextAlignment = TextAlignment.Right;
                    PART_View[row, 3].VerticalTextAlignment = VerticalAlignment.Center;

                    PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, цб, "ОбщееКоличество", BindingMode.TwoWay);
                    PART_View[row, 4].HorizontalTextAlignment = TextAlignment.Right;
                    PART_View[row, 4].VerticalTextAlignment = VerticalAlignment.Center;
                    
                    // One-way and read-only, so this column only reflects the value the item
                    // reports.
                    PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, цб, "ОбщаяСтоимость", BindingMode.OneWay);
                    PART_View[row, 5].StringFormat = "### ### ###\u00A0##0.00";
                    PART_View[row, 5].HorizontalTextAlignment = TextAlignment.Right;
                    PART_View[row, 5].VerticalTextAlignment = VerticalAlignment.Center;
                    PART_View[row, 5].IsReadOnly = true;

                    PART_View.RowDefinitions[row].Tag = tag;
                    PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
                    PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);
                    num++;
                    row++;
                    }
                }
            // A menu on the panel itself gives a paste target even when the list is empty.
            PART_Panel.ContextMenu = ContextMenuTools.CreateContextMenu(new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click));
            }

        private void ОбновитьИнформацию(Int32 row, ЦеннаяБумага @new, ЦеннаяБумага old)
            {
            PART_View[row, 1].SetBinding(DataGridCell.ValueProperty, @new, "ВидЦеннойБумагиДляПечати", BindingMode.OneWay);
            PART_View[row, 1].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 1].EllipsisVisibility = Visibility.Visible;
            PART_View[row, 1].Tag = Tuple.Create((ICloneable)@new, String.Empty);
            PART_View[row, 1].IsReadOnly = true;
            PART_View[row, 1].VerticalTextAlignment = VerticalAlignment.Center;

            PART_View[row, 2].SetBinding(DataGridCell.ValueProperty, @new, "Эмитент", BindingMode.OneWay);
            PART_View[row, 2].IsReadOnly = true;
            PART_View[row, 2].TextWrapping = TextWrapping.Wrap;
            PART_View[row, 2].VerticalTextAlignment = VerticalAlignment.Center;

            PART_View[row, 3].SetBinding(DataGridCell.ValueProperty, @new, "НоминальнаяВеличинаОбязательства", BindingMode.TwoWay);
            PART_View[row, 3].StringFormat = "### ### ###\u00A0##0.00";
            PART_View[row, 3].HorizontalTextAlignment = TextAlignment.Right;
            PART_View[row, 3].VerticalTextAlignment = VerticalAlignment.Center;

            PART_View[row, 4].SetBinding(DataGridCell.ValueProperty, @new, "ОбщееКоличество", BindingMode.TwoWay);
            PART_View[row, 4].HorizontalTextAlignment = TextAlignment.Right;
            PART_View[row, 4].VerticalTextAlignment = VerticalAlignment.Center;
            
            PART_View[row, 5].SetBinding(DataGridCell.ValueProperty, @new, "ОбщаяСтоимость", BindingMode.OneWay);
            PART_View[row, 5].StringFormat = "### ### ###\u00A0##0.00";
            PART_View[row, 5].HorizontalTextAlignment = TextAlignment.Right;
            PART_View[row, 5].VerticalTextAlignment = VerticalAlignment.Center;
            PART_View[row, 5].IsReadOnly = true;

            // The slot is looked up from the original object, so old must still be in the list;
            // the copy then keeps the item's position.
            Int32 index = Справка.ИныеЦенныеБумаги.IndexOf(old);
            Справка.ИныеЦенныеБумаги[index] = @new;

            var tag = new Tuple<Object>(@new);
            PART_View.RowDefinitions[row].Tag = tag;
            PART_View.RowDefinitions[row].Content = CreateRemoveButton(tag);
            PART_View.RowDefinitions[row].ContextMenu = CreateContextMenu(tag);
            }

        /// <summary>
        /// Per-row menu built around the row tag; Copy, Cut and Remove all look for a
        /// Tuple&lt;Object&gt; on the sending element's Tag.
        /// </summary>
        private ContextMenu CreateContextMenu(Tuple<Object> tag)
            {
            return ContextMenuTools.CreateContextMenu(tag, new List<ContextMenuTools.TMenuItem>()
                {
                new ContextMenuTools.TMenuItem("Удалить запись", RemoveButton_Click, "MinusImage"),
                new ContextMenuTools.TMenuSeparator(),
                new ContextMenuTools.TMenuItem("Копировать запись", CopyButton_Click),
                new ContextMenuTools.TMenuItem("Вырезать запись", CutButton_Click),
                new ContextMenuTools.TMenuItem("Вставить запись", PasteButton_Click)
                });
            }

        /// <summary>
        /// Edits a clone of the row's item in a modal EditWindow, so cancelling leaves the original
        /// and the list untouched; only when ShowDialog returns true does the clone replace the
        /// original through ОбновитьИнформацию. The clone gets a fresh ФильтрСброситьВсеСноски as
        /// its FilterObject before the dialog sees it.
        /// </summary>
        private void OnEllipsisClick(Object sender, DataGridCellEventArgs e)
            {
            if (e.Cell != null)
                {
                var цб = ((Tuple<ICloneable, String>)e.Cell.Tag).Item1;
                var цбClone = (ЦеннаяБумага)цб.Clone();
                цбClone.FilterObject = Activator.CreateInstance(typeof(ФильтрСброситьВсеСноски));
                var window = new EditWindow(цбClone) { Owner = MainWindow.Instance };

                if (window.ShowDialog() == true)
                    {
                    ОбновитьИнформацию(e.Cell.RowIndex, цбClone, (ЦеннаяБумага)цб);
                    }
                }
            }

        /// <summary>
        /// Passes each descriptor's name with an empty string to
        /// SerializableObject.UpdateСноскаName, walking the list by index.
        /// </summary>
        private void DescriptorFilter(Object sender, DescriptorFilterEventArgs e)
            {
            var list = e.Descriptors;
            for (Int32 index = 0; index < list.Count; index++)
                {
                SerializableObject.UpdateСноскаName(list, list[index].Name, "");
                }
            }

        /// <summary>
        /// Only a DataContext change is acted on: the Справка is cached, saved widths go to the six
        /// columns, then rows are rebuilt. These setting keys must match the ones written in
        /// GetContentState, or saved widths are never found.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
            {
            base.OnPropertyChanged(e);
            if (Object.ReferenceEquals(e.Property, FrameworkElement.DataContextProperty))
                {
                Справка = DataContext as Справка;

                Update(НомерПоПорядку, "ИныеЦенныеБумаги:НомерПоПорядку");
                Update(ВидЦеннойБумаги, "ИныеЦенныеБумаги:ВидЦеннойБумаги");
                Update(ЛицоВыпустившееЦеннуюБумагу, "ИныеЦенныеБумаги:ЛицоВыпустившееЦеннуюБумагу");
                Update(НоминальнаяВеличинаОбязательства, "ИныеЦенныеБумаги:НоминальнаяВеличинаОбязательства");
                Update(ОбщееКоличество, "ИныеЦенныеБумаги:ОбщееКоличество");
                Update(ОбщаяСтоимость, "ИныеЦенныеБумаги:ОбщаяСтоимость");
                UpdateView();
                }
            }

        /// <summary>
        /// Runs when navigation leaves the page: the six column widths go into Настройки and are
        /// persisted at once, and the returned state carries the DataContext and the page Tag as a
        /// Раздел, or null when the Tag is not one.
        /// </summary>
        CustomContentState IProvideCustomContentState.GetContentState()
            {
            Настройки.ТекущиеНастройки["ИныеЦенныеБумаги:НомерПоПорядку"] = НомерПоПорядку.Width;
            Настройки.ТекущиеНастройки["ИныеЦенныеБумаги:ВидЦеннойБумаги"] = ВидЦеннойБумаги.Width;
            Настройки.ТекущиеНастройки["ИныеЦенныеБумаги:ЛицоВыпустившееЦеннуюБумагу"] = ЛицоВыпустившееЦеннуюБумагу.Width;
            Настройки.ТекущиеНастройки["ИныеЦенныеБумаги:НоминальнаяВеличинаОбязательства"] = НоминальнаяВеличинаОбязательства.Width;
            Настройки.ТекущиеНастройки["ИныеЦенныеБумаги:ОбщееКоличество"] = ОбщееКоличество.Width;
            Настройки.ТекущиеНастройки["ИныеЦенныеБумаги:ОбщаяСтоимость"] = ОбщаяСтоимость.Width;
            Настройки.ТекущиеНастройки.Save();
            return new PageCustomContentState(DataContext, Tag as Раздел);
            }

        /// <summary>
        /// Builds the per-row delete button from application resources; it is not focusable, so
        /// clicking it leaves keyboard focus where it was, and its Tag holds the row tuple that
        /// RemoveButton_Click reads.
        /// </summary>
        private Button CreateRemoveButton(Object tag)
            {
            var button = new Button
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
            button.Click += RemoveButton_Click;
            return button;
            }

        /// <summary>
        /// Applies a saved width only when one exists and is a GridLength; otherwise the column
        /// keeps its XAML width.
        /// </summary>
        private void Update(DataGridColumnDefinition target, String key)
            {
            var value = Настройки.ТекущиеНастройки[key];
            if (value != null)
                {
                if (value is GridLength)
                    {
                    target.Width = (GridLength)value;
                    }
                }
            }

        /// <summary>
        /// Asks for confirmation, then removes the tagged item at its IndexOf position and rebuilds
        /// the grid, which renumbers the remaining rows. A sender without a Tuple&lt;Object&gt;
        /// tag, or with a non-ЦеннаяБумага item, does nothing.
        /// </summary>
        private void RemoveButton_Click(Object sender, RoutedEventArgs e)
            {
            if ((sender as FrameworkElement) != null)
                {
                var tag = (sender as FrameworkElement).Tag as Tuple<Object>;
                if (tag != null)
                    {
                    if (MessageBox.Show("Вы действительно хотите удалить запись?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                        {
                        var цб = tag.Item1 as ЦеннаяБумага;
                        if (цб != null)
                            {
                            Int32 index = Справка.ИныеЦенныеБумаги.IndexOf(цб);
                            Справка.ИныеЦенныеБумаги.RemoveAt(index);
                            UpdateView();
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Hands the row's item to ContextMenuTools.SetData for a later paste; the list is
        /// unchanged.
        /// </summary>
        private void CopyButton_Click(Object sender, RoutedEventArgs e)
            {
            var button = sender as FrameworkElement;
            if (button == null)
                {
                return;
                }
            var tag = button.Tag as Tuple<Object>;
            if (tag == null || !(tag.Item1 is ЦеннаяБумага))
                {
                return;
                }
            ContextMenuTools.SetData(tag.Item1);
            }

        /// <summary>
        /// Like copy, but the item is also removed and the grid rebuilt, so a following paste adds
        /// it back at the end of the list.
        /// </summary>
        private void CutButton_Click(Object sender, RoutedEventArgs e)
            {
            var button = sender as FrameworkElement;
            if (button == null)
                {
                return;
                }
            var tag = button.Tag as Tuple<Object>;
            if (tag == null || !(tag.Item1 is ЦеннаяБумага))
                {
                return;
                }
            ContextMenuTools.SetData(tag.Item1);
            Int32 index = Справка.ИныеЦенныеБумаги.IndexOf(tag.Item1 as ЦеннаяБумага);
            Справка.ИныеЦенныеБумаги.RemoveAt(index);
            UpdateView();
            }

        /// <summary>
        /// Appends the ЦеннаяБумага returned by ContextMenuTools.GetData to the end of the list;
        /// when it returns null nothing changes.
        /// </summary>
        private void PasteButton_Click(Object sender, RoutedEventArgs e)
            {
            ЦеннаяБумага value = ContextMenuTools.GetData<ЦеннаяБумага>();
            if (value == null)
                {
                return;
                }
            Справка.ИныеЦенныеБумаги.Add(value);
            UpdateView();
            }

        // Обработчик событий перехода на следующую страницу
        private void NextButton_Click(Object sender, RoutedEventArgs e)
            {
            // Finds the section for the next page by its pack URI and navigates to that section's
            // Uri, passing Справка as navigation state.
            if (NavigationService != null)
                {
                Раздел target = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/Пользование.xaml", UriKind.Relative));
                NavigationService.Navigate(target.Uri, Справка);
                }
            }

        /// <summary>
        /// Scans every cell for a Tag of exactly Tuple&lt;T, String&gt; whose Item1 is the same
        /// reference as value, returning the first such row or 0 when none matches. T must equal
        /// the tag's declared type: column 1 tags are Tuple&lt;ICloneable, String&gt;, so with T =
        /// ЦеннаяБумага the cast would fail on every cell, because Tuple is not covariant.
        /// </summary>
        private Int32 FindObjectRow<T>(T value)
            {
            for (Int32 row = 0; row < PART_View.RowCount; row++)
                {
                for (Int32 column = 0; column < PART_View.ColumnCount; column++)
                    {
                    if (PART_View[row, column].Tag != null)
                        {
                        var tuple = PART_View[row, column].Tag as Tuple<T, String>;
                        if (ReferenceEquals(tuple, null) == false)
                            {
                            if (ReferenceEquals(tuple.Item1, value))
                                {
                                return row;
                                }
                            }
                        }
                    }
                }
            return 0;
            }

        /// <summary>
        /// Creates an empty ЦеннаяБумага with a fresh filter and opens the edit dialog; only on a
        /// true result is it appended and the grid rebuilt. Focus then goes to the grid, and the
        /// selection moves to the top-left cell and then to column 1 of the new item's row, found
        /// by reference; the ICloneable cast lets FindObjectRow match column 1's tags.
        /// </summary>
        private void AddButton_Click(Object sender, RoutedEventArgs e)
            {
            var value = new ЦеннаяБумага { FilterObject = Activator.CreateInstance(typeof(ФильтрСброситьВсеСноски)) };
            var window = new EditWindow(value) { Owner = MainWindow.Instance };
            if (window.ShowDialog() == true)
                {
                Справка.ИныеЦенныеБумаги.Add(value);
                UpdateView();
                PART_View.Focus();
                PART_View.Select(0, 0);
                PART_View.Select(FindObjectRow((ICloneable)value), 1);
                }
            }

        // Обработчик событий перехода на предыдущую страницу
        private void PrevButton_Click(Object sender, RoutedEventArgs e)
            {
            // Mirrors NextButton_Click, targeting the previous section's page.
            if (NavigationService != null)
                {
                Раздел target = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах.xaml", UriKind.Relative));
                NavigationService.Navigate(target.Uri, Справка);
                }
            }
        }
    }
