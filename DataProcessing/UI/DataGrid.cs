/*
 * Lays out a sheet-like table inside a scroll viewer. A single inner Grid holds three things: a
 * header row at grid row 0, a row-header column at grid column 0, and the data cells shifted by
 * one in both directions. Each column definition added to ColumnDefinitions gets a header and a
 * width splitter through OnColumnsChanged. Rows are created on demand by EnsureRow whenever the
 * indexer or RowDefinitions reaches past the last existing row. After each new row, UpdateSpans
 * recomputes merged cells and collapses the cells they cover, and the selected cell changes only
 * through SetSelected, which raises SelectedItemChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.ObjectModel.DataProcessing.UI
{
    /// <summary>
    /// Таблица-ведомость: строка заголовков из определений столбцов, столбец заголовков строк и ячейки,
    /// которые создаются по первому обращению и могут объединяться по строкам и столбцам.
    /// </summary>
    [ContentProperty("ColumnDefinitions")]
    public class DataGrid : ScrollViewer
    {
        /// <summary>
        /// Shared layout panel for headers and cells; its first column and first row definitions
        /// are the header strips added in the constructor.
        /// </summary>
        private readonly Grid panel = new Grid();
        /// <summary>
        /// Position in this list equals the data row index used by the indexer, Select and
        /// UpdateSpans.
        /// </summary>
        private readonly List<DataGridRowDefinition> rows = new List<DataGridRowDefinition>();
        /// <summary>
        /// Observable, so definitions added from markup after construction still reach
        /// OnColumnsChanged.
        /// </summary>
        private readonly ObservableCollection<DataGridColumnDefinition> columns = new ObservableCollection<DataGridColumnDefinition>();
        private DataGridCell selected;

        public DataGrid()
        {
            // With horizontal scrolling disabled, the panel is measured to the viewport width, so
            // star-sized columns share that width instead of growing.
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Content = panel;
            // Auto-sized header column and header row; data columns and rows are appended after
            // these at index 1 and up.
            panel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions = new DataGridRowDefinitionCollection(this);
            columns.CollectionChanged += OnColumnsChanged;
        }

        /// <summary>
        /// Определения столбцов (задаются в разметке).
        /// </summary>
        public Collection<DataGridColumnDefinition> ColumnDefinitions
        {
            get { return columns; }
        }

        /// <summary>
        /// Определения строк; обращение к ещё не созданной строке создаёт её.
        /// </summary>
        public DataGridRowDefinitionCollection RowDefinitions { get; private set; }

        /// <summary>
        /// Число строк.
        /// </summary>
        public int RowCount
        {
            get { return rows.Count; }
        }

        /// <summary>
        /// Число столбцов.
        /// </summary>
        public int ColumnCount
        {
            get { return ColumnDefinitions.Count; }
        }

        /// <summary>
        /// Ячейка; обращение к ещё не созданной строке создаёт строки до неё.
        /// </summary>
        public DataGridCell this[int row, int column]
        {
            // Reading row 3 of an empty grid creates rows 0 to 3 first; a column at or beyond the
            // cell array length throws IndexOutOfRangeException.
            get { return EnsureRow(row).Cells[column]; }
        }

        /// <summary>
        /// Смена выбранной ячейки.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<DataGridCell> SelectedItemChanged;

        /// <summary>
        /// Удаляет все строки и ячейки; столбцы остаются.
        /// </summary>
        public void ClearContent()
        {
            // Only row headers and cell presenters are removed; the column headers and splitters
            // in grid row 0 stay.
            foreach (var row in rows)
            {
                panel.Children.Remove(row.Header);
                foreach (var cell in row.Cells)
                {
                    panel.Children.Remove(cell.Presenter);
                }
            }
            rows.Clear();
            // Keeps definition 0, the header row; with three data rows Count is 4 and three
            // definitions are removed.
            panel.RowDefinitions.RemoveRange(1, panel.RowDefinitions.Count - 1);
            // If a cell was selected, this deselects it and raises SelectedItemChanged with a null
            // new value.
            SetSelected(null);
        }

        /// <summary>
        /// Выбирает ячейку и переводит на неё фокус ввода.
        /// </summary>
        public void Select(int row, int column)
        {
            // The indexer would create missing rows, so this check keeps Select to existing rows
            // and ignores out-of-range requests.
            if (row < RowCount && column < ColumnCount)
            {
                var cell = this[row, column];
                SetSelected(cell);
                cell.Focus();
                cell.Presenter.BringIntoView();
            }
        }

        internal void SetSelected(DataGridCell cell)
        {
            // Reselecting the current cell changes nothing and raises no event.
            if (cell == selected)
            {
                return;
            }
            var old = selected;
            selected = cell;
            if (old != null)
            {
                old.IsSelected = false;
            }
            if (cell != null)
            {
                cell.IsSelected = true;
            }
            if (SelectedItemChanged != null)
            {
                SelectedItemChanged(this, new RoutedPropertyChangedEventArgs<DataGridCell>(old, cell));
            }
        }

        internal DataGridRowDefinition EnsureRow(int row)
        {
            while (rows.Count <= row)
            {
                // Copied per iteration so each cell lambda captures its own row number, not the
                // later value of rows.Count.
                var index = rows.Count;
                // A row gets as many cells as there are columns at this moment.
                var definition = new DataGridRowDefinition(Enumerable.Range(0, ColumnCount).Select(i => new DataGridCell(this, index, i)).ToArray());
                panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Place(definition.Header, index, -1);
                foreach (var cell in definition.Cells)
                {
                    Place(cell.Presenter, index, cell.ColumnIndex);
                }
                rows.Add(definition);
                // Recomputed after each row, so a span that already reached into the new row now
                // covers its cells.
                UpdateSpans();
            }
            return rows[row];
        }

        /// <summary>
        /// Раскладывает объединённые ячейки и скрывает перекрытые ими.
        /// </summary>
        internal void UpdateSpans()
        {
            var covered = new HashSet<DataGridCell>();
            // Where is evaluated lazily, so a cell added to covered earlier in this same loop is
            // skipped. Cells come row by row, left to right, so a merged cell is met before any it
            // covers. Example: cell (0,0) with RowSpan 2 and ColumnSpan 2 adds (0,1), (1,0) and
            // (1,1).
            foreach (var cell in rows.SelectMany(i => i.Cells).Where(i => !covered.Contains(i)))
            {
                Grid.SetColumnSpan(cell.Presenter, cell.ColumnSpan);
                Grid.SetRowSpan(cell.Presenter, cell.RowSpan);
                // Bounds are clamped to existing rows and columns: with RowCount 1 and RowSpan 3,
                // only cells in row 0 are covered until more rows exist.
                for (var r = cell.RowIndex; r < Math.Min(RowCount, cell.RowIndex + cell.RowSpan); r++)
                {
                    for (var c = cell.ColumnIndex; c < Math.Min(ColumnCount, cell.ColumnIndex + cell.ColumnSpan); c++)
                    {
                        if (r != cell.RowIndex || c != cell.ColumnIndex)
                        {
                            covered.Add(rows[r].Cells[c]);
                        }
                    }
                }
            }
            foreach (var cell in rows.SelectMany(i => i.Cells))
            {
                // Every cell is reset here, so a cell no longer covered after a span shrinks
                // becomes visible again.
                cell.Presenter.Visibility = covered.Contains(cell) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void Place(UIElement element, int row, int column)
        {
            // Shifts past the header strips: row -1 is the column-header row, column -1 the
            // row-header column, and cell (0,0) lands in grid cell (1,1).
            Grid.SetRow(element, row + 1);
            Grid.SetColumn(element, column + 1);
            panel.Children.Add(element);
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (DataGridColumnDefinition definition in e.NewItems ?? new DataGridColumnDefinition[0])
            {
                var column = new ColumnDefinition();
                // Two-way, so dragging the splitter writes the new width back to the definition,
                // and setting Width in code resizes the panel column.
                BindingOperations.SetBinding(column, ColumnDefinition.WidthProperty, new Binding { Source = definition, Path = new PropertyPath(DataGridColumnDefinition.WidthProperty), Mode = BindingMode.TwoWay });
                panel.ColumnDefinitions.Add(column);
                // Count includes the header column and the column just added, so subtracting 2
                // gives the data column index: for the first definition Count is 2 and index 0
                // maps to grid column 1.
                var index = panel.ColumnDefinitions.Count - 2;
                Place(new Border
                {
                    BorderBrush = SystemColors.ControlDarkBrush,
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    Background = SystemColors.ControlBrush,
                    Padding = new Thickness(2),
                    Child = new ContentPresenter
                    {
                        Content = definition.Content is string ? new TextBlock { Text = (string)definition.Content, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center } : definition.Content,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }, -1, index);
                // Shares the header cell and hugs its right edge, so dragging the header border
                // resizes the column.
                Place(new GridSplitter { Width = 4, HorizontalAlignment = HorizontalAlignment.Right, Background = Brushes.Transparent }, -1, index);
            }
        }
    }

    /// <summary>
    /// Определения строк таблицы; строка создаётся при первом обращении.
    /// </summary>
    public class DataGridRowDefinitionCollection
    {
        private readonly DataGrid owner;

        internal DataGridRowDefinitionCollection(DataGrid owner)
        {
            this.owner = owner;
        }

        public DataGridRowDefinition this[int row]
        {
            // Reading a row that does not exist yet creates it and all rows before it.
            get { return owner.EnsureRow(row); }
        }
    }

    /// <summary>
    /// Определение столбца: заголовок и ширина (меняется пользователем перетаскиванием границы заголовка).
    /// </summary>
    public class DataGridColumnDefinition : DependencyObject
    {
        /// <summary>
        /// Default 1*, so columns without an explicit width split the available width equally.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(GridLength), typeof(DataGridColumnDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

        /// <summary>
        /// Ширина столбца.
        /// </summary>
        public GridLength Width
        {
            get { return (GridLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        /// <summary>
        /// Заголовок столбца: строка или элемент.
        /// </summary>
        public object Content { get; set; }
    }

    /// <summary>
    /// Определение строки: заголовок строки (обычно кнопка удаления), её контекстное меню и связанные данные.
    /// </summary>
    public class DataGridRowDefinition
    {
        private readonly ContentPresenter content = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };

        internal DataGridRowDefinition(DataGridCell[] cells)
        {
            Cells = cells;
            // A transparent background, unlike a null one, makes the whole header area receive
            // mouse input, so right-clicking anywhere on it opens the context menu.
            Header = new Border { BorderBrush = SystemColors.ControlDarkBrush, BorderThickness = new Thickness(0, 0, 1, 1), Background = Brushes.Transparent, Child = content };
            foreach (var cell in cells)
            {
                // Back-reference from each cell to its row.
                cell.Row = this;
            }
        }

        internal DataGridCell[] Cells { get; private set; }

        internal Border Header { get; private set; }

        /// <summary>
        /// Данные строки.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Содержимое заголовка строки.
        /// </summary>
        public object Content
        {
            get { return content.Content; }
            set { content.Content = value; }
        }

        /// <summary>
        /// Контекстное меню строки (заголовка и ячеек без собственного меню).
        /// </summary>
        public ContextMenu ContextMenu
        {
            get { return Header.ContextMenu; }
            set
            {
                Header.ContextMenu = value;
                foreach (var cell in Cells)
                {
                    // Each cell is told through Update that the row menu changed.
                    cell.Update();
                }
            }
        }
    }

    /// <summary>
    /// Аргументы событий ячейки.
    /// </summary>
    public class DataGridCellEventArgs : EventArgs
    {
        public DataGridCellEventArgs(DataGridCell cell)
        {
            Cell = cell;
        }

        /// <summary>
        /// Ячейка, в которой произошло событие.
        /// </summary>
        public DataGridCell Cell { get; private set; }
    }

    /// <summary>
    /// Обработчик событий ячейки.
    /// </summary>
    public delegate void DataGridCellEventHandler(object sender, DataGridCellEventArgs e);
}
