/*
 * Tests that a page's data survives a round trip through four EAN-13 codes. Get4Codes encodes the
 * data and Parse restores it from the four digit strings. Passport characters are checked when the
 * data object is built.
 */
using System;
using System.Linq;
using EAN13Lib;
using EAN13Lib.Data;
using Xunit;

namespace Tests
{
    public class EAN13Tests
    {
        /// <summary>
        /// Fixes every field except passport and document date, so each test varies only these.
        /// </summary>
        private static Spravka4Ean13 Spravka(string passport, DateTime documentDate)
        {
            var complex = new SpravkaTypeComplex(DocDestination.WifeOrHusband, DocType.Usually, DocScope.InCompany | DocScope.Other);
            return new Spravka4Ean13("Иванов", "Петр", "Сергеевич", new DateTime(1975, 3, 14), 42, complex, true,
                documentDate, passport, 3, 2, new DateTime(2025, 4, 1, 10, 20, 30), true);
        }

        [Fact]
        public void FourCodesParseBackToThePage()
        {
            var utils = new EAN13Utils();
            var documentDate = new DateTime(2025, 4, 1);
            var codes = utils.Get4Codes(Spravka("4509123456", documentDate), 200, 60, true).ToList();

            // Each code has 13 digits, and its image bytes start with BM, the BMP file header.
            Assert.Equal(4, codes.Count);
            Assert.All(codes, c => Assert.Equal(13, c.Digits.Length));
            Assert.All(codes, c => Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(c.BarCode, 0, 2)));

            // The digit strings are passed in the order Get4Codes returned them. The name fields
            // are not asserted.
            var parsed = utils.Parse(codes.Select(c => c.Digits).ToArray());
            Assert.Equal("4509123456", parsed.PassportData);
            Assert.Equal(new DateTime(1975, 3, 14), parsed.Birthday);
            Assert.Equal(42, parsed.Department);
            Assert.Equal(3, parsed.SectionNumber);
            Assert.Equal(2, parsed.PageNumberInSection);
            Assert.True(parsed.IsLastPageInSection);
            Assert.True(parsed.IsRecentlyPassport);
            Assert.Equal(documentDate, parsed.DocumentDate);
            Assert.Equal(new SpravkaTypeComplex(DocDestination.WifeOrHusband, DocType.Usually, DocScope.InCompany | DocScope.Other), parsed.SpravkaComplex);
        }

        [Fact]
        public void FirstPageThatIsNotLastParsesAsNotLast()
        {
            var utils = new EAN13Utils();
            var data = new Spravka4Ean13("Иванов", "Петр", "Сергеевич", new DateTime(1975, 3, 14), 1,
                new SpravkaTypeComplex(), false, new DateTime(2024, 1, 1), "4509123456", 1, 1, DateTime.Now, false);
            // Uses the overload without the last flag and checks that a first page, not last,
            // keeps that flag.
            var parsed = utils.Parse(utils.Get4Codes(data, 200, 60).Select(c => c.Digits).ToArray());
            Assert.Equal(1, parsed.PageNumberInSection);
            Assert.False(parsed.IsLastPageInSection);
            Assert.Equal(new DateTime(2024, 1, 1), parsed.DocumentDate);
        }

        [Fact]
        public void PassportWithLetterIsRefused()
        {
            // A letter where a digit should be is refused by the constructor, before any code is
            // made.
            var ex = Assert.Throws<InvalidOperationException>(() => Spravka("45О9123456", new DateTime(2025, 4, 1)));
            Assert.Equal("Поле \"Номер паспорта\" содержит недопустимые символы", ex.Message);
        }
    }
}
