/*
 * Gives the meaning of BarCode0's leading digit; its GetData always writes 1, PrintDate.
 */
namespace EAN13Lib.Data
{
    public enum DateType
    {
        PacketDate=0,
        PrintDate=1

    }
}
