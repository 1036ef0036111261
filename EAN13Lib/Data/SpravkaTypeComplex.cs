/*
 * Encodes the destination, type and scope of a document as a two-digit number for BarCode3, and
 * decodes it again.
 */
using System;
using Encoder.Extension;

namespace EAN13Lib.Data 
{
    public class SpravkaTypeComplex
    {
        public DocDestination DocDestination { get; set; }
        public DocType DocType { get; set; }
        public DocScope DocScope { get; set; }

        public SpravkaTypeComplex() { }

        public SpravkaTypeComplex(DocDestination docDestination, DocType docType, DocScope docScope)
        {
            this.DocDestination = docDestination;
            this.DocType = docType;
            this.DocScope = docScope;
        }

        /// <summary>
        /// The first digit holds destination in bits 0-1 and type in bit 2, at most 6; the second
        /// digit is the scope flags, at most 7. Child, Usually and InCompany|Candidate give 2|4=6
        /// and 3, so 63; a zero first digit yields a one-digit value such as 1.
        /// </summary>
        internal Byte GetData()
        {            
            var docDestAndType = (Int32)DocDestination;
            var docTypeBits = (Int32)DocType;
            docTypeBits <<= 2;
            docDestAndType |= docTypeBits;
            var resultStr = string.Format(
                "{0}{1}",
                docDestAndType.ToString(),
                ((Int32)DocScope).ToString());
            return Byte.Parse(resultStr);
        }

        internal static SpravkaTypeComplex Parse(Byte data)
        {
            var spravkaComplex = new SpravkaTypeComplex();

            // Restores the leading zero that GetData can drop, so both digits can be read by
            // position.
            var complexStr = data.ToString();
            complexStr = "0".Replicate(2 - complexStr.Length) + complexStr;

            Byte docDestAndType = Byte.Parse(complexStr[0].ToString());
            // 63 decodes as 6&3=2, Child, and (6&4)>>2=1, Usually.
            spravkaComplex.DocDestination = (DocDestination)(docDestAndType & 0b00000011);
            spravkaComplex.DocType = (DocType)((docDestAndType & 0b00000100) >> 2);

            Byte docScopeNumber = Byte.Parse(complexStr[1].ToString());
            // Each scope bit is tested separately; bit 3 of a digit 8 or 9 is ignored.
            spravkaComplex.DocScope = DocScope.None;
            if ((docScopeNumber & 0b00000001) > 0) // 1
                spravkaComplex.DocScope |= DocScope.InCompany;
            if ((docScopeNumber & 0b00000010) > 0)
                spravkaComplex.DocScope |= DocScope.Candidate;
            if ((docScopeNumber & 0b00000100) > 0)
                spravkaComplex.DocScope |= DocScope.Other;

            return spravkaComplex;
        }

        public override bool Equals(object obj)
        {
            var right = obj as SpravkaTypeComplex;
            if (right == null)
                return false;

            return right.DocDestination == this.DocDestination &&
                right.DocScope == this.DocScope &&
                right.DocType == this.DocType;
        }
    }
}
