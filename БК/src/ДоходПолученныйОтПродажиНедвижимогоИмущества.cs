/*
 * Models income from selling real estate. It holds the property's name, location, area and an
 * explanation, and builds text from them for print and for on-screen display. Location, area and
 * explanation are stored in WPF dependency properties, while the name is a plain auto-property.
 * The ...ДляПечати helpers format location and area, and the summary properties join these with
 * the category text and the base class's ownership text. Validate checks the area, then adds the
 * base class's results and the address's own results. Subclasses override the name, location,
 * category and explanation to produce their own wording.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;
using System.Windows;

namespace БК
{
	using System.ObjectModel.DataProcessing;

	/// <summary>
	/// Serialized with the XML root element Доход, the same root that the subclasses in this
	/// document declare.
	/// </summary>
	[Description("Доход, полученный от продажи иного недвижимого имущества")]
	[XmlRoot("Доход")]
	public class ДоходПолученныйОтПродажиНедвижимогоИмущества : ДоходПолученныйОтПродажиИмущества,
		IImpМестонахождениеИмущества
	{
		/// <summary>
		/// Backing store for МестонахождениеИмущества, with a null default, so a new object has no
		/// address until one is set.
		/// </summary>
		public static readonly DependencyProperty СвойствоМестонахождениеИмущества =
			DependencyProperty.Register("МестонахождениеИмущества", typeof(Адрес),
			typeof(ДоходПолученныйОтПродажиНедвижимогоИмущества), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Свойство "НаименованиеНедвижимогоИмущества".
		/// </summary>
		[DispId(10)]
		[DisplayName("Наименование недвижимого имущества")]
		public virtual String НаименованиеНедвижимогоИмущества { get; set; }

		/// <summary>
		/// Свойство "МестонахождениеИмущества".
		/// </summary>
		[DispId(11)]
		[DisplayName("Местонахождение имущества")]
		[XmlElement("МестонахождениеИмущества")]
		[Сноска("Поле, рекомендуемое для заполнения")]
		public virtual Адрес МестонахождениеИмущества
		{
			get
			{
				return (Адрес) GetValue(СвойствоМестонахождениеИмущества);
			}
			set
			{
				SetValue(СвойствоМестонахождениеИмущества, value);
			}
		}

		/// <summary>
		/// Свойство "Площадь".
		/// </summary>
		[DispId(12)]
		[DisplayName("Площадь (кв.м)")]
		[Сноска("Поле, рекомендуемое для заполнения")]
		[XmlElement("Площадь")]
		[Печать(false)]
		public virtual Decimal? Площадь
		{
			get
			{
				return (Decimal?) GetValue(СвойствоПлощадь);
			}
			set
			{
				SetValue(СвойствоПлощадь, value);
			}
		}

		/// <summary>
		/// Registered with a null default, so Площадь is empty until assigned; Validate reads this
		/// store directly rather than going through the virtual property.
		/// </summary>
		[Сноска("Поле, рекомендуемое для заполнения")]
		static DependencyProperty СвойствоПлощадь =
			DependencyProperty.Register("Площадь", typeof(Decimal?), typeof(ДоходПолученныйОтПродажиНедвижимогоИмущества),
			new PropertyMetadata(null));

		/// <summary>
		/// Свойство "НаименованиеИмущества".
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		[ReadOnly(true)]
		public override String НаименованиеИмущества
		{
			// Joins three parts with ", " and drops any that are empty: the name followed by the
			// explanation, the printed location, and the printed area. Example: name Гараж, no
			// explanation, empty location text and area 25 give Гараж, 25.0 кв.м., using the
			// current culture's decimal separator. With neither name nor explanation, the first
			// part trims to empty and is skipped.
			get
			{
				var разделитель = ", ";
				String[] сведенияОДоходе =
				{
					String.Format("{0} {1}", НаименованиеНедвижимогоИмущества, Пояснения.TrimIfNotNull()).Trim(),
					МестонахождениеИмуществаДляПечати,
					ПлощадьДляПечати
				};

				return String.Join(разделитель, сведенияОДоходе.Where(i => !String.IsNullOrEmpty(i)).ToArray());
			}
			set
			{
				// Computed only; any assignment throws.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Длавная строка без учета адреса
		/// </summary>
		[Хранение(false)]
		[ReadOnly(true)]
		[Печать]
		[Browsable(false)]
		public String СведенияОДоходеБезАдреса
		{
			// Writes the category, then the name and explanation in parentheses, then the
			// ownership text. Example: name Гараж and explanation кирпичный give "<category>
			// (Гараж кирпичный), <ownership>". Location and area are left out. The parentheses and
			// the comma are always written, even when the name or the ownership text is empty.
			get
			{
				// Ownership text comes from the static Собственность.ToString; when Собственность
				// does not implement ИнтерфейсСобственность, the as-cast passes null.
				var наименованиеИмущества = МодельДанных.Имущество.Собственность.ToString(Собственность as ИнтерфейсСобственность).TrimIfNotNull();
				return String.Format("{0} ({1}{2}), {3}",
									 КатегорияДохода,
									 НаименованиеНедвижимогоИмущества,
									 String.IsNullOrEmpty(Пояснения.TrimIfNotNull()) ? String.Empty : String.Format(" {0}", Пояснения),
									 наименованиеИмущества);
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Protected so subclasses can reach its Name; GetProperties in
		/// ДоходПолученныйОтПродажиИногоНедвижимогоИмущества uses it to find the Пояснения
		/// descriptor.
		/// </summary>
		protected static readonly DependencyProperty СвойствоПояснения =
			DependencyProperty.Register("Пояснения", typeof(String), typeof(ДоходПолученныйОтПродажиНедвижимогоИмущества),
			   new FrameworkPropertyMetadata(null));

		protected String ПлощадьДляПечати
		{
			get
			{
				// No area gives an empty string, which every caller treats as an omitted part.
				if (!Площадь.HasValue)
				{
					return String.Empty;
				}
				// Rounds to one decimal place: 42.26 gives 42.3 кв.м., with the current culture's
				// decimal separator.
				return String.Format("{0:0.0} кв.м.", Площадь);
			}
		}

		protected String МестонахождениеИмуществаДляПечати
		{
			get
			{
				// Address text comes from the static Адрес.ToString, which is called even when no
				// address is set.
				return Адрес.ToString(МестонахождениеИмущества);
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public virtual Inline НаименованиеНедвижимогоИмуществаДляОтображения
		{
			get
			{
				// Creates a new Run on each call, because a WPF inline can belong to only one
				// parent and each display summary builds a fresh TextBlock.
				return new Run(НаименованиеНедвижимогоИмущества);
			}
		}

		/// <summary>
		/// Свойство "Пояснения".
		/// </summary>
		[Browsable(false)]
		[DispId(3000)]
		public virtual String Пояснения
		{
			get
			{
				return (String) GetValue(СвойствоПояснения);
			}
			set
			{
				SetValue(СвойствоПояснения, value);
			}
		}

		#region IDataErrorInfo Members

		public override Tuple<DataErrorInfoState, String, String, Object>[] Validate(Context<IDataErrorInfoProvider,
			Tuple<DataErrorInfoState, String, String, Object>[]> context = null)
		{
			var результат = new List<Tuple<DataErrorInfoState, String, String, Object>>();

			Decimal? площадь = (Decimal?) GetValue(СвойствоПлощадь);
			// Only an area that is present and zero or negative counts as an error; null means not
			// filled in and passes. Example: 0 or -5 adds one Error tuple that names Площадь and
			// has this object as its source.
			if (площадь.HasValue && площадь.Value <= 0)
				результат.Add(Tuple.Create(DataErrorInfoState.Error, "Недопустимое значение", "Площадь", (Object) this));

			результат.AddRange(base.Validate(context));
			// The address is validated only when one is set, so an empty location adds no messages
			// here.
			if (МестонахождениеИмущества != null)
				результат.AddRange(МестонахождениеИмущества.Validate(context));

			return результат.ToArray();
		}

		#endregion

		#region .ctor

		/// <summary>
		/// Создает <see cref="ДоходПолученныйОтПродажиНедвижимогоИмущества"/>.
		/// </summary>
		public ДоходПолученныйОтПродажиНедвижимогоИмущества()
		{
		}

		/// <summary>
		/// Создает <see cref="ДоходПолученныйОтПродажиНедвижимогоИмущества"/> с фильтром для свойств объекта.
		/// </summary>
		/// <param name="filter">Тип, свойства которого следует оставить в сериализованном объекте.</param>
		public ДоходПолученныйОтПродажиНедвижимогоИмущества(Type filter)
			: base(filter)
		{
		}

		#endregion

		#region КатегорииДохода Members

		/// <summary>
		/// Свойство "КатегорияДохода".
		/// </summary>
		[Хранение(false)]
		[ReadOnly(true)]
		[Browsable(false)]
		public override String КатегорияДохода
		{
			get
			{
				return String.Format("Доход, полученный от продажи недвижимого имущества");
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Свойство "ВидИногоДохода".
		/// </summary>
		[Browsable(false)]
		public override ВидИногоДохода ВидИногоДохода
		{
			// Fixed kind for this class; each subclass in this document returns its own value.
			get { return БК.ВидИногоДохода.ДоходПолученныйОтПродажиНедвижимогоИмущества; }
		}

		[XmlIgnore]
		[Browsable(false)]
		public override Inline КатегорияДоходаДляОтображения
		{
			get
			{
				// Built fresh on each call for the same single-parent reason as the name Run; only
				// the words after "от" are bold.
				return new Span
				{
					Inlines =
						{
							new Run("Доход, полученный от "),
							new Bold(new Run("продажи недвижимого имущества"))
						}
				};
			}
		}

		[Browsable(false)]
		public override String СведениеОДоходе
		{
			get
			{
				var result = new StringBuilder();

				// Order of parts: the category, then " (name)" only when a name is set, then
				// explanation, location, ownership text and area. Each of these gets a ", " before
				// it and is skipped when empty. Example: name Гараж, location text L and area 30
				// give "<category> (Гараж), L, 30.0 кв.м.". The explanation is checked for
				// emptiness after trimming but appended untrimmed with a leading space.
				if (String.IsNullOrEmpty(НаименованиеНедвижимогоИмущества))
				{
					result.Append(КатегорияДохода);
					// Groups the four optional parts; each is tested again below, so only filled
					// parts get a separator.
					if (!String.IsNullOrEmpty(Пояснения.TrimIfNotNull()) || !String.IsNullOrEmpty(СобственностьДляПечати) || !String.IsNullOrEmpty(МестонахождениеИмуществаДляПечати) || Площадь != null)
					{
						if (!String.IsNullOrEmpty(Пояснения.TrimIfNotNull()))
						{
							result.Append(", ");
							result.AppendFormat(" {0}", Пояснения);
						}
						if (!String.IsNullOrEmpty(МестонахождениеИмуществаДляПечати))
						{
							result.Append(", ");
							result.Append(МестонахождениеИмуществаДляПечати);
						}
						if (!String.IsNullOrEmpty(СобственностьДляПечати))
						{
							result.Append(", ");
							result.Append(СобственностьДляПечати);
						}
						if (Площадь != null)
						{
							result.Append(", ");
							result.Append(ПлощадьДляПечати);
						}
					}
				}
				else
				{
					result.Append(КатегорияДохода);
					result.Append(" ("); result.Append(НаименованиеНедвижимогоИмущества); result.Append(")");
					if (!String.IsNullOrEmpty(Пояснения.TrimIfNotNull()) || !String.IsNullOrEmpty(СобственностьДляПечати) || !String.IsNullOrEmpty(МестонахождениеИмуществаДляПечати) || Площадь != null)
					{
						if (!String.IsNullOrEmpty(Пояснения.TrimIfNotNull()))
						{
							result.Append(", ");
							result.AppendFormat(" {0}", Пояснения);
						}
						if (!String.IsNullOrEmpty(МестонахождениеИмуществаДляПечати))
						{
							result.Append(", ");
							result.Append(МестонахождениеИмуществаДляПечати);
						}
						if (!String.IsNullOrEmpty(СобственностьДляПечати))
						{
							result.Append(", ");
							result.Append(СобственностьДляПечати);
						}
						if (Площадь.HasValue)
						{
							result.Append(", ");
							result.Append(ПлощадьДляПечати);
						}
					}
				}
				return result.ToString();
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public override TextBlock СведениеОДоходеДляОтображения
		{
			get
			{
				var result = new TextBlock();
				// Mirrors СведениеОДоходе part for part, but as WPF inlines. Category and name
				// come from their ...ДляОтображения inlines, so the category keeps its bold words;
				// the other strings are added as plain text. Print and screen text stay in step
				// only while both summaries are changed together.
				if (String.IsNullOrEmpty(НаименованиеНедвижимогоИмущества))
				{
					result.Inlines.Add(КатегорияДоходаДляОтображения);
					if (!String.IsNullOrEmpty(Пояснения.TrimIfNotNull()) || !String.IsNullOrEmpty(СобственностьДляПечати) || !String.IsNullOrEmpty(МестонахождениеИмуществаДляПечати) || Площадь != null)
					{
						if (!String.IsNullOrEmpty(Пояснения.TrimIfNotNull()))
						{
							result.Inlines.Add(new Run(", "));
							result.Inlines.Add(new Run(String.Format(" {0}", Пояснения)));
						}
						if (!String.IsNullOrEmpty(МестонахождениеИмуществаДляПечати))
						{
							result.Inlines.Add(new Run(", "));
							result.Inlines.Add(МестонахождениеИмуществаДляПечати);
						}
						if (!String.IsNullOrEmpty(СобственностьДляПечати))
						{
							result.Inlines.Add(new Run(", "));
							result.Inlines.Add(СобственностьДляПечати);
						}
						if (Площадь != null)
						{
							result.Inlines.Add(new Run(", "));
							result.Inlines.Add(ПлощадьДляПечати);
						}
					}
				}
				else
				{
					result.Inlines.Add(КатегорияДоходаДляОтображения);
					result.Inlines.Add(new Run(" ("));
					result.Inlines.Add(НаименованиеНедвижимогоИмуществаДляОтображения); result.Inlines.Add(new Run(")"));
					if (!String.IsNullOrEmpty(Пояснения.TrimIfNotNull()) || !String.IsNullOrEmpty(СобственностьДляПечати) || !String.IsNullOrEmpty(МестонахождениеИмуществаДляПечати) || Площадь != null)
					{
						if (!String.IsNullOrEmpty(Пояснения.TrimIfNotNull()))
						{
							result.Inlines.Add(new Run(", "));
							result.Inlines.Add(new Run(String.Format(" {0}", Пояснения)));
						}
						if (!String.IsNullOrEmpty(МестонахождениеИмуществаДляПечати))
						{
							result.Inlines.Add(new Run(", "));
							result.Inlines.Add(МестонахождениеИмуществаДляПечати);
						}
						if (!String.IsNullOrEmpty(СобственностьДляПечати))
						{
							result.Inlines.Add(new Run(", "));
							result.Inlines.Add(СобственностьДляПечати);
						}
						if (Площадь.HasValue)
						{
							result.Inlines.Add(new Run(", "));
							result.Inlines.Add(ПлощадьДляПечати);
						}
					}
				}
				return result;
			}
		}

		#endregion
	}
}
