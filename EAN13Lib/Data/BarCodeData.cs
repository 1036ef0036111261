/*
 * Pairs the rendered barcode image bytes with the digit string they encode.
 */
using System;

namespace EAN13Lib.Data
{
    public class BarCodeData
    {
        public Byte[] BarCode { get; set; }
        public String Digits { get; set; }

        public BarCodeData(Byte[] barCode, String digits)
        {
            this.BarCode = barCode;
            this.Digits = digits;
        }
    }
}
