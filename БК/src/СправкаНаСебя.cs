/*
 * A Справка variant serialized under the root element "Справка". Its personal data passes straight
 * through to the base but is kept out of XML output and property browsing, and CreateInstance
 * yields a new instance bound to the same Пакет.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace БК
{
	/// <summary>
	/// Справка
	/// </summary>
	[XmlRoot("Справка")]
	public class СправкаНаСебя : Справка
	{
		public СправкаНаСебя(Пакет package) : base(package)
			{
            
			}

		[XmlIgnore, Browsable(false)]
		public override PersonalInfo ЛичныеДанные
		{
			get { return base.ЛичныеДанные; }
			set { base.ЛичныеДанные = value; }
		}
  
        protected override SerializableObject CreateInstance()
        {
            return new СправкаНаСебя(Пакет);
        }
    }
}
