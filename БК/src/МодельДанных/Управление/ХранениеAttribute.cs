namespace БК.МодельДанных.Управление {
	/// <summary>
	/// Атрибут, описывающий, должно ли поле сохраняться в файл.
	/// </summary>
	internal class ХранениеAttribute : System.Attribute {
		/// <summary>
		/// Хранять или нет
		/// </summary>
		public bool Хранение { get; private set; }

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		/// <param name="хранение">true - хранить</param>
		public ХранениеAttribute(bool хранение) {
			// With no AttributeUsage, the language defaults apply: any target, one per target,
			// inherited. [Хранение(false)] marks computed print-only properties so they are not
			// saved.
			this.Хранение = хранение;
		}

		/// <summary>
		/// Конструктор с параметрами по умолчанию
		/// </summary>
		public ХранениеAttribute() {
			// A bare [Хранение] means the property is stored.
			this.Хранение = true;
		}

		public override string ToString() {
			if (!Хранение)
				return "Нет";
			return "Да";
		}
	}
}
