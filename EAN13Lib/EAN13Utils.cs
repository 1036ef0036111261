/*
 * Renders a certificate's four payloads as EAN-13 images with ZXing and turns scanned digit
 * strings back into a Spravka4Ean13. Get4Codes appends the check digit to each 12-digit payload
 * and renders it through getCodeByteArray. That method checks the digits, sets the size and text
 * options, and returns the encoded image bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZXing;
using System.Drawing.Imaging;
using ZXing.OneD;
using Encoder.Extension;   

namespace EAN13Lib
{
    public class EAN13Utils
    {
        public EAN13Utils()
        {
        }

        public Byte[] GetData(String digits, Int32 imgWidth, Int32 imgHeight, bool showDigits = false)
        {            
            return getCodeByteArray(BarcodeFormat.EAN_13, digits, imgWidth, imgHeight, ImageFormat.Bmp, showDigits);
        }

        public IEnumerable<Data.BarCodeData> Get4Codes(Data.Spravka4Ean13 data, Int32 imgWidth, Int32 imgHeight, bool showDigits = false)
        {
            var list = new List<EAN13Lib.Data.BarCodeData>();

            var barCodeDigits = data.GetData().ToArray();
            foreach (var bdigit in barCodeDigits)
            {
                var digits = bdigit;
                // The check digit is appended here, so BarCodeData.Digits holds the 13-digit form.
                if (digits.Length == 12)
                    digits = OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(digits);
                list.Add(new Data.BarCodeData(GetData(digits, imgWidth, imgHeight, showDigits), digits));
            }

            return list;
        }

        public Data.Spravka4Ean13 Parse(String[] stringItems)
        {
            for (var i = 0; i < stringItems.Length; i++)
            {
                // Pads strings shorter than 13 with leading zeros so the fixed offsets in the
                // payload Parse methods line up; the caller's array is changed in place, and
                // longer strings pass unchanged.
                if (stringItems[i].Length < 13)
					stringItems[i] = "0".Replicate(13 - stringItems[i].Length) + stringItems[i];
            }

            return Data.Spravka4Ean13.Parse(stringItems);
        }

        private byte[] getCodeByteArray(BarcodeFormat format, String data, Int32 imgWidth, Int32 imgHeight, ImageFormat outImageFormat, bool showDigits = false)
        {
            if (data.ToCharArray().Where(a => { return !(char.IsDigit(a)); }).Any())
                throw new InvalidOperationException("Строка содержит символы, отличные от цифр");
            if (data.Length < 12 || data.Length > 13)
                throw new InvalidOperationException("Длина строки должна быть 12 или 13 символов");

            // Without showDigits the image has bars only, with no human-readable digits.
            var pureBarcode = true;
            if (showDigits)
                pureBarcode = false;
            var encodingOptions = new ZXing.Common.EncodingOptions
            {
                Width = imgWidth,
                Height = imgHeight,
                Margin = 0,                
                PureBarcode = pureBarcode                
            };

            var writer = new BarcodeWriter
                       {
                           Format = format,
                           Options = encodingOptions
                       };

            // Twelve digits get the check digit appended; thirteen are written as given.
            if (data.Length == 12)
                data = OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(data);

            // Disposes the image and the stream after copying the bytes, saved in the requested
            // format, which is always BMP when called through GetData.
            using (var img = writer.Write(data))
            using (var ms = new System.IO.MemoryStream())
            {
                img.Save(ms, outImageFormat);
				ms.Position = 0;
                return ms.ToArray();
            }
        }
    }
}
