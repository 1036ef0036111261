/*
 * Income from selling a house with a plot. It builds on
 * ДоходПолученныйОтПродажиИногоНедвижимогоИмущества, so its constructors also set Собственность to
 * an ИнаяСобственность. It supplies its own category, kind and display text, and keeps the name as
 * an ordinary editable value with a default. It also makes the explanation visible in property
 * grids with a recommended-field footnote.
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
	[XmlRoot("Доход")]
	[Description("Доход, полученный от продажи жилого дома с участком")]
	public sealed class ДоходПолученныйОтПродажиЖилогоДомаСУчастком : ДоходПолученныйОтПродажиИногоНедвижимогоИмущества
	{
		/// <summary>
		/// Свойство "МестонахождениеИмущества".
		/// </summary>
		[DispId(11)]
		[DisplayName("Местонахождение имущества")]
		[XmlElement("МестонахождениеИмущества")]
		[Сноска("Поле, рекомендуемое для заполнения")]
		public override Адрес МестонахождениеИмущества
		{
			get
			{
				// Reads the same dependency property as the base getter, so a value set through
				// either one is shared.
				return (Адрес) GetValue(СвойствоМестонахождениеИмущества);
			}
			set
			{
				SetValue(СвойствоМестонахождениеИмущества, value);
			}
		}

		/// <summary>
		/// Свойство "НаименованиеНедвижимогоИмущества".
		/// </summary>
		[DispId(10)]
		[DisplayName("Наименование недвижимого имущества")]
		public override String НаименованиеНедвижимогоИмущества { get; set; }

		/// <summary>
		/// Свойство "КатегорияДохода".
		/// </summary>
		[Хранение]
		[ReadOnly(true)]
		[Browsable(false)]
		public override String КатегорияДохода
		{
			get
			{
				return String.Format("Доход, полученный от продажи жилого дома с участком");
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public override Inline КатегорияДоходаДляОтображения
		{
			get
			{
				return new Span
				{
					Inlines =
						{
							new Run("Доход, полученный от "),
							new Bold(new Run("продажи жилого дома с участком"))
						}
				};
			}
		}

		/// <summary>
		/// Свойство "Пояснения".
		/// </summary>
		[DispId(3000)]
		[Сноска("Поле, рекомендуемое для заполнения")]
		[Browsable(true)]
		public override String Пояснения
		{
			// Delegates to the base storage; unlike in the house class, the attributes make it
			// browsable.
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
		/// Свойство "ВидИногоДохода".
		/// </summary>
		[Browsable(false)]
		[Код("иной")]
		public override ВидИногоДохода ВидИногоДохода
		{
			get { return БК.ВидИногоДохода.ДоходПолученныйОтПродажиЖилогоДомаСУчастком; }
		}

		/// <summary>
		/// The overriding auto-property has its own backing field, and the base summaries read it
		/// through the virtual call, so this default appears in them. Only this constructor assigns
		/// the default; the filtered constructor leaves the name null.
		/// </summary>
		public ДоходПолученныйОтПродажиЖилогоДомаСУчастком()
		{
			НаименованиеНедвижимогоИмущества = "Жилой дом с участком";
		}

		/// <summary>
		/// Создает <see cref="ДоходПолученныйОтПродажиЖилогоДомаСУчастком"/> с фильтром для свойств объекта.
		/// </summary>
		/// <param name="filter">Тип, свойства которого следует оставить в сериализованном объекте.</param>
		public ДоходПолученныйОтПродажиЖилогоДомаСУчастком(Type filter)
			: base(filter)
		{
		}
	}
}
