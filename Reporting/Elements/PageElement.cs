using System.Windows;
using System.Windows.Media;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Графический элемент страницы справки.
    /// </summary>
    public abstract class PageElement
    {
        /// <summary>
        /// Перо линий (черт, границ таблиц).
        /// </summary>
        protected static readonly Pen LinePen = CreatePen();

        /// <summary>
        /// Every element shares this pen through a static field. Freezing makes it immutable and
        /// usable from any thread.
        /// </summary>
        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.Black, 0.5);
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Положение левого верхнего угла элемента на странице.
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// Высота элемента.
        /// </summary>
        public abstract double Height { get; }

        /// <summary>
        /// Рисует элемент.
        /// </summary>
        /// <param name="dc">Контекст рисования</param>
        public abstract void Draw(DrawingContext dc);
    }

    /// <summary>
    /// Оформление участка текста элемента <see cref="TextElement"/>.
    /// </summary>
    public class FormattedTextSettings
    {
        /// <summary>
        /// Начало участка в тексте.
        /// </summary>
        public int Start { get; set; }
        /// <summary>
        /// Длина участка.
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// Насыщенность шрифта участка.
        /// </summary>
        public FontWeight FontWeight { get; set; }
        /// <summary>
        /// Размер шрифта участка.
        /// </summary>
        public double FontSize { get; set; }
        /// <summary>
        /// Начертание участка.
        /// </summary>
        public FontStyle FontStyle { get; set; }
        /// <summary>
        /// Оформление участка линией (подчеркивание).
        /// </summary>
        public TextDecoration TextDecoration { get; set; }

        /// <summary>
        /// TextElement applies every property of a setting to its range, including FontSize and
        /// FontStyle. With this constructor those should therefore be set explicitly.
        /// </summary>
        public FormattedTextSettings()
        {
        }

        /// <summary>
        /// Start is counted from the beginning of the value text, not from the prefix. FontStyle
        /// keeps its default and TextDecoration stays null, so no decoration is applied.
        /// </summary>
        public FormattedTextSettings(int start, int length, FontWeight fontWeight, double fontSize)
        {
            Start = start;
            Length = length;
            FontWeight = fontWeight;
            FontSize = fontSize;
        }
    }
}
