/*
 * Turns a last name and a birthday into a 12-digit payload: a seven-digit name hash, then five
 * digits counting whole days since 1 January 1900. Parse recovers the hash and the date but not
 * the name.
 */
using System;
using System.Linq;
using System.Text;
using Encoder.Extension;

namespace EAN13Lib.Data
{
    public class BarCode1 : BarCodeBase
    {
        public const int BIRTHDAY_START = 1900;

        public string LastName { get; set; }
        public DateTime Birthday { get; set; }
        public uint LastNameHash { get; internal set; }

        public BarCode1() { }

        public BarCode1(string lastName, DateTime birthday)
        {
            this.LastName = lastName;
            this.Birthday = birthday;
        }

		public override string GetData() {
			var sb = new StringBuilder();
			sb.Append(getLastNameHash(LastName));

			var dtStart = new DateTime(BIRTHDAY_START, 1, 1);
			var diff = TimeSpan.FromTicks(Birthday.Ticks - dtStart.Ticks);
			// The time of day is dropped; 1 January 2000 gives 36524. Five digits cover dates
			// until about the year 2173, and later dates throw.
			var str = ((uint)diff.TotalDays).ToString();
			if (str.Length > 5) {
				throw new ArgumentException(string.Format("Дата рождения {0} превышает расчетный предел", Birthday));
			}
			sb.Append("0".Replicate(5 - str.Length) + str);

			return sb.ToString();
		}

        public static BarCode1 Parse(String data)
        {
            var barCode1 = new BarCode1();
            barCode1.LastNameHash = UInt32.Parse(data.Substring(0, 7));
            var birthStr = Int32.Parse(data.Substring(7, 5));
            barCode1.Birthday = new DateTime(BIRTHDAY_START, 1, 1).AddDays(birthStr);

            return barCode1;
        }

    }
}
