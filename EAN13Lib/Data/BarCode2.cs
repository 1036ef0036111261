/*
 * Builds a 12-digit payload from the passport series and the first and second names: four digits
 * of 9999 minus the series, then an eight-digit hash of the two names joined without a separator.
 * Parse undoes the series mirroring, so it restores the series itself, but for the names it can
 * only return the hash.
 */
using System;
using System.Linq;
using System.Text;
using Encoder.Extension;

namespace EAN13Lib.Data
{
    public class BarCode2 : BarCodeBase
    {
	    public const uint PASSPORT_SERIES_D = 9999;

        protected string _passportData;
        public string PassportData
        {
            get { return _passportData; }
            set
            {
                Int64 tmp = 0;
                // Same rule as in BarCode0: ten characters that parse as a 64-bit integer; the
                // first four are the series.
                if (!Int64.TryParse(value, out tmp))
                    throw new InvalidOperationException("Поле \"Номер паспорта\" содержит недопустимые символы");
                if (value.Length != 10)
                    throw new InvalidOperationException("Длина поля \"Номер паспорта\" должно быть 10 символов");

                _passportData = value;
            }
        }
        public string PassportSeries { get; set; }
        public string FirstName { get; set; }
        public string SecondName { get; set; }
        public uint MiddleNameHash { get; set; }

        public BarCode2() { }

        public BarCode2(string passportData, string firstName, string secondName)
        {
            this.PassportData = passportData;
            this.FirstName = firstName;
            this.SecondName = secondName;
        }

        public override string GetData()
        {
            var sb = new StringBuilder();

			// Series 4510 is written as 5489; the subtraction is its own inverse, which Parse
			// relies on.
			uint som = PASSPORT_SERIES_D - UInt32.Parse(PassportData.Substring(0, 4));
			var s = som.ToString();
			s = "0".Replicate(4 - s.Length) + s;
			sb.Append(s);

            sb.Append(getHashMiddleNameHash(string.Format("{0}{1}", FirstName, SecondName)));


            return sb.ToString();
        }

        public static BarCode2 Parse(String data)
        {
            var barCode2 = new BarCode2();
			var som = PASSPORT_SERIES_D - UInt32.Parse(data.Substring(0, 4));
			var s = som.ToString();
			s = "0".Replicate(4 - s.Length) + s;
			barCode2.PassportSeries = s;
            barCode2.MiddleNameHash = UInt32.Parse(data.Substring(4, 8));

            return barCode2;
        }
    }
}
