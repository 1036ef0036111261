namespace БК.МодельДанных.Счета {
	using System.ComponentModel;

	/// <summary>
	/// Класс, описывающий орган государственной или муниципальной власти
	/// </summary>
	[Description("Орган власти")]
	public class ОрганВласти : СубъектПрава {
		/// <summary>
		/// Отдельное реализация, определяющая отображаемое имя в ObservableProperty
		/// </summary>
		[Browsable(false)]
		public override string DisplayName {
			get {
				// The prefix is always shown; a null or empty name yields just "Орган власти: ".
				return string.Format("Орган власти: {0}", Имя);
			}
		}
	}
}
