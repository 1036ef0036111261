/*
 * Defines the apartment kind of real estate, whose kind, names and property kind are fixed so
 * writes throw, and a descriptor filter for real estate. Квартира makes the display TextBlock wrap
 * and hides explanatory notes from the grid and XML while still storing them through the base. Its
 * static ToString turns a room count into a label.
 */
using System.ComponentModel;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Имущество
{
	/// <summary>
	/// Квартира
	/// </summary>
	[Description("Квартира")]
	class Квартира : НедвижимоеИмущество
	{
		/// <summary>
		/// Вид недвижимого имущества
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		public override ВидНедвижимогоИмущества ВидНедвижимогоИмущества
		{
			get { return ВидНедвижимогоИмущества.Квартира; }
			// The kind is fixed for this class, so a write throws NotSupportedException.
			set { throw new System.NotSupportedException(); }
		}

		/// <summary>
		/// Наименование недвижимого имущества
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		public override string НаименованиеНедвижимогоИмущества
		{
			get { return "Квартира"; }
			set { throw new System.NotSupportedException(); }
		}

		[ReadOnly(true)]
		[Browsable(false)]
		[Хранение(false)]
		public override string НаименованиеИмущества
		{
			// The name comes from the base getter; only writes are blocked here.
			get { return base.НаименованиеИмущества; }
			set { throw new System.NotSupportedException(); }
		}

		[Browsable(false)]
		public override ВидИмущества ВидИмущества { get { return ВидИмущества.Квартира; } }

		[XmlIgnore]
		[Browsable(false)]
		public override TextBlock НаименованиеНедвижимогоИмуществаДляОтображения
		{
			get
			{
				// Reuses the base TextBlock and only switches on wrapping.
				var txt = base.НаименованиеНедвижимогоИмуществаДляОтображения;
				txt.TextWrapping = TextWrapping.Wrap;
				return txt;
			}
		}

		/// <summary>
		/// Примечания
		/// </summary>
		[DispId(30000)]
		[Browsable(false)]
		[XmlIgnore]
		public override string Пояснения { get { return base.Пояснения; } set { base.Пояснения = value; } }

		public static string ToString(uint? number)
		{
			// Null and zero both mean no room count; 1 to 9 have their own wording, and 10 or more
			// give "Многокомнатная квартира".
			if (!number.HasValue || number == 0)
				return "(Не указано число комнат)";

			switch (number.Value)
			{
				case 1: return "Однокомнатная квартира";
				case 2: return "2-х комнатная квартира";
				case 3: return "3-х комнатная квартира";
				case 4: return "4-х комнатная квартира";
				case 5: return "5-ти комнатная квартира";
				case 6: return "6-ти комнатная квартира";
				case 7: return "7-ми комнатная квартира";
				case 8: return "8-ми комнатная квартира";
				case 9: return "9-ти комнатная квартира";
				default: return "Многокомнатная квартира";
			}
		}
	}

	class ФильтрСвойствНедвижимогоИмущества : IDecriptorFilter
	{
		public System.Collections.Generic.IList<PropertyDescriptor> GetProperties(
			System.Collections.Generic.IList<PropertyDescriptor> source, System.Attribute[] attributes, object component)
		{
			// Removes the vehicle kind descriptor if present, then sets a footnote on each
			// remaining descriptor: the optional-field note for Пояснения, empty text for the
			// rest. The same list is changed and returned.
			var type = source.FirstOrDefault(i => i.Name == "ВидТранспортногоСредства");
			if (type != null)
				source.Remove(type);

			for (int i = 0; i < source.Count; i++)
			{
				if (source[i].Name == "Пояснения")
					SerializableObject.UpdateСноскаName(source, source[i].Name, "Поле, необязательное для заполнения");
				else
					SerializableObject.UpdateСноскаName(source, source[i].Name, string.Empty);
			}
			return source;
		}
	}

}
