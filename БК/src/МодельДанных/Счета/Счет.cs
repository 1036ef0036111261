using System;

namespace БК.МодельДанных.Счета {
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Xml.Serialization;

	using log4net;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.ObjectModel.DataProcessing;

	using Converters;
	using МодельДанных.Управление;

	/// <summary>
	/// Класс, описывающий банковские (расчётные, текущие, ссудные и т.д.) счета,
	/// расчётные и иные документы, открытые в банке или иной кредитной организации
	/// </summary>
	[Description("Счет")]
	[XmlRoot("Счет")]
	public class Счет : SerializableObject {
		/// <summary>
		/// Текущий LOGGER приложения
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

		#region Поля со значениями по умолчанию

		/// <summary>
		/// Расширение свойства Счет.ВалютаСчета
		/// </summary>
		public static readonly DependencyProperty СвойствоВалютаСчета =
			DependencyProperty.Register("ВалютаСчета", typeof(string), typeof(Счет),
			new FrameworkPropertyMetadata("Рубль"));

		/// <summary>
		/// Расширение свойства Счет.ВидСчета
		/// </summary>
		public static readonly DependencyProperty СвойствоВидСчета =
			DependencyProperty.Register("ВидСчета", typeof(string), typeof(Счет),
			new FrameworkPropertyMetadata("Депозитный"));

		/// <summary>
		/// Расширение свойства Счет.ДатаОткрытияСчета
		/// </summary>
		public static readonly DependencyProperty СвойствоДатаОткрытияСчета =
			DependencyProperty.Register("ДатаОткрытияСчета", typeof(DateTime), typeof(Счет),
			new FrameworkPropertyMetadata(default(DateTime)));

		/// <summary>
		/// Расширение свойства Счет.Пояснения
		/// </summary>
		public static readonly DependencyProperty СвойствоПояснения =
			DependencyProperty.Register("Пояснения", typeof(string), typeof(Счет),
				new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Расширения свойства Счет.СуммаНеПревышаетОбщийДоход
		/// </summary>
		public static readonly DependencyProperty СвойствоСуммаНеПревышаетОбщийДоход =
			DependencyProperty.Register("СуммаНеПревышаетОбщийДоход", typeof(bool), typeof(Счет),
			new FrameworkPropertyMetadata(false, new PropertyChangedCallback((d, e) => {
				// The callback runs on every change but clears the received sum only when the flag
				// becomes true. Clearing it keeps a hidden field from holding a stale value.
				// Unticking the flag does not restore the old sum.
				Счет счет = (Счет)d;
				if (счет.СуммаНеПревышаетОбщийДоход) {
					счет.СуммаПоступившихСредств = null;
				}
			})));

		/// <summary>
		/// Расширение свойства Счет.СуммаПоступившихСредств
		/// </summary>
		public static readonly DependencyProperty СвойствоСуммаПоступившихСредств =
			DependencyProperty.Register("СуммаПоступившихСредств", typeof(decimal?), typeof(Счет),
			new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Расширение свойства Счет.НомерВыписки
		/// </summary>
		public static readonly DependencyProperty СвойствоНомерВыписки =
			DependencyProperty.Register("НомерВыписки", typeof(string), typeof(Счет),
			new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Расширение свойства Счет.ДатаВыписки
		/// </summary>
		public static readonly DependencyProperty СвойствоДатаВыписки =
			DependencyProperty.Register("ДатаВыписки", typeof(DateTime), typeof(Счет),
			new FrameworkPropertyMetadata(default(DateTime)));

		/// <summary>
		/// Расширение свойства Счет.КоличествоЛистовВыписки
		/// </summary>
		public static readonly DependencyProperty СвойствоКоличествоЛистовВыписки =
			DependencyProperty.Register("КоличествоЛистовВыписки", typeof(uint?), typeof(Счет),
			new FrameworkPropertyMetadata(null));

		#endregion

		/// <summary>
		/// Валюта счета
		/// </summary>
		[DisplayName("Валюта счета")]
		[DispId(203)]
		[Классификатор("Валюта")]
		public string ВалютаСчета {
			get {
				return (string)GetValue(СвойствоВалютаСчета);
			}
			set {
				SetValue(СвойствоВалютаСчета, value);
			}
		}

		/// <summary>
		/// Вид счета
		/// </summary>
		[DisplayName("Вид счета")]
		[Классификатор("Счет:ВидСчета")]
		[DispId(202)]
		[UpdateSourceTrigger(System.Windows.Data.UpdateSourceTrigger.LostFocus)]
		public string ВидСчета {
			get {
				return (string)GetValue(СвойствоВидСчета);
			}
			set {
				SetValue(СвойствоВидСчета, value);
			}
		}

		/// <summary>
		/// Дата открытия счета
		/// </summary>
		[DispId(204)]
		[DisplayName("Дата открытия счета")]
		[XmlDateTime("yyyy-MM-dd")]
		public DateTime ДатаОткрытияСчета {
			get {
				return (DateTime)GetValue(СвойствоДатаОткрытияСчета);
			}
			set {
				SetValue(СвойствоДатаОткрытияСчета, value);
			}
		}

		/// <summary>
		/// Наименование и адрес банка или иной кредитной организации,
		/// в которой открыт счет лица
		/// </summary>
		[Классификатор("Банки", "BanksClassifier.xml")]
		[DisplayName("Наименование и адрес банка или иной кредитной организации")]
		[DispId(200)]
		[MinLines(5)]
		public string КредитнаяОрганизация { get; set; }

		/// <summary>
		/// Остаток на счете на дату представления справки (в валюте счета), руб.
		/// </summary>
		[DispId(205)]
		[DisplayName("Остаток на счете")]
		public decimal? ОстатокНаСчете { get; set; }

		/// <summary>
		/// Пояснения
		/// </summary>
		[Сноска(Константы.ПолеНеобязательноеДляЗаполнения)]
		[DispId(201)]
		public string Пояснения {
			get {
				return (string)GetValue(СвойствоПояснения);
			}
			set {
				SetValue(СвойствоПояснения, value);
			}
		}

		/// <summary>
		/// Признак того, что общая сумма денежных средств, поступивших на счет(а),
		/// не превышает общий доход лица и его супруги за отчетный период и два предшествующих ему года.
		/// Таким образом, выписка(-и) по счету(-ам) не требуется
		/// </summary>
		[DisplayName("Общая сумма денежных поступлений на счет не превышает общий доход лица и его супруга (супруги) за отчетный период и два предшествующих ему года")]
		[DispId(207)]
		[RefreshProperties(RefreshProperties.All)]
		[TypeConverter(typeof(БК.Converters.BooleanConverter))]
		public bool СуммаНеПревышаетОбщийДоход {
			get {
				return (bool)GetValue(СвойствоСуммаНеПревышаетОбщийДоход);
			}
			set {
				SetValue(СвойствоСуммаНеПревышаетОбщийДоход, value);
			}
		}

		/// <summary>
		/// Сумма поступивших средств
		/// </summary>
		[DisplayName("Сумма поступивших средств")]
		[TypeConverter(typeof(System.ObjectModel.DataProcessing.Converters.DecimalConverter))]
		[DispId(207)]
		public decimal? СуммаПоступившихСредств {
			get {
				return (decimal?)GetValue(СвойствоСуммаПоступившихСредств);
			}
			set {
				SetValue(СвойствоСуммаПоступившихСредств, value);
			}
		}

		/// <summary>
		/// Номер выписки
		/// </summary>
		[DisplayName("Номер выписки")]
		[DispId(208)]
		[Сноска(Константы.ПолеНеобязательноеДляЗаполнения)]
		public string НомерВыписки {
			get {
				return (string)GetValue(СвойствоНомерВыписки);
			}
			set {
				SetValue(СвойствоНомерВыписки, value);
			}
		}

		/// <summary>
		/// Дата выписки
		/// </summary>
		[DispId(209)]
		[DisplayName("Дата выписки")]
		[XmlDateTime("yyyy-MM-dd")]
		public DateTime ДатаВыписки {
			get {
				return (DateTime)GetValue(СвойствоДатаВыписки);
			}
			set {
				SetValue(СвойствоДатаВыписки, value);
			}
		}

		/// <summary>
		/// Количество листов в выписке
		/// </summary>
		[DisplayName("Количество листов выписки")]
		[DispId(210)]
		public uint? КоличествоЛистовВыписки {
			get {
				return (uint?)GetValue(СвойствоКоличествоЛистовВыписки);
			}
			set {
				SetValue(СвойствоКоличествоЛистовВыписки, value);
			}
		}

		/// <summary>
		/// With the flag set, the four statement fields are removed from the descriptor list, so
		/// editors built from it do not show them. RefreshProperties.All on the flag makes the
		/// property grid request this list again after each toggle.
		/// </summary>
		public override IList<PropertyDescriptor> GetProperties(Attribute[] attributes) {
			var retval = base.GetProperties(attributes);

			if (this.СуммаНеПревышаетОбщийДоход) {
				RemoveDescriptor(retval, СвойствоСуммаПоступившихСредств.Name);
				RemoveDescriptor(retval, СвойствоНомерВыписки.Name);
				RemoveDescriptor(retval, СвойствоДатаВыписки.Name);
				RemoveDescriptor(retval, СвойствоКоличествоЛистовВыписки.Name);
			}
			return retval;
		}

		/// <summary>
		/// Возвращает вид счета и валюту вместе
		/// </summary>
		[Хранение(false)]
		[Browsable(false)]
		[Печать]
		public string ВидСчетаИВалютаДляПечати {
			get {
				// Neither part has a placeholder; a null kind prints as empty text, e.g. ",
				// Рубль".
				return string.Format("{0}, {1}", ВидСчета, ВалютаСчета);
			}
		}

		/// <summary>
		/// Возвращает банк, пояснения о счете, дату открытия
		/// </summary>
		[Хранение(false)]
		[Печать]
		[Browsable(false)]
		public string КредитнаяОрганизацияДляПечати {
			get {
				return string.Format("{0} {1}", this.КредитнаяОрганизация, this.Пояснения);
			}
		}

		public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null) {
			var items = new List<Tuple<DataErrorInfoState, string, string, object>>();

			// Base errors come first, then the date checks of this class.
			items.AddRange(base.Validate(context));

			// дата открытия счета
			if (this.ДатаОткрытияСчета != DateTime.MinValue && this.ДатаОткрытияСчета > DateTime.Today) {
				// MinValue is the registered default and means the date was never entered, so it
				// is skipped. Only a set date later than today is an error.
				items.Add(Tuple.Create(DataErrorInfoState.Error, "Дата не может быть больше текущей.", СвойствоДатаОткрытияСчета.Name, (object)this));
			}
			// дата выписки
			if (this.ДатаВыписки != DateTime.MinValue && this.ДатаВыписки > DateTime.Today) {
				// Same rule as for the opening date.
				items.Add(Tuple.Create(DataErrorInfoState.Error, "Дата не может быть больше текущей.", СвойствоДатаВыписки.Name, (object)this));
			}
			return items.ToArray();
		}

		public override string getFrendlyName() {
			// Puts the bank with notes, the kind with currency, and the opening date in
			// parentheses after the base name. An unset date shows its placeholder text instead.
			return string.Format("{0} ({1} {2}, {3})",
				base.getFrendlyName(), КредитнаяОрганизацияДляПечати, ВидСчетаИВалютаДляПечати,
				ДатаОткрытияСчетаДляПечати);
		}

		/// <summary>
		/// Возвращает дату открытия счёта строкой
		/// </summary>
		[Хранение(false)]
		[Browsable(false)]
		[Печать]
		public string ДатаОткрытияСчетаДляПечати {
			get {
				// MinValue is the registered default, so it means the date was not entered.
				if (ДатаОткрытияСчета == DateTime.MinValue) {
					return "(Не указана дата открытия счёта)";
				} else {
					return ДатаОткрытияСчета.ToString("dd.MM.yyyy");
				}
			}
		}

		/// <summary>
		/// Расширение свойства ДатаОткрытияСчетаДляПечати,
		/// при обнаружении ошибки выделяется красным цветом
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public System.Windows.Controls.TextBlock ДатаОткрытияСчетаДляОтображения {
			get {
				if (ДатаОткрытияСчета == DateTime.MinValue) {
					// A new TextBlock is built on every read. The unset case wraps and is red,
					// marking the missing date.
					return new TextBlock() { Text = "(Не указана дата открытия счёта)", TextWrapping = System.Windows.TextWrapping.Wrap, Foreground = System.Windows.Media.Brushes.Red };
				} else {
					return new TextBlock() { Text = ДатаОткрытияСчета.ToString("dd.MM.yyyy") };
				}
			}
		}

		/// <summary>
		/// Возвращает сумму поступивших средств, номер выписки, дату выписки,
		/// количество листов в выписке
		/// </summary>
		[Хранение(false)]
		[Browsable(false)]
		public string СуммаПоступившихСредствДляПечати {
			get {
				// Empty when there is no sum, or when the flag says statements are not needed.
				if (!СуммаПоступившихСредств.HasValue || СуммаНеПревышаетОбщийДоход) {
					return string.Empty;
				} else {
					// Spaces in the number pattern are literals and are emitted even before the
					// first digit, so the text is trimmed. For example, 1234567.5 gives "1 234
					// 567" with a non-breaking space before the last three digits. Then ".50"
					// follows, in the culture's decimal separator. A statement number that is
					// blank after trimming drops the whole "№ …" part. A missing date or sheet
					// count gets a placeholder. ЛистеИлиЛистах receives the count even when it is
					// null.
					return string.Format("{0} / выписка{1} от {2} на {3} {4}",
						СуммаПоступившихСредств.Value.ToString("### ### ###\u00A0##0.00").TrimIfNotNull(),
						string.IsNullOrEmpty(НомерВыписки.TrimIfNotNull()) ? string.Empty : string.Format(" № {0}", НомерВыписки.TrimIfNotNull()),
						ДатаВыписки == default(DateTime) ? "(не указана дата выписки)" : ДатаВыписки.ToString("dd.MM.yyyy"),
						КоличествоЛистовВыписки.HasValue ? КоличествоЛистовВыписки.Value.ToString() : "(не указано число листов выписки)", ЛистеИлиЛистах.ToString(КоличествоЛистовВыписки));
				}
			}
		}

		/// <summary>
		/// Возвращает остаток на счете
		/// </summary>
		[XmlIgnore]
		[Хранение(false)]
		[Browsable(false)]
		public string ОстатокНаСчетеДляПечати {
			get {
				if (!ОстатокНаСчете.HasValue) {
					return string.Empty;
				} else {
					// Same pattern and trim as the received sum; no value gives empty text, not
					// zero.
					return ОстатокНаСчете.Value.ToString("### ### ###\u00A0##0.00").TrimIfNotNull();
				}
			}
		}
	}
}
