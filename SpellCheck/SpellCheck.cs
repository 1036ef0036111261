/*
 * Declares plain structs of ushort counts and IntPtr pointers, laid out in declaration order, plus
 * a flag enum of spell options.
 */
namespace Quanelin.SpellCheck {
    using System;
    using System.Runtime.InteropServices;

    struct MDRS
    {
        public IntPtr mdr;
        public ushort lid;
        public IntPtr udrExc;
    }

    struct SIB
    {
        public ushort cch;
        public ushort cMdr, cUdr;
        public ushort wSpellState;
        public IntPtr lrgch, lrgMdr, lrgUdr;
    }

    struct SRB
    {
        public ushort ichError, cchError;
        public ushort scrs, csz, cchMac, cch;
        public IntPtr lrgsz, lrgbRating;
        public ushort cbRate;
    }

    [Flags]
    public enum SpellOptions : ushort
    {
        /// <summary>
        /// Each value is a distinct bit, so options combine with |; 8192 is bit 13.
        /// </summary>
        TreatDotsAsDelimiter = 8192,
        IgnoreAllCaps = 2,
        IgnoreMixedDigits = 4,
        IgnoreRomanNumerals = 8
    }

    struct WSC
    {
        public byte
            bIgnore, bHyphenHard, bHyphenSoft, bHyphenNonBreaking,
            bEmDash, bEnDash, bEllipsis;

        /// <summary>
        /// Each array marshals as exactly two inline bytes, so it needs two elements when passed.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
        public byte[]
            rgLineBreak, rgParaBreak;
    }
}
