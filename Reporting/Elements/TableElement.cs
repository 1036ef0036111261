using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Столбец таблицы.
    /// </summary>
    public class TableColumn
    {
        /// <summary>
        /// Заголовок столбца.
        /// </summary>
        public string Header { get; private set; }
        /// <summary>
        /// Ширина столбца.
        /// </summary>
        public int Width { get; private set; }

        public TableColumn(string header, int width)
        {
            Header = header;
            Width = width;
        }
    }

    /// <summary>
    /// Ячейка таблицы.
    /// </summary>
    public class TableCell
    {
        /// <summary>
        /// Padding is applied on every side. Text width is the column width minus 4, and cell
        /// height is at least the text height plus 4.
        /// </summary>
        internal const double Padding = 2;
        private double _minHeight;

        /// <summary>
        /// Номер строки (0 — заголовок таблицы).
        /// </summary>
        public int Row { get; private set; }
        /// <summary>
        /// Номер столбца.
        /// </summary>
        public int Column { get; private set; }
        /// <summary>
        /// Текст ячейки.
        /// </summary>
        public TextElement Text { get; private set; }
        /// <summary>
        /// Ячейка продолжает ячейку строки выше (без верхней границы).
        /// </summary>
        public bool JoinedWithAbove { get; private set; }
        /// <summary>
        /// Положение левого верхнего угла ячейки.
        /// </summary>
        public Point Location
        {
            get { return new Point(Text.Location.X - Padding, Text.Location.Y - Padding); }
            // Setting the cell location moves its text, which is the only position a cell stores.
            set { Text.Location = new Point(value.X + Padding, value.Y + Padding); }
        }
        /// <summary>
        /// Высота ячейки.
        /// </summary>
        public double Height
        {
            // Example: text height 11.5 with minimum 20 gives 20; with minimum 0 it gives 15.5.
            get { return System.Math.Max(_minHeight, Text.Height + 2 * Padding); }
        }

        internal TableCell(int row, int column, TextElement text, bool joinedWithAbove)
        {
            Row = row;
            Column = column;
            Text = text;
            JoinedWithAbove = joinedWithAbove;
        }

        /// <summary>
        /// Задает наименьшую высоту ячейки.
        /// </summary>
        public void SetCellHeight(double height)
        {
            // This can only raise the height. A value below text height plus padding has no
            // effect.
            _minHeight = height;
        }
    }

    /// <summary>
    /// Таблица страницы. Строка 0 — заголовки столбцов.
    /// </summary>
    public class TableElement : PageElement
    {
        /// <summary>
        /// Столбцы.
        /// </summary>
        public List<TableColumn> Columns { get; private set; }
        /// <summary>
        /// Ячейки.
        /// </summary>
        public List<TableCell> Cells { get; private set; }
        /// <summary>
        /// Ширина таблицы.
        /// </summary>
        public double Width { get; private set; }
        /// <summary>
        /// Наибольшая допустимая высота строки.
        /// </summary>
        public double MaxRowHeigth { get; set; }
        /// <summary>
        /// Номер строки, с которой начинаются данные.
        /// </summary>
        public int FirstDataRowNumber { get; set; }

        /// <summary>
        /// Номер последней строки.
        /// </summary>
        public int RowCount
        {
            // This is the highest row number, not a count. It is -1 with no cells and 0 with only
            // the header row, and gaps left by RemoveRow are not counted.
            get { return Cells.Count == 0 ? -1 : Cells.Max(x => x.Row); }
        }

        public override double Height
        {
            // Only row numbers that have cells add height, so removed rows take no space.
            get { return Cells.Select(x => x.Row).Distinct().Sum(r => GetRowHeight(r)); }
        }

        public TableElement(double width)
        {
            Width = width;
            Columns = new List<TableColumn>();
            Cells = new List<TableCell>();
        }

        /// <summary>
        /// Добавляет столбец и его заголовок в строку 0.
        /// </summary>
        public void AddColumn(TableColumn column)
        {
            Columns.Add(column);
            // The header goes to row 0 under the column's position, so columns must be added in
            // display order.
            AddCell(0, Columns.Count - 1, column.Header, TextAlignment.Center, FontWeights.Normal, false);
        }

        /// <summary>
        /// Добавляет ячейку.
        /// </summary>
        /// <param name="joinedWithAbove">Ячейка продолжает ячейку строки выше (без верхней границы)</param>
        public void AddCell(int row, int column, string text, TextAlignment alignment, FontWeight fontWeight, bool joinedWithAbove)
        {
            AddCell(row, column, text, alignment, fontWeight, 10, joinedWithAbove);
        }

        /// <summary>
        /// Добавляет ячейку с указанным размером шрифта.
        /// </summary>
        /// <param name="joinedWithAbove">Ячейка продолжает ячейку строки выше (без верхней границы)</param>
        public void AddCell(int row, int column, string text, TextAlignment alignment, FontWeight fontWeight, double fontSize, bool joinedWithAbove)
        {
            // The column must already exist, otherwise Columns[column] throws. Repeated row and
            // column pairs are added as separate cells and drawn at the same place.
            var element = new TextElement(string.Empty, text, string.Empty)
            {
                TextAlignment = alignment,
                FontWeight = fontWeight,
                FontSize = fontSize,
                Width = Columns[column].Width - 2 * TableCell.Padding
            };
            Cells.Add(new TableCell(row, column, element, joinedWithAbove));
        }

        /// <summary>
        /// Удаляет строку.
        /// </summary>
        public void RemoveRow(int row)
        {
            // Remaining rows keep their numbers.
            Cells.RemoveAll(x => x.Row == row);
        }

        /// <summary>
        /// Возвращает ячейки строки по порядку столбцов.
        /// </summary>
        public List<TableCell> GetRow(int row)
        {
            return Cells.Where(x => x.Row == row).OrderBy(x => x.Column).ToList();
        }

        /// <summary>
        /// Возвращает высоту строки.
        /// </summary>
        public double GetRowHeight(int row)
        {
            // A row with no cells has height 0.
            return Cells.Where(x => x.Row == row).Select(x => x.Height).DefaultIfEmpty(0).Max();
        }

        public override void Draw(DrawingContext dc)
        {
            var y = Location.Y;
            // Cell positions are assigned only while drawing. Before the first Draw, each cell
            // keeps its text's initial location.
            foreach (var row in Cells.Select(x => x.Row).Distinct().OrderBy(x => x).ToList())
            {
                var height = GetRowHeight(row);
                foreach (var cell in GetRow(row))
                {
                    // The left edge is the sum of the widths of the preceding columns. Example:
                    // widths 30, 100 and 60 put column 2 at Location.X + 130.
                    var left = Location.X + Columns.Take(cell.Column).Sum(x => x.Width);
                    var right = left + Columns[cell.Column].Width;
                    cell.Location = new Point(left, y);
                    cell.Text.Draw(dc);
                    // Joined cells get no top border, so they look merged with the cell above.
                    if (!cell.JoinedWithAbove)
                    {
                        dc.DrawLine(LinePen, new Point(left, y), new Point(right, y));
                    }
                    dc.DrawLine(LinePen, new Point(left, y), new Point(left, y + height));
                    dc.DrawLine(LinePen, new Point(right, y), new Point(right, y + height));
                }
                y += height;
            }
            // The closing bottom border spans all columns and is drawn even when the table has no
            // cells.
            dc.DrawLine(LinePen, new Point(Location.X, y), new Point(Location.X + Columns.Sum(x => x.Width), y));
        }
    }
}
