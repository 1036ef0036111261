/*
 * Encodes a passport number and the time of day of creation into a 12-digit payload for one EAN-13
 * barcode, and decodes such a payload back. GetData writes a type digit, then the six-digit number
 * mirrored as 999999 minus its value, then the seconds since midnight in five digits. Parse reads
 * the same fields by position. Since 999999 - (999999 - n) = n, the same subtraction both encodes
 * and decodes the number.
 */
using System;
using System.Linq;
using System.Text;
using Encoder.Extension;

namespace EAN13Lib.Data
{
    public class BarCode0 : BarCodeBase
    {
	    public const uint PASSPORT_NUM_D = 999999;

        protected string _passportData;
        public string PassportData
        {
            get { return _passportData; }
            // Requires exactly ten characters that parse as a 64-bit integer; GetData later reads
            // the last six as the number.
            set
            {
                Int64 tmp = 0;
                if (!Int64.TryParse(value, out tmp))
                    throw new InvalidOperationException("Поле \"Номер паспорта\" содержит недопустимые символы");
                if (value.Length != 10)
                    throw new InvalidOperationException("Длина поля \"Номер паспорта\" должно быть 10 символов");

                _passportData = value;
            }
        }
        public string PassportNumber { get; internal set; }
        public DateTime CreationDate { get; internal set; }
        public int SecondsOffset { get; private set; }

        public DateType DateType { get; private set; }

        public BarCode0() { }

        public BarCode0(string passportData, DateTime creationDate)
        {
            this.PassportData = passportData;
            this.CreationDate = creationDate;
        }

        public override string GetData()
        {
            var sb = new StringBuilder();

            //Первый символ - тип кода(pd/pi)
			sb.Append('1');

			// Takes digits 4 to 9 of the passport data; for example 123456 is written as 876543.
			var nUnsPassId = PASSPORT_NUM_D - UInt32.Parse(PassportData.Substring(4, 6));
			var passportId = nUnsPassId.ToString();
			passportId = "0".Replicate(6 - passportId.Length) + passportId;

			sb.Append(passportId);

			//оффсет
			var startOfDay = new DateTime(CreationDate.Year, CreationDate.Month, CreationDate.Day);
			// Whole seconds since midnight are at most 86399, so five digits suffice; 01:00:05 is
			// written as 03605.
			var diff = TimeSpan.FromTicks(CreationDate.Ticks - startOfDay.Ticks);
			var secondsCount = ((uint)diff.TotalSeconds).ToString();
			secondsCount = "0".Replicate(5 - secondsCount.Length) + secondsCount;
			sb.Append(secondsCount);

			return sb.ToString();
        }

        public static BarCode0 Parse(String data)
        {
            var barCode0 = new BarCode0();
            // The leading digit selects the DateType; GetData always writes 1, which is PrintDate.
            barCode0.DateType = (DateType)Enum.Parse(typeof(DateType), data[0].ToString());
			var passportNum = (PASSPORT_NUM_D - UInt32.Parse(data.Substring(1, 6))).ToString();
			passportNum = "0".Replicate(6 - passportNum.Length) +  passportNum;
			barCode0.PassportNumber = passportNum;
            barCode0.SecondsOffset = Int32.Parse(data.Substring(7, 5));

            return barCode0;
        }
    }
}
