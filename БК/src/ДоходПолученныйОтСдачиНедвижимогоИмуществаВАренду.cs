/*
 * Models rental income from real estate as a dependency object that adds a name, a location
 * address and an area to the inherited rental-income data. Location and area are stored as WPF
 * dependency properties, and the name is a plain auto-property. Read-only text properties combine
 * these values into a one-line name, a print line and a formatted TextBlock for display.
 * ПлощадьДляПечати and МестонахождениеИмуществаДляПечати supply the formatted pieces for those
 * properties. Validate runs the inherited checks and then the address's own checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;
using РезультатПроверки = System.ObjectModel.DataProcessing.Tuple<System.ObjectModel.DataProcessing.DataErrorInfoState, string, string, object>;

namespace БК
{
	/// <summary>
	/// Доход, полученный от сдачи иного недвижимого имущества в аренду.
	/// </summary>
	[XmlRoot("Доход")]
	[Description("Доход, полученный от сдачи иного недвижимого имущества в аренду")]
	public class ДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду : ДоходПолученныйОтСдачиИмуществаВАренду, IImpМестонахождениеИмущества
	{
		/// <summary>
		/// Свойство Место нахождения имущества.
		/// </summary>
		public static readonly DependencyProperty СвойствоМестонахождениеИмущества = DependencyProperty.Register("МестонахождениеИмущества", typeof(Адрес), typeof(ДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Свойство Площадь.
		/// </summary>
		private static DependencyProperty СвойствоПлощадь = DependencyProperty.Register("Площадь", typeof(decimal?), typeof(ДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду), new PropertyMetadata(null));


		/// <summary>
		/// Конструктор.
		/// </summary>
		public ДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду()
		{ }

		/// <summary>
		/// Constuctor.
		/// </summary>
		/// <param name="filter">Filter.</param>
		public ДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду(Type filter)
			: base(filter)
		{ }


		/// <summary>
		/// Наименование недвижимого имущества.
		/// </summary>
		[System.Runtime.InteropServices.DispId(0)]
		[DisplayName("Наименование недвижимого имущества")]
		public virtual string НаименованиеНедвижимогоИмущества { get; set; }

		/// <summary>
		/// Площадь.
		/// </summary>
		[DisplayName("Площадь (кв.м)")]
		[XmlElement("Площадь")]
		[Код("площадь")]
		[Печать(false)]
		[Сноска("Поле, рекомендуемое для заполнения")]
		[System.Runtime.InteropServices.DispId(11)]
		public decimal? Площадь
		{
			// When the dependency property is unset, it returns its registered default null, so
			// the cast gives a decimal? with no value.
			get { return (decimal?)GetValue(СвойствоПлощадь); }
			set { SetValue(СвойствоПлощадь, value); }
		}

		/// <summary>
		/// Место нахождения имущества.
		/// </summary>
		[DisplayName("Местонахождение имущества")]
		[XmlElement("МестонахождениеИмущества")]
        [Сноска("Поле, рекомендуемое для заполнения")]
		[System.Runtime.InteropServices.DispId(10)]
		public Адрес МестонахождениеИмущества
		{
			// Returns null until an address is assigned, and Validate skips the address checks
			// while it is null.
			get { return (Адрес)GetValue(СвойствоМестонахождениеИмущества); }
			set { SetValue(СвойствоМестонахождениеИмущества, value); }
		}


		/// <summary>
		/// Наименование имущества.
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		public override string НаименованиеИмущества
		{
			get
			{
				// Only non-empty parts are joined with ", ", so missing pieces leave no stray
				// separators. For example, name "Склад", an address with empty text and Площадь
				// 45.67 give "Склад, 45.7 кв.м.", with the decimal separator taken from the
				// current culture.
				return String.Join(", ", 
                    new[] 
                    { 
                        НаименованиеНедвижимогоИмущества,
                        МестонахождениеИмуществаДляПечати,
                        ПлощадьДляПечати }
                        .Where(i => !String.IsNullOrEmpty(i))
                        .ToArray());
			}
			// The name is always derived from the other fields, so any assignment throws
			// NotSupportedException.
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Категория дохода.
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		[Код("категория")]
		public override string КатегорияДохода
		{
			get { return String.Format("Доход, полученный от сдачи недвижимого имущества в аренду"); }
			set { throw new NotSupportedException(); }
		}

		[Browsable(false)]
		[ReadOnly(true)]
		[Код("иной")]
		public override ВидИногоДохода ВидИногоДохода
		{
			// The kind of other income is fixed for this class and has no setter.
			get { return ВидИногоДохода.ДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду; }
		}

		/// <summary>
		/// Наименование недвижимого имущества.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public virtual Inline НаименованиеНедвижимогоИмуществаДляОтображения
		{
			get
			{
				// Creates a new Run on each call because a WPF inline can have only one parent,
				// and the caller adds it into its own TextBlock.
				return new Run(НаименованиеНедвижимогоИмущества);
			}
		}

		/// <summary>
		/// Категория дохода.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public override Inline КатегорияДоходаДляОтображения
		{
			get
			{
				// Only the second half of the category text is bold, and the span is built anew on
				// each read for the same single-parent reason.
				return new Span { Inlines = { new Run("Доход, полученный от "), new Bold(new Run("сдачи недвижимого имущества в аренду")) } };
			}
		}
		/// <summary>
		/// СведенияОДоходеБезАдреса.
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		[Печать]
		public virtual string СведенияОДоходеБезАдреса
		{
			// Produces "category (name), Собственность: ...", taking the ownership text from the
			// static Собственность.ToString. The `as` cast passes null when Собственность does not
			// implement ИнтерфейсСобственность.
			get { return String.Format("{0} ({1}), {2}", КатегорияДохода, НаименованиеНедвижимогоИмущества, "Собственность: " + МодельДанных.Имущество.Собственность.ToString(Собственность as ИнтерфейсСобственность)); }
			// This is read-only derived text, so assignment throws.
			set { throw new NotSupportedException(); }
		}


		/// <summary>
		/// СведениеОДоходеДляОтображения.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public override TextBlock СведениеОДоходеДляОтображения
		{
			get
			{
				// Each read builds a new TextBlock, so every caller gets its own element tree.
				var textBlock = new TextBlock();
				// The two branches differ only in whether " (name)" follows the category, and they
				// append the trailing details the same way.
				if (string.IsNullOrEmpty(НаименованиеНедвижимогоИмущества))
				{
					textBlock.Inlines.Add(КатегорияДоходаДляОтображения);
					// When location, ownership and area are all empty, the block holds only the
					// category.
					if (string.IsNullOrEmpty(СобственностьДляПечати) && string.IsNullOrEmpty(МестонахождениеИмуществаДляПечати) && !Площадь.HasValue)
					{ }
					else
					{
						// Details follow in a fixed order of location, ownership and area, each
						// preceded by its own ", " run.
						if (!string.IsNullOrEmpty(МестонахождениеИмуществаДляПечати))
						{
							textBlock.Inlines.Add(new Run(", "));
							// The string overload of InlineCollection.Add wraps the text in a Run.
							textBlock.Inlines.Add(МестонахождениеИмуществаДляПечати);
						}
						if (!string.IsNullOrEmpty(СобственностьДляПечати))
						{
							textBlock.Inlines.Add(new Run(", "));
							textBlock.Inlines.Add(СобственностьДляПечати);
						}
						if (Площадь.HasValue)
						{
							textBlock.Inlines.Add(new Run(", "));
							textBlock.Inlines.Add(ПлощадьДляПечати);
						}
					}
				}
				else
				{
					textBlock.Inlines.Add(КатегорияДоходаДляОтображения);
					// The name inline sits between literal parenthesis runs.
					textBlock.Inlines.Add(new Run(" ("));
					textBlock.Inlines.Add(НаименованиеНедвижимогоИмуществаДляОтображения);
					textBlock.Inlines.Add(new Run(")"));
					if (string.IsNullOrEmpty(СобственностьДляПечати) && string.IsNullOrEmpty(МестонахождениеИмуществаДляПечати) && !Площадь.HasValue)
					{ }
					else
					{
						if (!string.IsNullOrEmpty(МестонахождениеИмуществаДляПечати))
						{
							textBlock.Inlines.Add(new Run(", "));
							textBlock.Inlines.Add(МестонахождениеИмуществаДляПечати);
						}
						if (!string.IsNullOrEmpty(СобственностьДляПечати))
						{
							textBlock.Inlines.Add(new Run(", "));
							textBlock.Inlines.Add(СобственностьДляПечати);
						}
						if (Площадь.HasValue)
						{
							textBlock.Inlines.Add(new Run(", "));
							textBlock.Inlines.Add(ПлощадьДляПечати);
						}
					}
				}
				return textBlock;
			}
		}

		/// <summary>
		/// Площадь для печати.
		/// </summary>
		protected string ПлощадьДляПечати
		{
			get
			{
				// The "0.0" format rounds to one decimal, so 45.67 becomes "45.7 кв.м." and 30
				// becomes "30.0 кв.м.". No value gives an empty string, so the joins and emptiness
				// checks drop it.
				return !Площадь.HasValue ? string.Empty : string.Format("{0:0.0} кв.м.", Площадь);
			}
		}

		/// <summary>
		/// Место нахождения имущества для печати.
		/// </summary>
		protected string МестонахождениеИмуществаДляПечати
		{
			get
			{
				// Formatting is delegated to the static Адрес.ToString, which receives the address
				// even when it is null.
				return Адрес.ToString(МестонахождениеИмущества);
			}
		}

		/// <summary>
		/// Проверка, включая проверку места нахождения имущества.
		/// </summary>
		/// <param name="context">Контекст проверки.</param>
		/// <returns>Результаты проверки.</returns>
		public override РезультатПроверки[] Validate(Context<IDataErrorInfoProvider, РезультатПроверки[]> context = null)
		{
			var results = new List<РезультатПроверки>();
			// Inherited results are added first, so they stay ahead of the address results.
			results.AddRange(base.Validate(context));
			if (МестонахождениеИмущества != null)
			{
				// The nested address check receives the same context.
				results.AddRange(МестонахождениеИмущества.Validate(context));
			}
			// Returns the combined results as an array.
			return results.ToArray();
		}
	}
}
