/*
 * Builds and draws one text item: an optional prefix, a value, and an optional caption under a
 * rule. Every measurement (TextWidth, TextHeight, Height, TextEnd) and Draw rebuilds a
 * FormattedText through CreateText from the current property values, so properties changed after
 * construction apply on the next call. The prefix stays normal weight, and FormattedTextSettings
 * positions count from the start of the value, not from the start of the prefix. Draw places the
 * rule 1 unit below the text and the caption 1 unit below the rule, which matches the 2 units
 * Height adds for the rule.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Текст страницы: префикс, значение и подпись под чертой (например, "Я, ____ (фамилия, имя, отчество...)").
    /// </summary>
    public class TextElement : PageElement
    {
        /// <summary>
        /// A fixed culture keeps text shaping and measurement independent of the machine's current
        /// culture.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("ru-RU");
        private const double CaptionFontSize = 7;

        /// <summary>
        /// Prefix and caption are turned into empty strings in the constructor, so the Length
        /// checks below never meet null.
        /// </summary>
        private readonly string _prefix;
        private readonly string _caption;

        /// <summary>
        /// Текст (значение).
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Размер шрифта.
        /// </summary>
        public double FontSize { get; set; }
        /// <summary>
        /// Насыщенность шрифта значения.
        /// </summary>
        public FontWeight FontWeight { get; set; }
        /// <summary>
        /// Выравнивание текста: в пределах <see cref="Width"/>, а без ширины — относительно <see cref="PageElement.Location"/>.
        /// </summary>
        public TextAlignment TextAlignment { get; set; }
        /// <summary>
        /// Кисть текста.
        /// </summary>
        public Brush Brush { get; set; }
        /// <summary>
        /// Оформление участков значения.
        /// </summary>
        public FormattedTextSettings[] FormattedTextSettings { get; set; }
        /// <summary>
        /// Подчеркивать значение чертой (при наличии подписи черта рисуется всегда).
        /// </summary>
        public bool NeedSeparator { get; set; }
        /// <summary>
        /// Продолжать черту под префиксом.
        /// </summary>
        public bool UnderlinePrefix { get; set; }
        /// <summary>
        /// Ширина, по которой переносится текст (0 — без переноса).
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Ширина текста.
        /// </summary>
        public double TextWidth
        {
            get { return CreateText().Width; }
        }

        /// <summary>
        /// Высота текста без черты и подписи.
        /// </summary>
        public double TextHeight
        {
            get { return CreateText().Height; }
        }

        public override double Height
        {
            get
            {
                // Example: TextHeight 12, a rule and a caption 8 high give 12 + 2 + 8 = 22.
                // Without a caption and NeedSeparator false, it is just 12.
                return TextHeight + (HasLine ? 2 : 0) + (_caption.Length > 0 ? CreateCaption(Width).Height : 0);
            }
        }

        private bool HasLine
        {
            // A non-empty caption forces the rule even when NeedSeparator is false.
            get { return NeedSeparator || _caption.Length > 0; }
        }

        private string FullText
        {
            // Prefix "Я" and Text "Иванов" give "Я Иванов". With no prefix, a null Text becomes an
            // empty string.
            get { return _prefix.Length > 0 ? string.Format("{0} {1}", _prefix, Text) : Text ?? string.Empty; }
        }

        /// <param name="prefix">Текст перед значением</param>
        /// <param name="text">Значение</param>
        /// <param name="caption">Подпись под чертой</param>
        public TextElement(string prefix, string text, string caption)
        {
            _prefix = prefix ?? string.Empty;
            _caption = caption ?? string.Empty;
            Text = text;
            FontSize = 10;
            FontWeight = FontWeights.Normal;
            TextAlignment = TextAlignment.Left;
            Brush = Brushes.Black;
            UnderlinePrefix = true;
        }

        private static FormattedText Format(string text, FontWeight weight, double size, Brush brush)
        {
            return new FormattedText(text, Culture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Arial"), FontStyles.Normal, weight, FontStretches.Normal), size, brush, 1.0);
        }

        private FormattedText CreateText()
        {
            var text = FullText;
            var ft = Format(text, FontWeight, FontSize, Brush);
            ft.TextAlignment = TextAlignment;
            if (Width > 0)
            {
                ft.MaxTextWidth = Width;
            }
            // Offset is the prefix length plus the joining space: "Я Иванов" (8) minus "Иванов"
            // (6) gives 2. Without a prefix it is 0.
            var offset = text.Length - (Text ?? string.Empty).Length;
            if (offset > 0)
            {
                // Keeps the prefix and its space at normal weight even when FontWeight is bold.
                ft.SetFontWeight(FontWeights.Normal, 0, offset);
            }
            foreach (var s in FormattedTextSettings ?? new FormattedTextSettings[0])
            {
                var start = offset + s.Start;
                // Clamps each range to the end of the text and skips ranges that start at or after
                // it. Example: length 8, offset 2, Start 5, Length 4 gives start 7 and length
                // min(4, 1) = 1.
                var length = Math.Min(s.Length, text.Length - start);
                if (length <= 0)
                {
                    continue;
                }
                ft.SetFontWeight(s.FontWeight, start, length);
                ft.SetFontSize(s.FontSize, start, length);
                ft.SetFontStyle(s.FontStyle, start, length);
                if (s.TextDecoration != null)
                {
                    ft.SetTextDecorations(new TextDecorationCollection { s.TextDecoration }, start, length);
                }
            }
            return ft;
        }

        private FormattedText CreateCaption(double width)
        {
            var ft = Format(_caption, FontWeights.Normal, CaptionFontSize, Brush);
            ft.TextAlignment = TextAlignment.Center;
            if (width > 0)
            {
                ft.MaxTextWidth = width;
            }
            return ft;
        }

        /// <summary>
        /// Точка справа вверху от последнего символа (место знака сноски).
        /// </summary>
        internal Point TextEnd
        {
            get
            {
                var text = FullText;
                if (text.Length == 0)
                {
                    // Empty text has no last character to measure, so the mark point falls back to
                    // the element's corner.
                    return Location;
                }
                // The highlight box of the last character, laid out at Location, gives its
                // top-right corner. NoteElement places the note number there.
                var bounds = CreateText().BuildHighlightGeometry(Location, text.Length - 1, 1).Bounds;
                return new Point(bounds.Right, bounds.Top);
            }
        }

        public override void Draw(DrawingContext dc)
        {
            var ft = CreateText();
            dc.DrawText(ft, Location);
            if (!HasLine)
            {
                return;
            }
            var left = Location.X;
            if (!UnderlinePrefix && _prefix.Length > 0)
            {
                // With UnderlinePrefix off, the rule starts after the prefix and its space.
                // WidthIncludingTrailingWhitespace is used so the trailing space is counted.
                left += Format(_prefix + " ", FontWeights.Normal, FontSize, Brush).WidthIncludingTrailingWhitespace;
            }
            // With a wrap width, the rule spans that width. Otherwise it spans the measured text
            // width.
            var right = Location.X + (Width > 0 ? Width : ft.Width);
            var y = Location.Y + ft.Height + 1;
            dc.DrawLine(LinePen, new Point(left, y), new Point(right, y));
            if (_caption.Length > 0)
            {
                // The caption is wrapped and centred over exactly the rule's span.
                dc.DrawText(CreateCaption(right - left), new Point(left, y + 1));
            }
        }
    }
}
