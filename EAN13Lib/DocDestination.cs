/*
 * Values 0 to 2 fit the two low bits of SpravkaTypeComplex's first digit.
 */
namespace EAN13Lib
{
    public enum DocDestination
    {
        MySelft,
        WifeOrHusband,
        Child
    }
}
