/*
 * Models a commercial organisation as a legal entity. It registers an optional authorised-capital
 * amount as a dependency property with a null default and exposes the inherited name under its own
 * display attributes. It also builds two print-only strings, marked not for storage, from the
 * legal form, the name and the legal address.
 */
namespace БК.МодельДанных.Счета {
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Windows;

	using БК.МодельДанных.Управление;

	using Converters;

	/// <summary>
	/// Класс, описывающий коммерческую организацию
	/// </summary>
	[Код("субъект")]
	[Description("Коммерческая организация")]
	public class КоммерческаяОрганизация : ЮридическоеЛицо {
		/// <summary>
		/// Расширение свойства КоммерческаяОрганизация.УставнойКапитал
		/// </summary>
		public static readonly DependencyProperty СвойствоУставнойКапитал =
			DependencyProperty.Register("УставнойКапитал", typeof(decimal?), typeof(КоммерческаяОрганизация),
				new PropertyMetadata(null));

		/// <summary>
		/// Уставный капитал, руб.
		/// </summary>
		[Сноска(Константы.ПолеНеобязательноеДляЗаполнения)]
		[Код("капитал")]
		[DispId(53)]
		[DisplayName("Уставный капитал (руб.)")]
		[Печать]
		public decimal? УставнойКапитал {
			// The value is cast back from the dependency property store and is null until
			// something is set, because the registered default is null.
			get { return (decimal?)GetValue(СвойствоУставнойКапитал); }
			set { SetValue(СвойствоУставнойКапитал, value); }
		}

		/// <summary>
		/// Имя (наименование) объекта
		/// </summary>
		[DisplayName("Наименование организации")]
		[DispId(50)]
		public override string Имя {
			// Only the attributes differ here, since reading and writing go straight to the base
			// member.
			get { return base.Имя; }
			set { base.Имя = value; }
		}

		/// <summary>
		/// Полное название компании: ОПФ + Имя (= Название юр. лица)
		/// </summary>
		[Browsable(false)]
		[Хранение(false)]
		public override string НаименованиеИОрганизационноПравоваяФормаДляПечати {
			get {
				// A null or empty name returns a fixed placeholder, so the legal form is never
				// printed on its own.
				if (string.IsNullOrEmpty(Имя)) {
					return "Коммерческая организация (Не указано наименование)";
				}
				// A null legal form becomes an empty string and Trim then drops the leading space.
				// For example, form null and name "X" give "X", while form "АО" gives "АО X".
				return string.Format("{0} {1}", ОрганизационноПравоваяФорма != null ? ОрганизационноПравоваяФорма : string.Empty, Имя).Trim();
			}
		}

		/// <summary>
		/// Наименование и местонахождение
		/// </summary>
		[Хранение(false)]
		[Browsable(false)]
		public override string НаименованиеДляПечати {
			get {
				// The same empty-name placeholder rule applies. Otherwise the legal address is
				// appended after a comma only when Адрес.ToString renders it as non-empty, and
				// without it the result equals the form-and-name string.
				if (string.IsNullOrEmpty(Имя))
					return "Коммерческая организация (Не указаны наименование и местонахождение организации)";
				else if (!string.IsNullOrEmpty(Адрес.ToString(ЮридическийАдрес)))
					return string.Format("{0}, {1}",
						string.Format("{0} {1}", ОрганизационноПравоваяФорма != null ? ОрганизационноПравоваяФорма : string.Empty, Имя).Trim(),
						ЮридическийАдрес).Trim();
				else
					return string.Format("{0} {1}",
						ОрганизационноПравоваяФорма != null ? ОрганизационноПравоваяФорма : string.Empty, Имя).Trim();
			}
		}
	}
}
