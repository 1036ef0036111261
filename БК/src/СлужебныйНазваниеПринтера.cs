using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace БК
{
	/// <summary>
	/// Служебный доход с названием принтера.
	/// </summary>
	[Obsolete("Для совместимости с отладочными справками, созданными в период 10-11.2015")]
	[Description("СлужебныйНазваниеПринтера")]
	[XmlRoot("Доход")]
	public class СлужебныйНазваниеПринтера : Доход
	{
		/// <summary>
		/// Вид дохода.
		/// </summary>
		[ReadOnly(true)]
		[Код("вид")]
		[Browsable(false)]
		public override ВидДохода ВидДохода
		{
			// The getter ignores instance state and always reports the printer-name service kind.
			get { return ВидДохода.СлужебныйНазваниеПринтера; }
			// The kind is fixed by this class, so assigning it always throws instead of changing
			// the value.
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Фильтрация атрибутов.
		/// </summary>
		/// <param name="attributes">Атрибуты.</param>
		/// <returns>Атрибуты без изменений.</returns>
		protected override IList<Attribute> FilterAttributes(IList<Attribute> attributes)
		{
			// The list is returned as given: no attribute is removed or added for this income.
			return attributes;
		}

        /// <summary>
        /// Конструктор.
        /// </summary>
        public СлужебныйНазваниеПринтера()
        { }

        /// <summary>
        /// Constuctor.
        /// </summary>
        /// <param name="filterType">Filter.</param>
        public СлужебныйНазваниеПринтера(Type filterType)
            : base(filterType)
        { }
	}
}
