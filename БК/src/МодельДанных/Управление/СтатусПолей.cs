namespace БК.МодельДанных.Управление {
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Media;

	/// <summary>
	/// Представляет тип данных "СтатусПолей"
	/// </summary>
	public class СтатусПолей : ObservableCollection<СтатусПолей> {
		/// <summary>
		/// Every new status starts with the window text brush and sort number 0. The font weight
		/// keeps its default.
		/// </summary>
		public СтатусПолей() {
			this.Foreground = SystemColors.WindowTextBrush;
			this.OrderN = 0;
		}
		/// <summary>
		/// Предоставляет объект, в котором содержится значение данного свойства
		/// </summary>
		public object Источник { get; set; }
		/// <summary>
		/// Возвращает или задает имя свойства объекта
		/// </summary>
		public string Поле { get; set; }
		/// <summary>
		/// Возвращает или задает код, обозначающий статус свойства объекта
		/// </summary>
		public string Статус { get; set; }
		/// <summary>
		/// Значение свойства
		/// </summary>
		public object Значение { get; set; }
		/// <summary>
		/// Толщину шрифта выводимого значения
		/// </summary>
		public FontWeight FontWeight { get; set; }
		/// <summary>
		/// Цвет шрифта выводимого значения
		/// </summary>
		public Brush Foreground { get; set; }
		/// <summary>
		/// Номер сортировки при выводе
		/// </summary>
		public int OrderN { get; set; }
		/// <summary>
		/// Строковое представление OrderN
		/// </summary>
		public string Order {
			get {
				// Источник must be set before Order is read, because ToString is called on it. The
				// number is right-aligned to width 3, so source "X" with OrderN 5 gives "X=  5".
				return string.Format("{0}={1,3}", this.Источник.ToString(), this.OrderN);
			}
			// Assignments are ignored. Order is always derived from Источник and OrderN.
			set {
			}
		}
	}
}
