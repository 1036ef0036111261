/*
 * Kinds of symbols in an encoded stream; the string parser treats RawValueSymbol and
 * DictValueSymbol as mode switches and rejects the others.
 */
namespace Encoder
{
    public enum ElementTypeEnum
    {
        StartTagSymbolDict, StartTagSymbolRaw,
        StopTagSymbolDict, StopTagSymbolRaw,
        StopTagInLineSymbol,
        TagValueSymbol, TagValueFromDictionarySymbol,
        AttributeDictSymbol, AttributeRawSymbol,
        AttValueSymbol, AttValueFromDictionarySymbol,
        RawValueSymbol, DictValueSymbol,
        StartEncodedValueSymbol,
        None
    }
}
