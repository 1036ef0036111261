namespace БК.МодельДанных.Управление {
	/// <summary>
	/// Атрибут, описывающий класс объекта.
	/// </summary>
	[global::System.AttributeUsageAttribute(System.AttributeTargets.All, AllowMultiple = true)]
	internal class ОписаниеAttribute : System.Attribute {
		/// <summary>
		/// Падеж
		/// </summary>
		public Падеж Падеж { get; private set; }

		/// <summary>
		/// Описание текста
		/// </summary>
		public string Описание { get; private set; }

		/// <summary>
		/// AllowMultiple lets one target carry a separate text for each case.
		/// </summary>
		public ОписаниеAttribute(Падеж падеж, string описание) {
			this.Падеж = падеж;
			this.Описание = описание;
		}

		/// <summary>
		/// Without a case, the text is taken as the nominative form.
		/// </summary>
		public ОписаниеAttribute(string описание) : this(Падеж.Именительный, описание) { }
	}
}
