/*
 * Models a vehicle as property, with WPF dependency properties for kind, name, brand, model, year
 * and registration place. The print name joins name, brand, model and year, and the general name
 * adds the registration place; both are worked out on each read. The vehicle kind drives the
 * editor: it picks which descriptors and brand classifier appear. Through ОписаниеAttribute on the
 * enum value it also gives the type description and the case-specific text used by ToString.
 * Validate checks the year against a fixed range and then adds the base errors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using System.ObjectModel.DataProcessing;
using log4net;
using Span = System.Windows.Documents.Span;
using System.Windows.Controls;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Имущество
{
	[Description("Транспортное средство")]
	[Код("тс")]
	public class ТранспортноеСредство : Имущество
	{
		/// <summary>
		/// The logger is named by the declaring type's short name, found by reflection.
		/// </summary>
		static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);

		/// <summary>
		/// Each property is registered with this class as owner; model, name, year and registration
		/// place default to null, and the brand, having no metadata, also defaults to null.
		/// </summary>
		static readonly DependencyProperty СвойствоМодельТранспортногоСредства = DependencyProperty.Register(
			"МодельТранспортногоСредства",
			typeof(string),
			typeof(ТранспортноеСредство),
			new PropertyMetadata(null));

		static readonly DependencyProperty СвойствоМаркаТранспортногоСредства = DependencyProperty.Register(
			"МаркаТранспортногоСредства",
			typeof(string),
			typeof(ТранспортноеСредство));

		static readonly DependencyProperty СвойствоГодВыпуска = DependencyProperty.Register(
			"ГодВыпуска",
			typeof(uint?),
			typeof(ТранспортноеСредство),
			new PropertyMetadata(null));

		/// <summary>
		/// The default kind is passenger car, which decides the first descriptor set.
		/// </summary>
		public static readonly DependencyProperty СвойствоВидТранспортногоСредства = DependencyProperty.Register(
			"ВидТранспортногоСредства",
			typeof(ВидТранспортногоСредства),
			typeof(ТранспортноеСредство),
			new PropertyMetadata(ВидТранспортногоСредства.ЛегковойАвтомобиль));

		static readonly DependencyProperty СвойствоНаименованиеТранспортногоСредства = DependencyProperty.Register(
			"НаименованиеТранспортногоСредства",
			typeof(string),
			typeof(ТранспортноеСредство),
			new PropertyMetadata(null));

        internal static readonly DependencyProperty СвойствоМестоРегистрации = DependencyProperty.Register(
            "МестоРегистрации",
            typeof(string),
            typeof(ТранспортноеСредство),
            new PropertyMetadata(null));

		/// <summary>
		/// Модели трансопртного средства
		/// </summary>
		[DispId(2)]
		[DisplayName("Модель транспортного средства")]
		[Хранение]
		public string МодельТранспортногоСредства
		{
			get { return (string)this.GetValue(СвойствоМодельТранспортногоСредства); }
			set { this.SetValue(СвойствоМодельТранспортногоСредства, value); }
		}

		/// <summary>
		/// Марки трансопртного средства
		/// </summary>
		[DispId(1)]
		[DisplayName("Марка транспортного средства")]
		[Классификатор("МаркаТранспортногоСредства")]
		[Хранение]
		public string МаркаТранспортногоСредства
		{
			get { return (string)this.GetValue(СвойствоМаркаТранспортногоСредства); }
			set { this.SetValue(СвойствоМаркаТранспортногоСредства, value); }
		}

		/// <summary>
		/// Год выпуска
		/// </summary>
		[DispId(3)]
		[DisplayName("Год изготовления")]
		[Код("год")]
		[Классификатор("ГодИзготовления")]
		[Хранение]
		public uint? ГодВыпуска
		{
			get { return (uint?)this.GetValue(СвойствоГодВыпуска); }
			set { this.SetValue(СвойствоГодВыпуска, value); }
		}

		/// <summary>
		/// Вид купленного транспортного средства
		/// </summary>
		[DispId(0)]
		[DisplayName("Вид транспортного средства")]
		[RefreshProperties(RefreshProperties.All)]
		[XmlPriority(0)]
		[Хранение]
		public ВидТранспортногоСредства ВидТранспортногоСредства
		{
			get { return (ВидТранспортногоСредства)this.GetValue(СвойствоВидТранспортногоСредства); }
			set { this.SetValue(СвойствоВидТранспортногоСредства, value); }
		}
		/// <summary>
		/// Наименование транспортного средства
		/// </summary>
		[DispId(0)]
		[DisplayName("Наименование транспортного средства")]
		[Хранение]
		public string НаименованиеТранспортногоСредства
		{
			get { return (string)this.GetValue(СвойствоНаименованиеТранспортногоСредства); }
			set { this.SetValue(СвойствоНаименованиеТранспортногоСредства, value); }
		}

		/// <summary>
		/// Марка транспортного средства
		/// </summary>
		[Browsable(false)]
		[Хранение(false)]
		[Печать]
		public string НаименованиеИМаркаТранспортногоСредстваДляПечати
		{
			get
			{
				string result;

				// Four cases by whether name and model are non-empty; each case but brand-only
				// adds ", {year} г." when the year is set. E.g. no name, brand "М", model "1",
				// year 2005 gives "М 1, 2005 г."; with neither name nor model only the brand is
				// returned and no year is added.
				if (!string.IsNullOrEmpty(НаименованиеТранспортногоСредства))
				{
					if (!string.IsNullOrEmpty(МодельТранспортногоСредства))
						result = ГодВыпуска.HasValue
							? string.Format("{0} {1} {2}, {3} г.", НаименованиеТранспортногоСредства, МаркаТранспортногоСредства, МодельТранспортногоСредства, ГодВыпуска)
							: string.Format("{0} {1} {2}", НаименованиеТранспортногоСредства, МаркаТранспортногоСредства, МодельТранспортногоСредства);
					else
						result = ГодВыпуска.HasValue
							? string.Format("{0} {1}, {2} г.", НаименованиеТранспортногоСредства, МаркаТранспортногоСредства, ГодВыпуска)
							: string.Format("{0} {1}", НаименованиеТранспортногоСредства, МаркаТранспортногоСредства);
				}
				else
				{
					result = string.IsNullOrEmpty(МодельТранспортногоСредства)
						? МаркаТранспортногоСредства
						: ГодВыпуска.HasValue
							? string.Format("{1} {0}, {2} г.", МодельТранспортногоСредства, МаркаТранспортногоСредства, ГодВыпуска)
							: string.Format("{1} {0}", МодельТранспортногоСредства, МаркаТранспортногоСредства);
				}
				var buf = new StringBuilder(result);

				return buf.ToString();
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		[ReadOnly(true)]
		public override string НаименованиеИмущества
		{
			// Returns the print name, which already carries the year.
			get { return string.Format("{0}", НаименованиеИМаркаТранспортногоСредстваДляПечати, ГодВыпуска); }
			set
			{
				throw new System.NotSupportedException();
			}
		}

		[Browsable(false)]
		public override ВидИмущества ВидИмущества { get { return ВидИмущества.ТранспортноеСредство; } }

		[Browsable(false)]
		[XmlIgnore]
		public override TextBlock НаименованиеДляОтображения
		{
			// A new TextBlock per read, holding the computed Наименование.
			get { return new TextBlock { Text = Наименование }; }
		}

		[Browsable(false)]
		[Хранение(false)]
		[ReadOnly(true)]
		public override string Наименование
		{
			get
			{
				// Starts from the print name and appends ". Место регистрации: …" when the place,
				// passed through TrimIfNotNull, is non-empty; the untrimmed value is what gets
				// appended.
				var buf = new StringBuilder(НаименованиеИМаркаТранспортногоСредстваДляПечати);
				if (!string.IsNullOrEmpty(МестоРегистрации.TrimIfNotNull()))
					buf.AppendFormat(". Место регистрации: {0}", МестоРегистрации);
				return buf.ToString();
			}
			// Writes go to the base property, while the getter above always computes the text.
			set { base.Наименование = value; }
		}

        [DispId(1000)]
        [DisplayName("Место регистрации")]
        public string МестоРегистрации
        {
            get { return (string)GetValue(СвойствоМестоРегистрации); }
            set { SetValue(СвойствоМестоРегистрации, value); }
        }

		public override IList<PropertyDescriptor> GetProperties(System.Attribute[] attributes)
		{
			var descriptors = base.GetProperties(attributes);
			// Trucks and cars drop the free-text name descriptor and get their own brand
			// classifier; other kinds keep it with an empty classifier name.
			if (ВидТранспортногоСредства == ВидТранспортногоСредства.ГрузовойАвтомобиль) // trucks
			{
				RemoveDescriptor(descriptors, СвойствоНаименованиеТранспортногоСредства.Name);
				UpdateClassifierName(descriptors, СвойствоМаркаТранспортногоСредства.Name, "МаркаГрузовиков");
			}
			else if (ВидТранспортногоСредства == ВидТранспортногоСредства.ЛегковойАвтомобиль) // cars
			{
				RemoveDescriptor(descriptors, СвойствоНаименованиеТранспортногоСредства.Name);
				UpdateClassifierName(descriptors, СвойствоМаркаТранспортногоСредства.Name, "МаркаТранспортногоСредства");
			}
			else
			{
				UpdateClassifierName(descriptors, СвойствоМаркаТранспортногоСредства.Name, string.Empty);
			}

			return descriptors;
		}

		protected override IList<System.Attribute> FilterAttributes(IList<System.Attribute> attributes)
		{
			// Replaces the DescriptionAttribute, or adds one if absent, with the nominative
			// description of the current kind, passed through ToUpLetrString. When the kind has no
			// nominative description the list goes to the base unchanged.
			var idx = attributes.IndexOf(i => i is System.ComponentModel.DescriptionAttribute);
			var desc = ВидТранспортногоСредства.GetCustomAttributes<ОписаниеAttribute>().FirstOrDefault(i => i.Падеж == Падеж.Именительный);
			if (desc != null)
			{
				var attr = new DescriptionAttribute(desc.Описание.ToUpLetrString());
				if (idx != -1)
					attributes[idx] = attr;
				else
					attributes.Add(attr);
			}
			return base.FilterAttributes(attributes);
		}

		internal override string ToString(Падеж падеж)
		{
			// Looks up the description in the requested case, then falls back to nominative, and
			// returns "{description}, {print name}". Only when neither exists does it defer to
			// base.
			var desc = ВидТранспортногоСредства.GetCustomAttributes<ОписаниеAttribute>().FirstOrDefault(i => i.Падеж == падеж);
			if (desc == null)
				desc = ВидТранспортногоСредства.GetCustomAttributes<ОписаниеAttribute>().FirstOrDefault(i => i.Падеж == Падеж.Именительный);
			if (desc != null)
			{
				return string.Format("{0}, {1}", desc.Описание.ToUpLetrString(), НаименованиеИМаркаТранспортногоСредстваДляПечати);
			}

			return base.ToString(падеж);
		}

		#region Переопределение методов уведомления об изменениях

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// Only forwards to the base handler.
			base.OnPropertyChanged(e);
		}

		#endregion

		public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
		{
			var result = new System.Collections.Generic.List<Tuple<DataErrorInfoState, string, string, object>>();
			// An unset year passes because lifted comparisons with null are false; a set year
			// outside 1870 to the current year is an error, listed before the base results.
			if (ГодВыпуска < 1870 || ГодВыпуска > System.DateTime.Today.Year)
				result.Add(Tuple.Create(DataErrorInfoState.Error, "Недопустимое значение", "ГодВыпуска", (object)this));

			result.AddRange(base.Validate(context));
			return result.ToArray();
		}
	}
}
