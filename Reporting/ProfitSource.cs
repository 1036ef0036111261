/*
 * Holds one section 1 income source: its name, optional short name, amount and principal flag. The
 * constructor sets only the name, amount and flag, leaving Address and ShortName null.
 */
using System;

namespace ZendaRen.SpravkaBK.Reporting
{
    [Serializable]
    public class ProfitSource
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public double Value { get; set; }
        public bool IsPrincipalSource { get; set; }
        public string ShortName { get; set; }
        

        public ProfitSource(string name, double value, bool isPrincipalSource)
        {
            Name = name;
            Value = value;
            IsPrincipalSource = isPrincipalSource;
        }
    }
}
