/*
 * Specialises real-estate sale income for a residential house. It fixes the category text, the
 * kind and the bold display text, and forces the property name to be empty. Location and
 * explanation pass straight through to the base storage and differ only in their attributes.
 * Because the name is always empty, the base class's summaries take their no-name branch and print
 * no name in parentheses.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Documents;
using System.Xml.Serialization;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Доходы
{
	[Description("Доход, полученный от продажи жилого дома")]
	[XmlRoot("Доход")]
	public class ДоходПолученныйОтПродажиЖилогоДома : ДоходПолученныйОтПродажиНедвижимогоИмущества
	{
		/// <summary>
		/// Свойство "МестонахождениеИмущества".
		/// </summary>
		[DispId(500)]
		[DisplayName("Местонахождение имущества")]
		[XmlElement("МестонахождениеИмущества")]
		[Сноска("Поле, рекомендуемое для заполнения")]
		public override Адрес МестонахождениеИмущества
		{
			// Uses the same dependency-property storage as the base; only the attributes differ,
			// such as DispId 500.
			get
			{
				return base.МестонахождениеИмущества;
			}
			set
			{
				base.МестонахождениеИмущества = value;
			}
		}

		/// <summary>
		/// Свойство "КатегорияДохода".
		/// </summary>
		[Код("категория")]
		[ReadOnly(true)]
		[Browsable(false)]
		public override String КатегорияДохода
		{
			get
			{
				return String.Format("Доход, полученный от продажи жилого дома");
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Свойство "ВидИногоДохода".
		/// </summary>
		[Код("иной")]
		[Browsable(false)]
		public override ВидИногоДохода ВидИногоДохода
		{
			get { return БК.ВидИногоДохода.ДоходПолученныйОтПродажиЖилогоДома; }
		}

		/// <summary>
		/// Свойство "НаименованиеНедвижимогоИмущества".
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		[ReadOnly(true)]
		public override String НаименованиеНедвижимогоИмущества
		{
			// Always empty, so the base НаименованиеИмущества starts with the explanation alone;
			// assigning throws NotSupportedException, and XmlIgnore keeps the property out of XML.
			get
			{
				return String.Empty;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public override Inline КатегорияДоходаДляОтображения
		{
			get
			{
				return new Span
				{
					Inlines =
						{
							new Run("Доход, полученный от "),
							new Bold(new Run("продажи жилого дома"))
						}
				};
			}
		}

		/// <summary>
		/// Свойство "Пояснения".
		/// </summary>
		[DispId(3000)]
		[Browsable(false)]
		public override String Пояснения
		{
			// Delegates to the base dependency property and stays hidden from property grids, as
			// in the base.
			get
			{
				return base.Пояснения;
			}
			set
			{
				base.Пояснения = value;
			}
		}

		/// <summary>
		/// Создает <see cref="ДоходПолученныйОтПродажиЖилогоДома"/>.
		/// </summary>
		public ДоходПолученныйОтПродажиЖилогоДома()
		{
		}

		/// <summary>
		/// Создает <see cref="ДоходПолученныйОтПродажиЖилогоДома"/> с фильтром для свойств объекта.
		/// </summary>
		/// <param name="filter">Тип, свойства которого следует оставить в сериализованном объекте.</param>
		public ДоходПолученныйОтПродажиЖилогоДома(Type filter)
			: base(filter)
		{
		}
	}
}
