namespace БК.МодельДанных.Управление {
	/// <summary>
	/// Атрибут, описывающий, печатать ли поле
	/// </summary>
	[global::System.AttributeUsageAttribute(System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	internal class ПечатьAttribute : System.Attribute {
		/// <summary>
		/// Shared ready-made instances for printing on and off.
		/// </summary>
		public static ПечатьAttribute Да = new ПечатьAttribute(true);
		public static ПечатьAttribute Нет = new ПечатьAttribute(false);

		/// <summary>
		/// Печатать или нет
		/// </summary>
		public bool Печать { get; private set; }

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		/// <param name="печать">true - печатать</param>
		public ПечатьAttribute(bool печать) {
			this.Печать = печать;
		}

		/// <summary>
		/// Конструктор с параметрами по умолчанию
		/// </summary>
		public ПечатьAttribute() {
			// A bare [Печать] means the property is printed, as used on the print-only properties
			// of the model.
			this.Печать = true;
		}

		public override string ToString() {
			// Shows the flag as "Да" or "Нет" rather than True or False.
			if (!Печать)
				return "Нет";
			return "Да";
		}
	}
}
