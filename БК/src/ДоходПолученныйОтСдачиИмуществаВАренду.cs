using System;
using System.ComponentModel;
using System.Windows.Documents;
using System.Xml.Serialization;
using БК.МодельДанных.Доходы;

namespace БК
{
	/// <summary>
	/// Shares the "Доход" XML root with the other income types. The category text and income kind
	/// are fixed by this type and not stored.
	/// </summary>
	[XmlRoot("Доход")]
	[Description("Доход, полученный от сдачи иного имущества в аренду")]
	public class ДоходПолученныйОтСдачиИмуществаВАренду : ДоходСвязанныйСИмуществом
	{
		#region КатегорииДохода Members

		/// <summary>
		/// Свойство "КатегорияДохода".
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		[ReadOnly(true)]
		public override String КатегорияДохода
		{
			get
			{
				return String.Format("Доход, полученный от сдачи имущества в аренду");
			}
			set
			{
				// The category is fixed for this type. XmlIgnore keeps the serializer from ever
				// calling this setter.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Свойство "ВидИногоДохода".
		/// </summary>
		[Код("иной")]
		[Browsable(false)]
		public override ВидИногоДохода ВидИногоДохода
		{
			get { return БК.ВидИногоДохода.ДоходПолученныйОтСдачиИмуществаВАренду; }
		}

		[Browsable(false)]
		[XmlIgnore]
		public override Inline КатегорияДоходаДляОтображения
		{
			get
			{
				// A new Span is built on each read because a WPF inline can belong to only one
				// parent.
				return new Span
				{
					Inlines =
						{
							new Run("Доход, полученный от "),
							new Bold(new Run("сдачи имущества в аренду"))
						}
				};
			}
		}

		#endregion

		#region .ctor

		/// <summary>
		/// Создает <see cref="ДоходПолученныйОтСдачиИмуществаВАренду"/>.
		/// </summary>
		public ДоходПолученныйОтСдачиИмуществаВАренду()
		{
		}

		/// <summary>
		/// Создает <see cref="ДоходПолученныйОтСдачиИмуществаВАренду"/> с фильтром для свойств объекта.
		/// </summary>
		/// <param name="filter">Тип, свойства которого следует оставить в сериализованном объекте.</param>
		public ДоходПолученныйОтСдачиИмуществаВАренду(Type filter)
			: base(filter)
		{
		}

		#endregion
	}
}
