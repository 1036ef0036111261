using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Сноска: знак у поясняемого текста и текст сноски над нижним полем страницы.
    /// </summary>
    public class NoteElement
    {
        private readonly TextElement _anchor;
        private readonly PageVisual _page;

        /// <summary>
        /// Номер сноски (сноски располагаются по возрастанию номера).
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Текст сноски.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Высота текста сноски.
        /// </summary>
        public double NoteHeight
        {
            get { return CreateText().Height; }
        }

        /// <param name="anchor">Текст, к которому относится сноска</param>
        /// <param name="page">Страница сноски</param>
        public NoteElement(TextElement anchor, PageVisual page)
        {
            _anchor = anchor;
            _page = page;
        }

        private TextElement CreateText()
        {
            var index = Index.ToString();
            // The number is put before the note text and shown at size 5, against size 7 for the
            // rest. With an empty prefix, Start 0 is the first character of the number.
            return new TextElement(string.Empty, string.Format("{0} {1}", index, Note), string.Empty)
            {
                FontSize = 7,
                Width = _page.PageSize.Width - _page.Padding.Left - _page.Padding.Right,
                FormattedTextSettings = new[] { new FormattedTextSettings(0, index.Length, FontWeights.Normal, 5) }
            };
        }

        /// <summary>
        /// Рисует знак сноски у поясняемого текста и текст сноски.
        /// </summary>
        public void Draw(DrawingContext dc)
        {
            var end = _anchor.TextEnd;
            // The marker is drawn at size 6, 1 unit right of and 2 units above the top-right
            // corner of the anchor's last character.
            new TextElement(string.Empty, Index.ToString(), string.Empty)
            {
                FontSize = 6,
                Location = new Point(end.X + 1, end.Y - 2)
            }.Draw(dc);
            var text = CreateText();
            // Notes whose Index is at or above this one, including this one, stack upward from 38
            // units above the page bottom, so the highest index sits lowest. Example: page height
            // 1000, notes 1 and 2 of heights 10 and 12 put note 2 at y 950 and note 1 at y 940.
            // Notes sharing an Index get the same y.
            text.Location = new Point(_page.Padding.Left,
                _page.PageSize.Height - 38 - _page.Notes.Where(x => x.Index >= Index).Sum(x => x.NoteHeight));
            text.Draw(dc);
        }
    }
}
