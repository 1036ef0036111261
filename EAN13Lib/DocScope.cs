/*
 * The flags sum to at most 7, one decimal digit in SpravkaTypeComplex.
 */
using System;

namespace EAN13Lib
{
    [Flags]
    public enum DocScope
    {
        None = 0,
        InCompany = 1,
        Candidate = 2,
        Other = 4
    }
}
