using System;
using System.Collections.Generic;
using System.Xml;
using ZendaRen.SpravkaBK.Reporting.DataAccess;
using System.Linq;

namespace ZendaRen.SpravkaBK.Reporting
{
	/// <summary>
	/// Total and IsOtherSources both require Source to be non-null. An empty list gives 0 and
	/// false.
	/// </summary>
	[Serializable]
	public class Profit
	{
		public List<ProfitSource> Source { get; set; }
		public double Total
		{
			get
			{
				// Summed as double; for example, values 1000.5 and 200 give 1200.5.
				return Source.Sum(x => x.Value);
			}
		}
		public Boolean IsOtherSources
		{
			get
			{
				// True when at least one source is not the principal one.
				return Source.Where(x => !x.IsPrincipalSource).Count() > 0;
			}
		}
	}

	/// <summary>
	/// Класс, отображающий имущество
	/// </summary>
	[Serializable]
	public abstract class Asset
	{
		/// <summary>
		/// Получает или задает форму собсвенности.
		/// </summary>
		public string FormOfOwnership { get; set; }
		/// <summary>
		/// Получает или задает описание.
		/// </summary>
		public string Description { get; set; }
	}
	/// <summary>
	/// Класс, отображающий недвижимое имущество.
	/// </summary>
	[Serializable]
	public class RealAsset : Asset
	{
		/// <summary>
		/// Получает или задает тип недвижимого имущества.
		/// </summary>
		public RealAssetTypes Type { get; set; }
		/// <summary>
		/// Получает или задает адрес.
		/// </summary>
		public string Address { get; set; }
		/// <summary>
		/// Получает или задает площадь.
		/// </summary>
		public string Area { get; set; }
		/// <summary>
		/// Получает или устанавливает основания.
		/// </summary>
		public string Ground { get; set; }
	}
	/// <summary>
	/// Класс, отображающий движимое имущество.
	/// </summary>
	[Serializable]
	public class Movable : Asset
	{
		/// <summary>
		/// Получает или задает тип движимого имущества.
		/// </summary>
		public MovableTypes Type { get; set; }
		/// <summary>
		/// Получает или задает место регистрации.
		/// </summary>
		public string PlaceOfRegistration { get; set; }
	}
	/// <summary>
	/// Класс, отображающий совершённую сделку.
	/// </summary>
	[Serializable]
	public class Purchasing
	{
		/// <summary>
		/// Получает или задает тип приобретаемого недвижимого имущества.
		/// </summary>
		public PurchasingAssetTypes Type { get; set; }
		/// <summary>
		/// Получает или задает сумму сделки.
		/// </summary>
		public double? AmountOfTransaction { get; set; }
		/// <summary>
		/// Получает или задает источники средств.
		/// </summary>
		public string SourceOfCashResources { get; set; }
		/// <summary>
		/// Получает или устанавливает основания.
		/// </summary>
		public string Grounds { get; set; }
		/// <summary>
		/// Получает или задает описание актива.
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Not set by the constructor, so it stays null until assigned.
		/// </summary>
		public string ShortDescription { get; set; }

		/// <summary>
		/// There is no parameterless constructor; the amount may be null.
		/// </summary>
		public Purchasing(
			PurchasingAssetTypes type,
			double? amountOfTransaction,
			string source,
			string grounds,
			string description)
		{
			Type = type;
			AmountOfTransaction = amountOfTransaction;
			SourceOfCashResources = source;
			Grounds = grounds;
			Description = description;
		}
	}
	/// <summary>
	/// Класс, отображающий счет в банке.
	/// </summary>
	[Serializable]
	public class Account
	{
		/// <summary>
		/// Получает или задает наименование и адрес учреждения.
		/// </summary>
		public string LendingAgencyNameAndAddress { get; set; }
		/// <summary>
		/// Получает или задает вид и валюту счета.
		/// </summary>
		public string TypeAndCurrency { get; set; }
		/// <summary>
		/// Получает или задает дату открытия счета.
		/// </summary>
		public DateTime? OpeningDate { get; set; }
		/// <summary>
		/// Получает или задает остаток на счету.
		/// </summary>
		public double Balance { get; set; }
		/// <summary>
		/// Получает или задает сумму денежного вклада.
		/// </summary>
		public string CashDeposit { get; set; }
		/// <summary>
		/// Only the institution text starts empty. The other strings stay null, Balance starts at 0
		/// and OpeningDate is null.
		/// </summary>
		public Account()
		{
			LendingAgencyNameAndAddress = string.Empty;
		}
	}

	/// <summary>
	/// Класс, отображающий объект доли в организации, с которым связан объект декларации.
	/// </summary>
	[Serializable]
	public class ShareInBusiness
	{
		/// <summary>
		/// Получает или задает наименование и адрес организации.
		/// </summary>
		public string OrganizationName { get; set; }
		/// <summary>
		/// Получает или задает наименование и адрес Адрес.
		/// </summary>
		public string OrganizationAddress { get; set; }
		/// <summary>
		/// Получает или задает уставный капитал организации.
		/// </summary>
		public double? OrganizationCapital { get; set; }
		/// <summary>
		/// Получает или задает долю участия.
		/// </summary>
		public string MarketShare { get; set; }
		/// <summary>
		/// Получает или задает основания.
		/// </summary>
		public string Grounds { get; set; }
		/// <summary>
		/// OrganizationCapital and MarketShare stay null.
		/// </summary>
		public ShareInBusiness()
		{
			OrganizationName = string.Empty;
			OrganizationAddress = string.Empty;
			Grounds = string.Empty;
		}
	}

	/// <summary>
	/// Класс, отображающий прочие ценные бумаги, принадлежащие данному физическому лицу
	/// </summary>
	[Serializable]
	public class NegotiablePaper
	{
		/// <summary>
		/// Получает или задает вид бумаги.
		/// </summary>
		public string Type { get; set; }
		/// <summary>
		/// Получает или задает лицо, выпустившее бумагу.
		/// </summary>
		public string Issuer { get; set; }
		/// <summary>
		/// Получает или задает номинал одной бумаги.
		/// </summary>
		public double? NominalValue { get; set; }
		/// <summary>
		/// Получает или задает общее количество бумаг.
		/// </summary>
		public double? TotalAamount { get; set; }
		/// <summary>
		/// Получает или задает общую стоимость.
		/// </summary>
		public double? TotalCost { get; set; }
		/// <summary>
		/// NominalValue, TotalAamount and TotalCost stay null, which keeps an absent value distinct
		/// from zero.
		/// </summary>
		public NegotiablePaper()
		{
			Type = string.Empty;
			Issuer = string.Empty;
		}
	}
	/// <summary>
	/// Класс, отображающий недвижимое имущество, находящееся в пользовании.
	/// </summary>
	[Serializable]
	public class RealAssetObligation
	{
		/// <summary>
		/// Получает или задает основания пользования.
		/// </summary>
		public string Grounds { get; set; }
		/// <summary>
		/// Получает или задает тип имущества и период пользования им.
		/// </summary>
		public string TypeAndPeriod { get; set; }
		/// <summary>
		/// Получает или задает недвижимое имущество.
		/// </summary>
		public RealAsset RealAsset { get; set; }
	}

	/// <summary>
	/// Класс, отображающий объект обязательства
	/// </summary>
	[Serializable]
	public class FinancialObligation
	{
		/// <summary>
		/// Получает или задает содержание.
		/// </summary>
		public string Content { get; set; }
		/// <summary>
		/// Получает или задает кредитор или должник.
		/// </summary>
		public string CredirorOrDebtor { get; set; }
		/// <summary>
		/// Получает или задает основания возникновения.
		/// </summary>
		public string Grounds { get; set; }
		/// <summary>
		/// Получает или задает сумму обязательства.
		/// </summary>
		public double Sum { get; set; }
		/// <summary>
		/// Получает или задает размер необходимхого платежа.
		/// </summary>
		public double Size { get; set; }
		/// <summary>
		/// Получает или задает условия.
		/// </summary>
		public string Conditions { get; set; }
		/// <summary>
		/// Text fields start empty; Sum and Size start at 0.
		/// </summary>
		public FinancialObligation()
		{
			Content = string.Empty;
			CredirorOrDebtor = string.Empty;
			Grounds = string.Empty;
			Conditions = string.Empty;
		}
	}

	/// <summary>
	/// Структура, отображающая имя и фамилию лица.
	/// </summary>
	[Serializable]
	public struct PersonName
	{
		/// <summary>
		/// The middle part (_second) is what Patronymic returns.
		/// </summary>
		private readonly string _first;
		private readonly string _second;
		private readonly string _last;
		/// <summary>
		/// Имя.
		/// </summary>
		public string FirstName { get { return _first; } }
		/// <summary>
		/// Фамилия.
		/// </summary>
		public string LastName { get { return _last; } }
		/// <summary>
		/// Отчество.
		/// </summary>
		public string Patronymic { get { return _second; } }
		/// <summary>
		/// Фамилия, имя и отчество одной строкой.
		/// </summary>
		public string FullName
		{
			// Order is last, first, patronymic, with single spaces and no trimming. ("F", "P",
			// "L") gives "L F P". A default instance gives only two spaces, because null parts
			// format as empty.
			get { return string.Format("{0} {1} {2}", LastName, FirstName, Patronymic); }
		}
		/// <summary>
		/// Создает новый экземпляр класса <see cref="PersonName"/>.
		/// </summary>
		/// <param name="firstName">Имя.</param>
		/// <param name="secondName">Вторая имя.</param>
		/// <param name="lastName">Фамилия.</param>
		public PersonName(string firstName, string secondName, string lastName)
		{
			this._first = firstName;
			this._second = secondName;
			this._last = lastName;
		}
	}

	/// <summary>
	/// Структура, отображающая удостоверение личности.
	/// </summary>
	[Serializable]
	public struct Identity
	{
		/// <summary>
		/// A default Identity, as set by Person and Report, has null strings and DateTime.MinValue
		/// dates. ToString treats MinValue as no date.
		/// </summary>
		private readonly IdentityTypes _type;
		private readonly string _stateStructure;
		private readonly string _range;
		private readonly string _number;
		private readonly PersonName _name;
		private readonly DateTime _dateOfIssue;
		private readonly DateTime _birthDate;

		/// <summary>
		/// Тип удостоверения.
		/// </summary>
		public IdentityTypes Type { get { return _type; } }
		/// <summary>
		/// Государственный орган, выдавший удостоверение личности.
		/// </summary>
		public string StateStructure { get { return _stateStructure; } }
		/// <summary>
		/// Серия удостоверения личности.
		/// </summary>
		public string Range { get { return _range; } }
		/// <summary>
		/// Номер удостоверения личности.
		/// </summary>
		public string Number { get { return _number; } }
		/// <summary>
		/// Имя.
		/// </summary>
		public PersonName Name { get { return _name; } }
		/// <summary>
		/// Дата выдачи удостоверения личности.
		/// </summary>
		public DateTime DateOfIssue { get { return _dateOfIssue; } }
		/// <summary>
		/// Дата рождения.
		/// </summary>
		public DateTime BirthDate { get { return _birthDate; } }

		/// <summary>
		/// Серия и номер одной строкой.
		/// </summary>
		public string FullNumber
		{
			// No separator: range "AB" and number "123" give "AB123".
			get { return string.Format("{0}{1}", _range, _number); }
		}

		/// <summary>
		/// Удостоверение в строковом виде.
		/// </summary>
		public override string ToString()
		{
			// Any type other than Passport is worded as a birth certificate.
			string identityTypeStr = _type == IdentityTypes.Passport ? "паспорт" : "свидетельство о рождении";

			// Placeholder {5} (", выдан ", or ", выдано " for a birth certificate) comes before
			// the date {3} and the issuer {4}. It appears when either the date or the issuer is
			// present, and the issuer gets a leading comma only after a date. A passport "AB"
			// "123" issued 01.02.2003 by "X" gives "паспорт AB 123, выдан 01.02.2003 г., X";
			// without the date it gives "паспорт AB 123, выдан X".
			return
				string.Format("{0}{1}{2}{5}{3}{4}",
								identityTypeStr,
								!string.IsNullOrEmpty(_range) ? " " + _range : string.Empty,
								!string.IsNullOrEmpty(_number) ? " " + _number : string.Empty,
								_dateOfIssue == DateTime.MinValue ? string.Empty : _dateOfIssue.ToString("dd.MM.yyyy г."),
								!string.IsNullOrEmpty(_stateStructure)
									? string.Format("{0}{1}", _dateOfIssue != DateTime.MinValue ? ", " : string.Empty, _stateStructure)
									: string.Empty,
								!string.IsNullOrEmpty(_stateStructure) || _dateOfIssue != DateTime.MinValue
									? _type == IdentityTypes.BirthCertificate ? ", выдано " : ", выдан "
									: string.Empty
				);
		}

		/// <summary>
		/// Создает новый экземпляр класса <see cref="Identity"/>.
		/// </summary>
		/// <param name="type">Тип.</param>
		/// <param name="stateStructure">Государственный орган, выдавший удостоверение личности.</param>
		/// <param name="range">Серия удостоверения личности.</param>
		/// <param name="number">Номер удостоверения личности.</param>
		/// <param name="name">Имя.</param>
		/// <param name="dateOfIssue">Дата выдачи удостоверения личности.</param>
		/// <param name="birthDate">Дата рождения.</param>
		public Identity(IdentityTypes type, string stateStructure, string range, string number, PersonName name, DateTime dateOfIssue, DateTime birthDate)
		{
			_type = type;
			_stateStructure = stateStructure;
			_range = range;
			_number = number;
			_name = name;
			_dateOfIssue = dateOfIssue;
			_birthDate = birthDate;
		}
	}

	/// <summary>
	/// Класс, отображающий человека.
	/// </summary>
	[Serializable]
	public class Person
	{
		/// <summary>
		/// Фамилия, имя и отчество.
		/// </summary>
		public PersonName Name { get; set; }
		/// <summary>
		/// Дата рождения.
		/// </summary>
		public DateTime BirthDay { get; set; }
		/// <summary>
		/// Удостоверение личности.
		/// </summary>
		public Identity Identity { get; set; }
		/// <summary>
		/// Должность, место работы или учебы.
		/// </summary>
		public string Workplace { get; set; }
		/// <summary>
		/// Род занятий.
		/// </summary>
		public string Occupation { get; set; }
		/// <summary>
		/// Лицо, претендующее на должность.
		/// </summary>
		public string Pretendent { get; set; }
		/// <summary>
		/// Адрес регистрации.
		/// </summary>
		public string Address { get; set; }
		/// <summary>
		/// Адрес проживания.
		/// </summary>
		public string ReserveDataAddress { get; set; }
		/// <summary>
		/// Создает новый эземпляр класса <see cref="Person"/>.
		/// </summary>
		public Person()
		{
			// Pretendent stays null and BirthDay stays at DateTime.MinValue.
			Name = new PersonName();
			this.Identity = new Identity();
			Workplace = string.Empty;
			Occupation = string.Empty;
			Address = string.Empty;
			ReserveDataAddress = string.Empty;
		}
	}

	/// <summary>
	/// Структура, отображающая отчетный период.
	/// </summary>
	[Serializable]
	public struct ReportingPeriod
	{
		/// <summary>
		/// Begin is not checked against End.
		/// </summary>
		private readonly DateTime _begin;
		private readonly DateTime _end;
		/// <summary>
		/// Дата начала отчетного периода.
		/// </summary>
		public DateTime Begin { get { return _begin; } }
		/// <summary>
		/// Дата конца отчетного периода.
		/// </summary>
		public DateTime End { get { return _end; } }
		/// <summary>
		/// Создает новый экземпляр класса <see cref="ReportingPeriod"/>.
		/// </summary>
		/// <param name="begin">Дата начала отчетного периода.</param>
		/// <param name="end">Дата конца отчетного периода.</param>
		public ReportingPeriod(DateTime begin, DateTime end)
		{
			_begin = begin;
			_end = end;
		}
	}

	/// <summary>
	/// Класс, отображающий декларацию о доходах.
	/// </summary>
	[Serializable]
	public class Report
	{
		/// <summary>
		/// Получает или задает информацию о человеке, заполняющем декларацию.
		/// </summary>
		public Person Talker { get; set; }
		/// <summary>
		/// Получает или задает информацию о родственнике.
		/// </summary>
		public Person Relation { get; set; }
		/// <summary>
		/// Получает или задает адресата декларации.
		/// </summary>
		public string Addressee { get; set; }
		/// <summary>
		/// Получает или задает принадлежность декларации.
		/// </summary>
		public Ownership Ownership { get; set; }
		/// <summary>
		/// Получает или задает отчетный период.
		/// </summary>
		public ReportingPeriod ReportingPeriod { get; set; }
		/// <summary>
		/// Получает или задает сведения о доходах.
		/// </summary>
		public Profit Profit { get; set; }
		/// <summary>
		/// Получает или задает совершенные сделки.
		/// </summary>
		public List<Purchasing> Expenses { get; set; }
		/// <summary>
		/// Получает или задает счета.
		/// </summary>
		public List<Account> Accounts { get; set; }
		/// <summary>
		/// Получает или задает имущество.
		/// </summary>
		public List<Asset> Asset { get; set; }
		/// <summary>
		/// Получает или задает долю участия.
		/// </summary>
		public List<ShareInBusiness> ShareInBusiness { get; set; }
		/// <summary>
		/// Получает или задает прочие ценные бумаги.
		/// </summary>
		public List<NegotiablePaper> OtherNegotiablePaper { get; set; }
		/// <summary>
		/// Получает или задает имущество, находящееся в пользовании.
		/// </summary>
		public List<RealAssetObligation> RealAssetObligation { get; set; }
		/// <summary>
		/// Получает или задает обязательства имущественного характера.
		/// </summary>
		public List<FinancialObligation> FinancialObligation { get; set; }
		/// <summary>
		/// Получает или задает общую стоимость.
		/// </summary>
		public double TotalCost { get; set; }
		/// <summary>
		/// Получает или задает количество листов приложения.
		/// </summary>
		public int? SheetOfAppendixCount { get; set; }
		/// <summary>
		/// Получает или задает название принтера, используемого для печати.
		/// </summary>
		public string PrinterName { get; set; }
		/// <summary>
		/// Получает исходный Xml-документ.
		/// </summary>
		public XmlDocument Xml { get { return _xml; } }
		/// <summary>
		/// Получает или задает, обновляет ли сведения данная декларация.
		/// </summary>
		public Boolean IsUpdating { get; set; }
		/// <summary>
		/// Получает или задает временную отметку информации о декларации.
		/// </summary>
		public DateTime TimeStamp { get; set; }
		/// <summary>
		/// Получает или задает основание представления сведений.
		/// </summary>
		public SubmitDeclarationReasons Reason { get; set; }
		/// <summary>
		/// Получает или задает дату подписания.
		/// </summary>
		public DateTime SignDate { get; set; }
		/// <summary>
		/// Получает или задает дату справки резервных данных.
		/// </summary>
		public DateTime ReportDate { get; set; }
		/// <summary>
		/// Создает новый экземпляр класса <see cref="Report"/>.
		/// </summary>
		public Report()
		{
			// Only Talker, Addressee and Ownership get defaults. Relation, Profit and every list
			// stay null until LoadFromXml, so reading Profit.Total on a fresh instance throws.
			Addressee = string.Empty;
			Talker = new Person();
			Talker.Name = new PersonName();
			Talker.Identity = new Identity();
			Talker.Workplace = string.Empty;
			Talker.Occupation = string.Empty;
			Talker.Address = string.Empty;
			Talker.ReserveDataAddress = string.Empty;
			Talker.BirthDay = new DateTime();
			Ownership = Ownership.Self;
		}
		/// <summary>
		/// Загружает справку из XML-документа.
		/// </summary>
		/// <param name="xml">Исходный XML-документ.</param>
		/// <exception cref="UnsupportedAssetException">При обнаружении объекта неизвестного типа.</exception>
		public void LoadFromXml(string xml)
		{
			// _xml is replaced before parsing. If loading fails, Xml no longer holds the earlier
			// document, while the other properties keep their earlier values.
			_xml = new XmlDocument { XmlResolver = null };
			_xml.LoadXml(xml);
			var dataAccess = new DeclarationXmlDataAccess(_xml);
			var r = dataAccess.LoadDeclaration();
			// Every property is copied one by one from the loaded instance. A property added to
			// Report must be added here too, or it keeps its earlier value after loading.
			Talker = r.Talker;
			Relation = r.Relation;
			Addressee = r.Addressee;
			Profit = r.Profit;
			Ownership = r.Ownership;
			Expenses = r.Expenses;
			Asset = r.Asset;
			Accounts = r.Accounts;
			ShareInBusiness = r.ShareInBusiness;
			OtherNegotiablePaper = r.OtherNegotiablePaper;
			RealAssetObligation = r.RealAssetObligation;
			FinancialObligation = r.FinancialObligation;
			ReportingPeriod = r.ReportingPeriod;
			IsUpdating = r.IsUpdating;
			TimeStamp = r.TimeStamp;
			Reason = r.Reason;
			TotalCost = r.TotalCost;
			SignDate = r.SignDate;
			ReportDate = r.ReportDate;
			SheetOfAppendixCount = r.SheetOfAppendixCount;
			PrinterName = r.PrinterName;
		}
		/// <summary>
		/// Excluded from serialization, so a deserialized Report has Xml null.
		/// </summary>
		[NonSerialized]
		private XmlDocument _xml;
	}
}
