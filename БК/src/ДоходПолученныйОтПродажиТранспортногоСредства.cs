/*
 * Models income from the sale of a vehicle, extending the property-sale income type with WPF
 * dependency properties for model, brand, year and vehicle kind. The property name and the income
 * category are worked out from those values on each read, so their setters throw
 * NotSupportedException. The vehicle kind sets the genitive wording of the category, read from
 * ОписаниеAttribute on the enum value. It also sets which property descriptors the editor gets.
 * Changes to model, brand or year raise notifications for the computed names, and Validate checks
 * the year range and a positive income.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.ObjectModel.DataProcessing;
using System.Linq;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;
using Span = System.Windows.Documents.Span;
using Run = System.Windows.Documents.Run;
using Bold = System.Windows.Documents.Bold;
using Inline = System.Windows.Documents.Inline;

namespace БК
{
	[Description("Доход, полученный от продажи транспортного средства")]
	[XmlRoot("Доход")]
	public class ДоходПолученныйОтПродажиТранспортногоСредства : ДоходПолученныйОтПродажиИмущества
	{
		/// <summary>
		/// Each property is registered with this class as owner; model and year default to null,
		/// and the brand, having no metadata, also defaults to null.
		/// </summary>
		static readonly DependencyProperty СвойствоМодельТранспортногоСредства = DependencyProperty.Register("МодельТранспортногоСредства", typeof(string), typeof(ДоходПолученныйОтПродажиТранспортногоСредства), new PropertyMetadata(null));
		static readonly DependencyProperty СвойствоМаркаТранспортногоСредства = DependencyProperty.Register("МаркаТранспортногоСредства", typeof(string), typeof(ДоходПолученныйОтПродажиТранспортногоСредства));
		static readonly DependencyProperty СвойствоГодВыпуска = DependencyProperty.Register("ГодВыпуска", typeof(uint?), typeof(ДоходПолученныйОтПродажиТранспортногоСредства), new PropertyMetadata(null));

		/// <summary>
		/// The kind defaults to passenger car, so a new record starts with the car descriptor set
		/// and the car brand classifier.
		/// </summary>
		static readonly DependencyProperty СвойствоВидТранспортногоСредства = DependencyProperty.Register(
			"ВидТранспортногоСредства",
			typeof(ВидТранспортногоСредства),
			typeof(ДоходПолученныйОтПродажиТранспортногоСредства),
			new PropertyMetadata(ВидТранспортногоСредства.ЛегковойАвтомобиль));

		/// <summary>
		/// Наименование имущества
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		[ReadOnly(true)]
		public override string НаименованиеИмущества
		{
			get
			{
				// The year is appended only when set; e.g. print name "Трактор М 1" with year 2010
				// gives "Трактор М 1, 2010 г.", and with no year just "Трактор М 1".
				if (!ГодВыпуска.HasValue)
					return НаименованиеИМаркаТранспортногоСредстваДляПечати;
				return string.Format("{0}, {1} г.", НаименованиеИМаркаТранспортногоСредстваДляПечати, ГодВыпуска);
			}
			set
			{
				// The name is always derived, so any write throws.
				throw new System.NotSupportedException();
			}
		}

		/// <summary>
		/// Наименование транспортного средства
		/// </summary>
		[DispId(51)]
		[DisplayName("Наименование транспортного средства")]
		public string НаименованиеТранспортногоСредства { get; set; }

		/// <summary>
		/// Марка транспортного средства
		/// </summary>
		[DisplayName("Наименование и марка транспортного средства")]
		[Browsable(false)]
		[Хранение(false)]
		[Код("марка")]
		public string НаименованиеИМаркаТранспортногоСредстваДляПечати
		{
			get
			{
				// Picks one of four formats by whether the name and the model are non-empty: name,
				// brand and model; name and brand; brand and model; or the brand alone, which can
				// be null.
				if (!string.IsNullOrEmpty(НаименованиеТранспортногоСредства))
				{
					if (!string.IsNullOrEmpty(МодельТранспортногоСредства))
						return string.Format("{0} {1} {2}", НаименованиеТранспортногоСредства, МаркаТранспортногоСредства, МодельТранспортногоСредства);
					else
						return string.Format("{0} {1}", НаименованиеТранспортногоСредства, МаркаТранспортногоСредства);
				}
				else
				{
					if (!string.IsNullOrEmpty(МодельТранспортногоСредства))
						return string.Format("{1} {0}", МодельТранспортногоСредства, МаркаТранспортногоСредства);
					else
						return МаркаТранспортногоСредства;
				}
			}
		}

		/// <summary>
		/// Модель трансопртного средства
		/// </summary>
		[DispId(53)]
		[DisplayName("Модель транспортного средства")]
		[Сноска("Поле, рекомендуемое для заполнения")]
		[Код("марка")]
		public string МодельТранспортногоСредства
		{
			get { return (string)this.GetValue(СвойствоМодельТранспортногоСредства); }
			set { this.SetValue(СвойствоМодельТранспортногоСредства, value); }
		}

		/// <summary>
		/// Марка транспортного средства
		/// </summary>
		[DispId(52)]
		[DisplayName("Марка транспортного средства")]
		[Сноска("Поле, рекомендуемое для заполнения")]
		[Код("марка")]
		[Классификатор("МаркаТранспортногоСредства")]
		public string МаркаТранспортногоСредства
		{
			get { return (string)this.GetValue(СвойствоМаркаТранспортногоСредства); }
			set { this.SetValue(СвойствоМаркаТранспортногоСредства, value); }
		}

		/// <summary>
		/// Год выпуска
		/// </summary>
		[DispId(54)]
		[DisplayName("Год изготовления")]
		[Классификатор("ГодИзготовления")]
		[Код("год")]
		[Сноска("Поле, рекомендуемое для заполнения")]
		public uint? ГодВыпуска
		{
			get { return (uint?)this.GetValue(СвойствоГодВыпуска); }
			set { this.SetValue(СвойствоГодВыпуска, value); }
		}

		/// <summary>
		/// Категория дохода
		/// </summary>
		[ReadOnly(true)]
		[Сноска("Поле, рекомендуемое для заполнения")]
		[Код("категория")]
		[Browsable(false)]
		public override string КатегорияДохода
		{
			// The text depends only on the vehicle kind; a kind with no genitive description gives
			// "Доход, полученный от продажи транспортного средства".
			get { return string.Format("Доход, полученный от продажи {0}", ResolveGenitiveDescription(ВидТранспортногоСредства)); }
			set
			{
				throw new System.NotSupportedException();
			}
		}

		/// <summary>
		/// Категория дохода
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public override Inline КатегорияДоходаДляОтображения
		{
			get
			{
				// A new Span is built on every read, since a WPF Inline can belong to only one
				// parent; only the part after "от" is bold.
				return new Span
				{
					Inlines = {
						new Run("Доход, полученный от "),
						new Bold(new Run(string.Format("продажи {0}", ResolveGenitiveDescription(ВидТранспортногоСредства))))
					}
				};
			}
		}

		[Код("иной")]
		[Browsable(false)]
		public override ВидИногоДохода ВидИногоДохода { get { return ВидИногоДохода.ДоходПолученныйОтПродажиТранспортногоСредства; } }

		/// <summary>
		/// RefreshProperties.All makes a property grid re-read all properties after this value
		/// changes, so GetProperties runs again and the descriptors follow the new kind.
		/// </summary>
		[RefreshProperties(RefreshProperties.All)]
		[DispId(50)]
		[DisplayName("Вид транспортного средства")]
		[XmlPriority(0)]
		public virtual ВидТранспортногоСредства ВидТранспортногоСредства
		{
			get { return (ВидТранспортногоСредства)this.GetValue(СвойствоВидТранспортногоСредства); }
			set { this.SetValue(СвойствоВидТранспортногоСредства, value); }
		}

		#region Printing

		static string ResolveGenitiveDescription(ВидТранспортногоСредства type)
		{
			// Takes the first ОписаниеAttribute on the enum value whose case is genitive.
			var description = type.GetCustomAttributes<ОписаниеAttribute>().FirstOrDefault(i => i.Падеж == Падеж.Родительный);
			if (description != null)
				return description.Описание;
			return "транспортного средства";
		}

		#endregion

		#region PropertyChanged

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Model, brand and year feed the computed names, so after the base handling a change
			// to any of them is also reported under those names.
			if (ReferenceEquals(e.Property, СвойствоМодельТранспортногоСредства) || ReferenceEquals(e.Property, СвойствоМаркаТранспортногоСредства) || ReferenceEquals(e.Property, СвойствоГодВыпуска))
			{
				OnPropertyChanged("НаименованиеИмущества");
				OnPropertyChanged("СведениеОДоходеДляОтображения");
				OnPropertyChanged("НаименованиеИМаркаТранспортногоСредстваДляПечати");
			}
		}

		#endregion

		#region IDataErrorInfo

		public override IList<PropertyDescriptor> GetProperties(System.Attribute[] attributes)
		{
			var descriptors = base.GetProperties(attributes);
			// Trucks and cars drop the free-text name descriptor and get their own brand
			// classifier; every other kind keeps the name field and gets an empty classifier name.
			if (ВидТранспортногоСредства == ВидТранспортногоСредства.ГрузовойАвтомобиль) // trucks
			{
				RemoveDescriptor(descriptors, "НаименованиеТранспортногоСредства");
				UpdateClassifierName(descriptors, СвойствоМаркаТранспортногоСредства.Name, "МаркаГрузовиков");
			}
			else if (ВидТранспортногоСредства == ВидТранспортногоСредства.ЛегковойАвтомобиль) // cars
			{
				RemoveDescriptor(descriptors, "НаименованиеТранспортногоСредства");
				UpdateClassifierName(descriptors, СвойствоМаркаТранспортногоСредства.Name, "МаркаТранспортногоСредства");
			}
			else
			{
				UpdateClassifierName(descriptors, "МаркаТранспортногоСредства", string.Empty);
			}

			return descriptors;
		}

		public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
		{
			var result = new System.Collections.Generic.List<Tuple<DataErrorInfoState, string, string, object>>();
			// Lifted comparisons on uint? are false for null, so an unset year passes; a set year
			// such as 1869, or one after the current year, is an error.
			if (ГодВыпуска < 1870 || ГодВыпуска > System.DateTime.Today.Year)
				result.Add(Tuple.Create(DataErrorInfoState.Error, "Недопустимое значение", "ГодВыпуска", (object)this));

			// The results keep this order: year error, then base errors, then the income check.
			result.AddRange(base.Validate(context));

			// A zero or negative income amount is reported as an error on ВеличинаДохода.
			if (ВеличинаДохода <= 0)
				result.Add(Tuple.Create(DataErrorInfoState.Error, "Недопустимое значение", "ВеличинаДохода", (object)this));

			return result.ToArray();
		}

		#endregion

		#region Constructors

		public ДоходПолученныйОтПродажиТранспортногоСредства()
		{ }

		public ДоходПолученныйОтПродажиТранспортногоСредства(System.Type filter)
			: base(filter)
		{ }
		#endregion
	}
}
