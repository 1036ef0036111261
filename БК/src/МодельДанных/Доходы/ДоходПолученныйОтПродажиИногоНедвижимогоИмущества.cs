/*
 * Real-estate sale income whose ownership is created as an ИнаяСобственность by both constructors.
 * The explanation is shown with an optional-field footnote. GetProperties raises that footnote to
 * recommended when the ownership kind contains Пояснения.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Доходы
{
	[XmlRoot("Доход")]
	[Description("Доход, полученный от продажи иного недвижимого имущества")]
	public class ДоходПолученныйОтПродажиИногоНедвижимогоИмущества : ДоходПолученныйОтПродажиНедвижимогоИмущества
	{
		/// <summary>
		/// Свойство "Пояснения".
		/// </summary>
		[DispId(3000)]
		[Browsable(true)]
		[Сноска("Поле, необязательное для заполнения")]
		public override string Пояснения
		{
			get
			{
				return base.Пояснения;
			}
			set
			{
				base.Пояснения = value;
			}
		}

		public override IList<PropertyDescriptor> GetProperties(params System.Attribute[] attributes)
		{
			var properties = base.GetProperties(attributes);
			// The cast needs Собственность to still be an ИнаяСобственность, as the constructors
			// set it. The replacement descriptor is appended, so Пояснения moves to the end of the
			// returned list.
			if (((ИнаяСобственность)Собственность).ВидСобственности.Contains("Пояснения"))
			{
				var item = properties.FirstOrDefault(i => i.Name == СвойствоПояснения.Name);
				properties.Remove(item);
				properties.Add(SerializableObject.UpdateDescriptor(item,
					new СноскаAttribute("Поле, рекомендуемое для заполнения")
				));
			}
			return properties;
		}

		/// <summary>
		/// Создает <see cref="ДоходПолученныйОтПродажиИногоНедвижимогоИмущества"/>.
		/// </summary>
		public ДоходПолученныйОтПродажиИногоНедвижимогоИмущества()
		{
			// Set in both constructors because GetProperties casts this value to
			// ИнаяСобственность.
			Собственность = new ИнаяСобственность();
		}

		/// <summary>
		/// Создает <see cref="ДоходПолученныйОтПродажиИногоНедвижимогоИмущества"/> с фильтром для свойств объекта.
		/// </summary>
		/// <param name="filter">Тип, свойства которого следует оставить в сериализованном объекте.</param>
		public ДоходПолученныйОтПродажиИногоНедвижимогоИмущества(System.Type filter)
			: base(filter)
		{
			Собственность = new ИнаяСобственность();
		}
	}
}
