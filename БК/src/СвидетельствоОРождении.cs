/*
 * Validates a birth certificate as an identity document. The base class's checks run first, then
 * the birth and issue dates are checked against today and against each other, and finally the
 * series and number checks are appended, all returned as one array of (state, message, property,
 * object) tuples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;

namespace БК
{
	using System.ObjectModel.DataProcessing;

	#region Паспорта

	[Serializable]
	internal sealed class СвидетельствоОРождении : ДокументУдостоверяющийЛичность
	{
		/// <summary>
		/// The logger is named by the class's short name, not its namespace-qualified name.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);

		#region ДокументУдостоверяющийЛичность implementation

		public override ТипДокументаУдостоверяющегоЛичность Тип => ТипДокументаУдостоверяющегоЛичность.СвидетельствоОРождении;

		#endregion

		public СвидетельствоОРождении()
		{
		}

		public СвидетельствоОРождении(ДокументУдостоверяющийЛичность source) : base(source)
		{
		}

		public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
		{
			var result = new List<Tuple<DataErrorInfoState, string, string, object>>();
			result.AddRange(base.Validate(context));

			// DateTime.MinValue marks an unfilled date, and later checks skip it so that an empty
			// field yields only this error.
			if(ДатаРождения == DateTime.MinValue)
			{
				result.Add(Tuple.Create(DataErrorInfoState.Error, "Не заполнено значение.", "ДатаРождения", (object)this));
			}
			DateTime сегодня = DateTime.Today;
			var четырнадцатьЛетНазад = сегодня.AddYears(-14);
			// The comparison is inclusive, so a child whose fourteenth birthday is today already
			// gets the warning.
			if(ДатаРождения != DateTime.MinValue && ДатаРождения <= четырнадцатьЛетНазад)
			{
				result.Add(Tuple.Create(DataErrorInfoState.Warning, "Возраст не может быть больше 14 лет (исходя из того, что не указан паспорт)", "ДатаРождения", (object)this));
			}
			if(ДатаРождения != DateTime.MinValue && ДатаРождения > DateTime.Today)
			{
				result.Add(Tuple.Create(DataErrorInfoState.Warning, "Дата не может быть больше текущей.", "ДатаРождения", (object)this));
			}
			if(ДатаВыдачи != DateTime.MinValue && ДатаВыдачи > DateTime.Today)
			{
				result.Add(Tuple.Create(DataErrorInfoState.Warning, "Дата не может быть больше текущей.", "ДатаВыдачи", (object)this));
			}
			if(ДатаВыдачи == DateTime.MinValue)
			{
				result.Add(Tuple.Create(DataErrorInfoState.Error, "Не заполнено значение.", "ДатаВыдачи", (object)this));
			}
			// An empty birth date is MinValue, so no issue date can be earlier and no warning
			// appears.
			if(ДатаВыдачи < ДатаРождения && ДатаВыдачи != DateTime.MinValue)
			{
				result.Add(Tuple.Create(DataErrorInfoState.Warning, "Дата выдачи не может быть меньше, чем дата рождения.", "ДатаВыдачи", (object)this));
			}
			result.AddRange(ПроверитьСерию(Серия));
			result.AddRange(ПроверитьНомер(Номер));
			return result.ToArray();
		}
	}

	#endregion
}
