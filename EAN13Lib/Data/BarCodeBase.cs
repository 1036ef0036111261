/*
 * Base for the four payload builders, with GetData as the shared contract and fixed-width numeric
 * name hashes. A hash is BKDRHash of the string reduced modulo 10^len and padded to len digits:
 * seven digits for last names, eight for first plus second names. For example, a raw hash of
 * 123456789 with len 7 gives 3456789.
 */
using System;
using Common;
using Encoder.Extension;

namespace EAN13Lib.Data
{
    public abstract class BarCodeBase
    {
        public abstract String GetData();

		protected string getLastNameHash(string str) {
			return GetLastNameHash(str);
		}

		protected string getHashMiddleNameHash(string str) {
			return GetHashMiddleNameHash(str);
		}

        public static String GetLastNameHash(String str)
        {
            return getHash(str, 7);
        }

        public static String GetHashMiddleNameHash(String str)
        {
            return getHash(str, 8);
        }

        private static object __locker = new object();

        private static String getHash(String str, byte len)
        {
            lock (__locker)
            {
                uint MAX = (uint)Math.Pow(10, len);
                var inthash = HashMethods.BKDRHash(str, (uint)str.Length);

				var lnh = (inthash % MAX).ToString();
				var result = "0".Replicate(len-lnh.Length) + lnh;
                return result;
            }
        }
    }
}
