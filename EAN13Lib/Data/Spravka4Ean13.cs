/*
 * Holds one certificate's data, splits it across four EAN-13 payloads built by BarCode0 to
 * BarCode3, and reassembles what can be recovered from them. The constructor validates names,
 * birthday and passport data, then builds the four payload objects once. GetData therefore
 * reflects the constructor arguments, not later property changes. Parse maps the four decoded
 * payloads back: names return only as hashes, and passport data is rejoined from the series in
 * payload 2 and the number in payload 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EAN13Lib.Data
{
    public class Spravka4Ean13
    {
        /// <summary>
        /// Base year for BarCode3's one-digit year offset.
        /// </summary>
        public const int SPRAVKA_START_DATE = 2014;

        /// <summary>
        /// Keeps the page code within two digits: (50-1)*2+1 = 99.
        /// </summary>
        public const int MAX_PAGES_IN_SECTION = 50;

        public String LastName { get; set; }
        public UInt32 LastNameHash { get; internal set; }
        public String FirstName { get; set; }
        public String SecondName { get; set; }
        public UInt32 MiddleNameHash { get; internal set; }
        public DateTime Birthday { get; set; }

        private Byte _department;
        public Byte Department
        {
            get { return _department; }
            set
            {
                if (value > 99)
                    throw new InvalidOperationException("Поле \"Ведомство\" превышает 2 символа");
                _department = value;
            }
        }

        public SpravkaTypeComplex SpravkaComplex { get; set; }
        public Boolean IsRecentlyPassport { get; set; }
        /// <summary>
        /// BarCode3 encodes this as the day of year plus the last digit of the year's offset from
        /// 2014.
        /// </summary>
        public DateTime DocumentDate { get; set; }

        private String _passportData;
        public String PassportData { get
				{
				return _passportData;
			}

			set {
				// Must be exactly ten decimal digits; Parse passes its rejoined value through this
				// same check.
				if (string.IsNullOrEmpty(value)) {
					throw new InvalidOperationException("В серии и номере паспорта должно быть 10 цифр");
				}
				if (value.Length != 10) {
					throw new InvalidOperationException("Длина поля \"Номер паспорта\" должно быть 10 символов");
				}
				if (value.ToCharArray().Where(a => { return !char.IsDigit(a); }).Any()) {
					throw new InvalidOperationException("Поле \"Номер паспорта\" содержит недопустимые символы");
				}
				_passportData = value;
			}
		}

        private Byte _sectionNumber;
        public Byte SectionNumber
        {
            get { return _sectionNumber; }
            set
            {
                if (value > 9)
                    throw new InvalidOperationException("Поле \"Номер раздела\" превышает 1 символ");

                _sectionNumber = value;
            }
        }

        private Byte _pageNumberInSection;
        public Byte PageNumberInSection
        {
            get { return _pageNumberInSection; }
            set
            {
                _pageNumberInSection = value;
            }
        }

        public Boolean IsLastPageInSection { get; set; }

        /// <summary>
        /// Feeds only the seconds-of-day field of BarCode0.
        /// </summary>
        public DateTime CreationDate { get; private set; }

        private BarCode0 _barCode0;
        private BarCode1 _barCode1;
        private BarCode2 _barCode2;
        private BarCode3 _barCode3;

        /// <summary>
        /// Used only by Parse, which fills the properties itself.
        /// </summary>
        private Spravka4Ean13() { }

        public Spravka4Ean13(String lastName, String firstName, String secondName, DateTime birthday, Byte department, SpravkaTypeComplex spravkaComplex, Boolean isRecentlyPassport, DateTime documentDate, String passportData, Byte sectionNumber, Byte pageNumberInSection, DateTime creationDate, Boolean isLastPageInSection)
        {
            // Null or empty names throw before any property is assigned.
            if (string.IsNullOrEmpty(lastName))
                throw new ArgumentException("Параметр \"Фамилия\" должен быть заполнен");

            if (string.IsNullOrEmpty(firstName))
                throw new ArgumentException("Параметр \"Имя\" должен быть заполнен");

            if (string.IsNullOrEmpty(secondName))
                throw new ArgumentException("Параметр \"Отчество\" должен быть заполнен");

            this.LastName = lastName;
            this.FirstName = firstName;
            this.SecondName = secondName;
            this.Birthday = birthday;
            this.Department = department;
            this.SpravkaComplex = spravkaComplex;
            this.IsRecentlyPassport = isRecentlyPassport;
            this.DocumentDate = documentDate;
            this.PassportData = passportData;
            this.SectionNumber = sectionNumber;
            this.PageNumberInSection = pageNumberInSection;
            this.CreationDate = creationDate;
            this.IsLastPageInSection = isLastPageInSection;

            // BarCode1 counts days from 1 January 1900, so earlier birthdays are rejected here.
            var d = new DateTime(BarCode1.BIRTHDAY_START, 1, 1);
            if (this.Birthday < d)
                throw new ArgumentException(string.Format("Дата рождения не может быть меньше чем {0}", d));
            
            // The payloads are built from the validated properties; PassportData feeds both
            // BarCode0 and BarCode2.
            this._barCode0 = new BarCode0(PassportData, CreationDate);
            this._barCode1 = new BarCode1(LastName, Birthday);
            this._barCode2 = new BarCode2(PassportData, FirstName, SecondName);
            this._barCode3 = new BarCode3(DocumentDate, Department, IsRecentlyPassport, SectionNumber, PageNumberInSection, IsLastPageInSection, this.SpravkaComplex);
        }

        internal IEnumerable<String> GetData()
        {
            // Parse reads the decoded strings by the same index, so this order must match datas[0]
            // to datas[3].
            return new List<String>     //4 штрихкода. Цифры
            {
                this._barCode0.GetData(),
                this._barCode1.GetData(),
                this._barCode2.GetData(),
                this._barCode3.GetData(),
            };
        }

        private static object __parseLocker = new object();
        /// <summary>
        /// Expects at least four strings, each long enough for the fixed offsets in the BarCode0 to
        /// BarCode3 Parse methods; EAN13Utils.Parse pads them to 13 first. Names, CreationDate and
        /// SecondsOffset are not restored, and BarCode0's DateType is read but not kept.
        /// </summary>
        internal static Spravka4Ean13 Parse(String[] datas)
        {
            lock (__parseLocker)
            {
                var res = new Spravka4Ean13();

                var b0 = BarCode0.Parse(datas[0]);
                var b1 = BarCode1.Parse(datas[1]);
                var b2 = BarCode2.Parse(datas[2]);
                var b3 = BarCode3.Parse(datas[3]);

                res.LastNameHash = b1.LastNameHash;
                res.MiddleNameHash = b2.MiddleNameHash;

                res.Department = b3.Department;
                res.Birthday = b1.Birthday;

                // The series from payload 2 and the number from payload 0 rebuild the ten digits;
                // 5489 and 876543 give 4510123456.
                res.PassportData = string.Format("{0}{1}", b2.PassportSeries, b0.PassportNumber);

                res.SpravkaComplex = b3.SpravkaComplex;
                res.IsRecentlyPassport = b3.IsRecentlyPassport;
                res.DocumentDate = b3.DocumentDate;
                res.SectionNumber = b3.SectionNumber;
                res.PageNumberInSection = b3.PageNumberInSection;
                res.IsLastPageInSection = b3.IsLastPageInSection;

                return res;                
            }
        }

        /// <summary>
        /// Compares every field, including the hashes and CreationDate; a constructed instance
        /// never sets the hashes, and a parsed one never sets the names or CreationDate.
        /// </summary>
        public override bool Equals(object obj)
        {
            var right = obj as Spravka4Ean13;
            if (right == null)
                return false;

            return Birthday == right.Birthday &&
                CreationDate == right.CreationDate &&
                Department == right.Department &&
                DocumentDate == right.DocumentDate &&
                FirstName == right.FirstName &&
                IsLastPageInSection == right.IsLastPageInSection &&
                IsRecentlyPassport == right.IsRecentlyPassport &&
                LastName == right.LastName &&
                LastNameHash == right.LastNameHash &&
                MiddleNameHash == right.MiddleNameHash &&
                PageNumberInSection == right.PageNumberInSection &&
                PassportData == right.PassportData &&
                SecondName == right.SecondName &&
                SectionNumber == right.SectionNumber &&
                SpravkaComplex.Equals(right.SpravkaComplex);
        }
    }
}
