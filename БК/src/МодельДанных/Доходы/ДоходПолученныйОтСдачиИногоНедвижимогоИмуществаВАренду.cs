/*
 * Specializes real estate rental income for ownership of the "other" kind and adds a free-text
 * Пояснения stored as a dependency property. Both constructors put an ИнаяСобственность into
 * Собственность, and GetProperties relies on that when it casts the value back. The name, the
 * print line and the display TextBlock are rebuilt to place Пояснения alongside the property name.
 * GetProperties swaps the footnote on the Пояснения descriptor when the chosen ownership kind
 * contains "Пояснения", which changes how the field is presented for editing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Доходы
{
	/// <summary>
	/// Доход, полученный от сдачи иного недвижимого имущества в аренду.
	/// </summary>
	[XmlRoot("Доход")]
	[Description("Доход, полученный от сдачи иного недвижимого имущества в аренду")]
	public class ДоходПолученныйОтСдачиИногоНедвижимогоИмуществаВАренду : ДоходПолученныйОтСдачиНедвижимогоИмуществаВАренду
	{
        /// <summary>
        /// Свойство Пояснения.
        /// </summary>
        protected static readonly DependencyProperty СвойствоПояснения = DependencyProperty.Register("Пояснения", typeof(string), typeof(ДоходПолученныйОтСдачиИногоНедвижимогоИмуществаВАренду), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Конструктор.
        /// </summary>
        public ДоходПолученныйОтСдачиИногоНедвижимогоИмуществаВАренду()
        {
            // GetProperties casts Собственность to ИнаяСобственность, so every constructor must
            // make this assignment. Any other ownership type here makes that cast throw
            // InvalidCastException.
            Собственность = new ИнаяСобственность();
        }

        /// <summary>
        /// Constuctor.
        /// </summary>
        /// <param name="filter">Filter.</param>
        public ДоходПолученныйОтСдачиИногоНедвижимогоИмуществаВАренду(Type filter)
            : base(filter)
        {
            // Does the same as the parameterless constructor, after the base constructor has run
            // with the filter.
            Собственность = new ИнаяСобственность();
        }

        /// <summary>
        /// СведенияОДоходеБезАдреса.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        [Управление.Печать]
        public override string СведенияОДоходеБезАдреса
        {
            // Пояснения is added after the name inside the parentheses only when its trimmed form
            // is non-empty. For example, name "Гараж" with Пояснения "бокс 5" gives "Доход,
            // полученный от сдачи недвижимого имущества в аренду (Гараж бокс 5)", while an empty
            // Пояснения gives "(Гараж)".
            get { return String.Format("{0} ({1}{2})", КатегорияДохода, НаименованиеНедвижимогоИмущества, string.IsNullOrEmpty(Пояснения.TrimIfNotNull()) ? string.Empty : string.Format(" {0}", Пояснения)); }
            // This is derived text, so assignment throws.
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
                var textBlock = new TextBlock();
                // Mirrors the base display with one extra detail: Пояснения comes first among the
                // details, before location, ownership and area.
                if (string.IsNullOrEmpty(НаименованиеНедвижимогоИмущества))
                {
                    textBlock.Inlines.Add(КатегорияДоходаДляОтображения);
                    // When all four details are empty, the block holds only the category.
                    if (string.IsNullOrEmpty(Пояснения.TrimIfNotNull()) && string.IsNullOrEmpty(СобственностьДляПечати) && string.IsNullOrEmpty(МестонахождениеИмуществаДляПечати) && !Площадь.HasValue)
                    { }
                    else
                    {
                        if (!string.IsNullOrEmpty(Пояснения.TrimIfNotNull()))
                        {
                            textBlock.Inlines.Add(new Run(", "));
                            // The Пояснения run carries its own leading space and follows the ", "
                            // run.
                            textBlock.Inlines.Add(new Run(string.Format(" {0}", Пояснения)));
                        }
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
                else
                {
                    textBlock.Inlines.Add(КатегорияДоходаДляОтображения);
                    textBlock.Inlines.Add(new Run(" ("));
                    textBlock.Inlines.Add(НаименованиеНедвижимогоИмуществаДляОтображения);
                    textBlock.Inlines.Add(new Run(")"));
                    // The same detail chain as in the unnamed branch follows the " (name)" part.
                    if (string.IsNullOrEmpty(Пояснения.TrimIfNotNull()) && string.IsNullOrEmpty(СобственностьДляПечати) && string.IsNullOrEmpty(МестонахождениеИмуществаДляПечати) && !Площадь.HasValue)
                    { }
                    else
                    {
                        if (!string.IsNullOrEmpty(Пояснения.TrimIfNotNull()))
                        {
                            textBlock.Inlines.Add(new Run(", "));
                            textBlock.Inlines.Add(new Run(string.Format(" {0}", Пояснения)));
                        }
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
		/// Пояснения.
		/// </summary>
		[System.Runtime.InteropServices.DispId(3000)]
		[Сноска("Поле, необязательное для заполнения")]
		public virtual string Пояснения
		{
			// Returns null when unset, per the registered default.
			get { return (string)GetValue(СвойствоПояснения); }
			set { SetValue(СвойствоПояснения, value); }
		}

		/// <summary>
		/// Сделать реквизит Пояснения обязательным для заполнения, если в качестве значения реквизита Собственность выбрано Иная собственность.
		/// </summary>
		public override System.Collections.Generic.IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
		{
			var properties = base.GetProperties(attributes);
			// The footnote changes only when the ownership kind selected in ИнаяСобственность
			// contains "Пояснения". Otherwise the base descriptors are returned unchanged.
			if (((ИнаяСобственность)Собственность).ВидСобственности.Contains("Пояснения"))
			{
				// Finds the descriptor by the dependency property's registered name, "Пояснения".
				var property = properties.FirstOrDefault(i => i.Name == СвойствоПояснения.Name);
				properties.Remove(property);
                // The old descriptor is removed and replaced by the one that
                // SerializableObject.UpdateDescriptor returns with the "recommended to fill in"
                // footnote attribute.
                properties.Add(SerializableObject.UpdateDescriptor(property, new Attribute[] { new СноскаAttribute("Поле, рекомендуемое для заполнения") }));
			}
			return properties;
		}

		/// <summary>
		/// Наименование имущества.
		/// </summary>
        [XmlIgnore]
		[Browsable(false)]
		[ReadOnly(true)]
		public override string НаименованиеИмущества
		{
			get
			{
				// The name and the trimmed Пояснения are joined with a space and then trimmed, so
				// a missing part leaves no stray space. For example, a null name with "бокс 5"
				// gives "бокс 5", and when both are missing the result is "", which the filter
				// drops.
				return String.Join(", ", 
                    new[] 
                    { 
                        string.Format("{0} {1}", НаименованиеНедвижимогоИмущества, Пояснения.TrimIfNotNull()).Trim(),
                        МестонахождениеИмуществаДляПечати,
                        ПлощадьДляПечати }
                        .Where(i => !String.IsNullOrEmpty(i))
                        .ToArray());
			}
			// The name is always derived, so assignment throws NotSupportedException.
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Площадь для печати.
		/// </summary>
		protected string ПлощадьДляПечати
		{
			get
			{
				// Formats the same way as the base helper: 45.67 gives "45.7 кв.м.", and no value
				// gives "".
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
				// Produces the same text as the base helper, through the static Адрес.ToString.
				return Адрес.ToString(МестонахождениеИмущества);
			}
		}
	}
}
