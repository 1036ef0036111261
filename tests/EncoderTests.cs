/*
 * Tests the decoder state machine. It is fed one character at a time, where marker characters
 * switch between raw text and dictionary codes.
 */
using System;
using System.Collections.Generic;
using Encoder;
using Xunit;

namespace Tests
{
    public class EncoderTests
    {
        private static ParseEncodedStringStateMachine Machine()
        {
            var markers = new Dictionary<char, ElementTypeEnum>
            {
                { '\u0001', ElementTypeEnum.RawValueSymbol },
                { '\u0002', ElementTypeEnum.DictValueSymbol },
                { '\u0003', ElementTypeEnum.StartTagSymbolDict }
            };
            var dictionary = new Dictionary<string, string> { { "a", "<Доход>" }, { "b", "</Доход>" } };
            return new ParseEncodedStringStateMachine(markers, dictionary);
        }

        [Fact]
        public void DecodesRawAndDictionaryFragments()
        {
            var machine = Machine();
            // Trace: 0001 starts raw abc, 0002 a and 0002 b give the two tags, 0001 gives raw xyz,
            // and 0 ends the input.
            foreach (var c in "\u0001abc\u0002a\u0002b\u0001xyz\0")
                machine.Process(c);
            Assert.True(machine.IsCompleted);
            Assert.Equal("abc<Доход></Доход>xyz", machine.Result);
        }

        [Fact]
        public void ValueStartingWithoutMarkerIsRefused()
        {
            var ex = Assert.Throws<InvalidOperationException>(() => Machine().Process('x'));
            // The message gives the code in hex: x is 120, which is 0x78.
            Assert.Contains("ASCII-кодом 78", ex.Message);
        }

        [Fact]
        public void OtherMarkerKindIsRefused()
        {
            // A marker of another kind can't open a value either.
            Assert.Throws<InvalidOperationException>(() => Machine().Process('\u0003'));
        }
    }
}
