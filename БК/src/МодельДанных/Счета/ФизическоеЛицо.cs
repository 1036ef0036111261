/*
 * Models a natural person as a subject of law, with a full name and a birth date held in a
 * dependency property. The birth date defaults to DateTime.MinValue, which the class treats as
 * "not set". Changing the birth date raises a change notification for DisplayName, so bound views
 * re-read the label built from the name and date. Validate first appends the base checks, then a
 * warning for a missing birth date, an error for a future one and an error for an empty name.
 */
using System;

namespace БК.МодельДанных.Счета {
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Xml.Serialization;

	using log4net;

	using System.ObjectModel.DataProcessing;
	using System.ObjectModel.DataProcessing.Converters;
	using БК.МодельДанных.Управление;

	/// <summary>
	/// Класс, описывающий физическое лицо
	/// </summary>
	[Description("Физическое лицо")]
	public class ФизическоеЛицо : СубъектПрава {

		/// <summary>
		/// Текущий LOGGER приложения
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(
			MethodInfo.GetCurrentMethod().DeclaringType.Name);

		/// <summary>
		/// Расширение свойства ФизическоеЛицо.ДатаРождения
		/// </summary>
		public static readonly DependencyProperty СвойствоДатаРождения =
			DependencyProperty.Register("ДатаРождения", typeof(DateTime), typeof(ФизическоеЛицо),
			new FrameworkPropertyMetadata(default(DateTime)));
		/// <summary>
		/// Ф.И.О.
		/// </summary>
		[Browsable(true)]
		[DispId(50)]
		[XmlElement("Имя")]
		[DisplayName("Ф.И.О.")]
		public override string Имя {
			// This delegates to the base, and the override only changes the XML element name and
			// the display attributes.
			get { return base.Имя; }
			set { base.Имя = value; }
		}
		/// <summary>
		/// Дата рождения
		/// </summary>
		[XmlElement("ДатаРождения")]
		[XmlDateTime("yyyy-MM-dd")]
		[DisplayName("Дата рождения")]
		[TypeConverter(typeof(DateConverter))]
		[DispId(51)]
		[Сноска(Константы.ПолеРекомендуетсяДляЗаполнения)]
		public DateTime ДатаРождения {
			get { return (DateTime)GetValue(СвойствоДатаРождения); }
			set { SetValue(СвойствоДатаРождения, value); }
		}
		/// <summary>
		/// This runs on every dependency property change, and the base handling comes first.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			// A reference comparison with the registered field detects the birth-date change.
			// DisplayName is computed, so without this raise nothing would tell listeners that the
			// label changed.
			if (object.ReferenceEquals(e.Property, ФизическоеЛицо.СвойствоДатаРождения)) {
				OnPropertyChanged("DisplayName");
			}
		}
		[XmlIgnore]
		[Browsable(false)]
		public override string DisplayName {
			get {
				// There are three cases. No name gives the placeholder, a name without a date
				// gives just the name, and otherwise a name "N" with 5 March 1980 gives "N,
				// 05.03.1980 г.".
				if (string.IsNullOrEmpty(Имя)) {
					return "Физическое лицо (Не указаны ФИО)";
				} else {
					if (ДатаРождения == DateTime.MinValue) {
						return string.Format("{0}", Имя);
					} else {
						return string.Format("{0}, {1} г.",
							Имя, ДатаРождения.ToString("dd.MM.yyyy"));
					}
				}
			}
		}
		/// <summary>
		/// Контроль корректности
		/// </summary>
		public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null) {
			// The base results are added first, so the returned array lists the inherited findings
			// before the ones added here.
			var items = new List<Tuple<DataErrorInfoState, string, string, object>>();
			// базовое условие
			items.AddRange(base.Validate(context));
			// дата рождения
			if (ДатаРождения == DateTime.MinValue) {
				// MinValue counts as unset and yields only this warning. The future-date check
				// below skips it, so at most one of the two birth-date findings is ever added.
				items.Add(Tuple.Create(DataErrorInfoState.Warning, "Не заполнено значение.", "ДатаРождения", (object)this));
			}
			// дата рождения
			if (ДатаРождения != DateTime.MinValue && ДатаРождения > DateTime.Today) {
				items.Add(Tuple.Create(DataErrorInfoState.Error, "Дата не может быть больше текущей.", "ДатаРождения", (object)this));
			}
			// Имя
			items.AddRange(Validator.IsNullOrEmpty(Имя, DataErrorInfoState.Error, "Не указаны ФИО", СвойствоИмя.Name, this));
			// The empty-name error is added last, after both date findings.
			return items.ToArray();
		}
	}
}
