/*
 * Data holder pairing an element type with a start index and value.
 */
namespace Encoder
{
    public class TextElement
    {
        public int StartIndex { get; set; }
        public ElementTypeEnum ElementType { get; set; }
        public string Value { get; set; }
    }
}
