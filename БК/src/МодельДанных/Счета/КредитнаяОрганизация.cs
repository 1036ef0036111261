namespace БК.МодельДанных.Счета {
	using System.ComponentModel;

	/// <summary>
	/// Класс, описывающий кредитное учреждение
	/// </summary>
	[Description("Кредитная организация")]
	[Код("субъект")]
	public class КредитнаяОрганизация : ЮридическоеЛицо {
		/// <summary>
		/// Отдельное реализация, определяющая отображаемое имя в ObservableProperty
		/// </summary>
		[Browsable(false)]
		public override string DisplayName {
			get {
				// The prefix is always shown; string.Format renders a null name as empty text.
				return string.Format("Кредитная организация: {0}", Имя);
			}
		}
	}
}
