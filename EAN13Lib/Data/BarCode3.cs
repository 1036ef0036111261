/*
 * Packs a document's attributes into a 12-digit payload and unpacks it. The fields are two digits
 * of department, two of the document-kind code from SpravkaTypeComplex, one recent-passport flag,
 * three for the zero-based day of the year, one for the year's offset from 2014 modulo 10, one
 * section digit, and two digits combining page number and last-page flag. The setters cap
 * department at 99 and section at 9 so each fits its digit count. Parse reads the same offsets, so
 * the field order in GetData and Parse must change together.
 */
using System;
using System.Linq;
using System.Text;
using Encoder.Extension;

namespace EAN13Lib.Data
{
    public class BarCode3 : BarCodeBase
    {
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

        public Boolean IsRecentlyPassport { get; set; }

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
        public SpravkaTypeComplex SpravkaComplex { get; set; }

        public DateTime DocumentDate { get; set; }
        public UInt32 DaysCountInCurrentYear { get; set; }
        public Int32 YearOfDoc { get; internal set; }

        public BarCode3() { }

        public BarCode3(DateTime documentDate, Byte department, Boolean isRecentlyPassport, Byte sectionNumber, Byte pageNumberInSection, Boolean isLastPageInSection, SpravkaTypeComplex spravkaComplex)
        {
            this.DocumentDate = documentDate;
            this.Department = department;
            this.IsRecentlyPassport = isRecentlyPassport;
            this.SectionNumber = sectionNumber;
            this.PageNumberInSection = pageNumberInSection;
            this.IsLastPageInSection = isLastPageInSection;
            this.SpravkaComplex = spravkaComplex;                
        }

        public override string GetData()
        {
            var sb = new StringBuilder();

            var departmentStr = Department.ToString();
            departmentStr = "0".Replicate(2 - departmentStr.Length) + departmentStr;
            sb.Append(departmentStr);

            var complex = SpravkaComplex.GetData();
            var complexStr = complex.ToString();
            complexStr = "0".Replicate(2 - complexStr.Length) + complexStr;
            sb.Append(complexStr);

            string recpasp = IsRecentlyPassport ? "1" : "0";
            sb.Append(recpasp);

            var dtStart = new DateTime(DocumentDate.Year, 1, 1);
            var diff = TimeSpan.FromTicks(DocumentDate.Ticks - dtStart.Ticks);
            // Zero-based: 1 January gives 000 and 31 December gives 364 or 365.
            var daysCount = ((uint)diff.TotalDays).ToString();
            daysCount = "0".Replicate(3 - daysCount.Length) + daysCount;
            sb.Append(daysCount);

            // Only the last digit of the year offset is kept; 2023 gives 9, and Parse has to infer
            // the decade.
            sb.Append(((DocumentDate.Year - Spravka4Ean13.SPRAVKA_START_DATE) % 10).ToString());

            sb.Append(SectionNumber);

            // Pages above the limit are clamped, and the property itself is changed as a side
            // effect.
            if (PageNumberInSection > Spravka4Ean13.MAX_PAGES_IN_SECTION)
                PageNumberInSection = Spravka4Ean13.MAX_PAGES_IN_SECTION;
            // Page p becomes 2(p-1), plus one on the last page: page 3 gives 04, or 05 if it is
            // the last; page 50 as the last page gives 99, the two-digit maximum.
            var pageNumber = (PageNumberInSection - 1) * 2;
            if (IsLastPageInSection)
                pageNumber++;
            if (pageNumber > 99)
                throw new InvalidOperationException(string.Format("Поле \"Номер страницы в разделе\" превышает {0}", 99));

            var pageNumberInSection = pageNumber.ToString();
            pageNumberInSection = "0".Replicate(2 - pageNumberInSection.Length) + pageNumberInSection;
            sb.Append(pageNumberInSection);

            return sb.ToString();
        }

        public static BarCode3 Parse(String data)
        {
            var barCode3 = new BarCode3();
            barCode3.Department = Byte.Parse(data.Substring(0, 2));
            barCode3.SpravkaComplex = SpravkaTypeComplex.Parse(Byte.Parse(data.Substring(2, 2)));
            barCode3.IsRecentlyPassport = Byte.Parse(data.Substring(4, 1)) == 1;
            // The day of year is kept as its own property and is also added to 1 January to
            // rebuild DocumentDate.
            barCode3.DaysCountInCurrentYear = UInt32.Parse(data.Substring(5, 3));
            var yearOfDoc = Int32.Parse(data.Substring(8, 1));
            // Picks the year 2014 + digit + a multiple of ten, the latest such year not past the
            // current year when that year is at least 2014 + digit; with today in 2025, digit 9
            // yields 2023 and digit 1 yields 2025.
            barCode3.DocumentDate = new DateTime(Spravka4Ean13.SPRAVKA_START_DATE + yearOfDoc + (DateTime.Today.Year - Spravka4Ean13.SPRAVKA_START_DATE - yearOfDoc) / 10 * 10, 1, 1).AddDays(barCode3.DaysCountInCurrentYear);
            barCode3.SectionNumber = Byte.Parse(data.Substring(9, 1));
            var pageNumber = Byte.Parse(data.Substring(10, 2));
            barCode3.IsLastPageInSection = false;            
            // Odd codes mark the last page: 05 gives page 3 as the last page, 04 gives page 3 not
            // last.
            if (pageNumber % 2 > 0 || pageNumber == 1)
            {
                barCode3.PageNumberInSection = (byte)((pageNumber- 1) / 2 + 1);
                barCode3.IsLastPageInSection = true;
            }
            else
            {                
                barCode3.PageNumberInSection = (byte)(pageNumber / 2 + 1);                
            }
            return barCode3;
        }
    }
}
