/*
 * Reads a package XML document into a Report. LoadDeclaration finds the Справка element and hands
 * each section's nodes to a static Read* mapper. Every mapper builds one contract object from one
 * node. All lookups go through Item, Items, Text, Number, Date and Bool, which match child Атрибут
 * elements by their Имя attribute. A missing attribute becomes an empty string, null,
 * DateTime.MinValue or false instead of raising an error, and text that is present but malformed
 * makes the parse throw. The document is the only state, and it is only read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace ZendaRen.SpravkaBK.Reporting.DataAccess
{
    /// <summary>
    /// Читает справку из XML-документа пакета (элемент Пакет с атрибутами пакета и одной Справкой).
    /// Каждое свойство объекта — элемент Атрибут с именем свойства, вложенный объект и элементы коллекции — дочерние элементы своего Атрибута.
    /// </summary>
    public class DeclarationXmlDataAccess
    {
        /// <summary>
        /// The position of each name is cast straight to MovableTypes in ReadMovable, so this order
        /// must match the first six members of that enum. For example, "ГрузовойАвтомобиль" at
        /// index 1 becomes (MovableTypes)1. A name not in the list maps to MovableTypes.Other.
        /// </summary>
        private static readonly string[] ВидыТранспортныхСредств =
        {
            "ЛегковойАвтомобиль", "ГрузовойАвтомобиль", "МототранспортноеСредство", "СельскохозяйственнаяТехника",
            "ВодныйТранспорт", "ВоздушныйТранспорт"
        };

        private readonly XmlDocument _xml;

        /// <param name="xml">XML-документ пакета с одной справкой</param>
        public DeclarationXmlDataAccess(XmlDocument xml)
        {
            _xml = xml;
        }

        /// <summary>
        /// Загружает справку. Списки разделов следуют порядку элементов в документе.
        /// </summary>
        public Report LoadDeclaration()
        {
            // Only the first Справка under the root Пакет is read.
            var справка = _xml.SelectSingleNode("Пакет/Справка");
            // Real estate items come before vehicles in Asset, and both keep document order.
            // TotalCost adds ОбщаяСтоимость over both securities collections and counts a missing
            // value as 0, so 100, 250.5 and a missing value give 350.5.
            var report = new Report
            {
                Addressee = Text(справка, "НаименованиеКадровогоПодразделения"),
                Talker = ReadPerson(Item(справка, "ЛичныеДанныеЗаявителя")),
                Reason = ReadReason(Text(справка, "ОснованиеПодачиСправки")),
                ReportingPeriod = new ReportingPeriod(Date(справка, "ОтчетныйПериодНачало"), Date(справка, "ОтчетныйПериодКонец")),
                ReportDate = Date(справка, "ДатаОтчета"),
                SignDate = Date(справка, "ДатаПодписи"),
                TimeStamp = Date(справка, "МеткаВремени"),
                IsUpdating = Bool(справка, "Уточнение"),
                PrinterName = Text(справка, "НазваниеПринтера"),
                SheetOfAppendixCount = (int?)Number(справка, "КоличествоЛистовПриложения"),
                Profit = new Profit { Source = Items(справка, "Доходы").Select(ReadProfitSource).ToList() },
                Expenses = Items(справка, "Расходы").Select(ReadPurchasing).ToList(),
                Asset = Items(справка, "НедвижимоеИмущество").Select(ReadRealAsset).Cast<Asset>()
                    .Concat(Items(справка, "ТранспортныеСредства").Select(ReadMovable)).ToList(),
                Accounts = Items(справка, "Счета").Select(ReadAccount).ToList(),
                ShareInBusiness = Items(справка, "ЦенныеБумаги").Select(ReadShareInBusiness).ToList(),
                OtherNegotiablePaper = Items(справка, "ИныеЦенныеБумаги").Select(ReadNegotiablePaper).ToList(),
                RealAssetObligation = Items(справка, "НедвижимоеИмуществоВПользовании").Select(ReadRealAssetObligation).ToList(),
                FinancialObligation = Items(справка, "СрочныеОбязательства").Select(ReadFinancialObligation).ToList(),
                TotalCost = Items(справка, "ЦенныеБумаги").Concat(Items(справка, "ИныеЦенныеБумаги"))
                    .Sum(x => Number(x, "ОбщаяСтоимость") ?? 0)
            };
            // Relation and Ownership are set only for these two values. Any other value, including
            // an empty one, leaves them at their defaults, which means the report is on the
            // declarant.
            var заполняетсяНа = Text(справка, "ЗаполняетсяНа");
            if (заполняетсяНа == "НаСупругаИлиСупругу" || заполняетсяНа == "НаНесовершеннолетнегоРебенка")
            {
                var личныеДанные = Item(справка, "ЛичныеДанные");
                report.Relation = ReadPerson(личныеДанные);
                // A child always maps to Child. For a spouse, the Пол attribute in the relation's
                // own identity document decides: "Мужской" gives Husband, and any other value,
                // including empty, gives Wife.
                report.Ownership = заполняетсяНа == "НаНесовершеннолетнегоРебенка" ? Ownership.Child
                    : Text(Item(личныеДанные, "ДокументУдостоверяющийЛичность"), "Пол") == "Мужской" ? Ownership.Husband : Ownership.Wife;
            }
            return report;
        }

        private static SubmitDeclarationReasons ReadReason(string основание)
        {
            // Any value other than the two known strings, including a missing one, counts as
            // RegularYearly.
            return основание == "ВРамкахРассмотренияКандидатаНаГосударственнуюДолжность" ? SubmitDeclarationReasons.Candidate
                : основание == "Иное" ? SubmitDeclarationReasons.Other : SubmitDeclarationReasons.RegularYearly;
        }

        private static Person ReadPerson(XmlNode личныеДанные)
        {
            var документ = Item(личныеДанные, "ДокументУдостоверяющийЛичность");
            var работа = Item(личныеДанные, "МестоРаботы");
            var регистрация = Item(личныеДанные, "Регистрация");
            // When Имеется is not "true", Workplace is empty and Occupation comes from РодЗанятий
            // instead of Должность.
            var имеетсяРабота = Bool(работа, "Имеется");
            var name = new PersonName(Text(документ, "Имя"), Text(документ, "Отчество"), Text(документ, "Фамилия"));
            // ДатаРождения is read twice, once for BirthDay and once for Identity. The same
            // PersonName instance is shared with Identity. Only the type СвидетельствоОРождении
            // gives BirthCertificate, and every other type, including a missing one, gives
            // Passport.
            return new Person
            {
                Name = name,
                BirthDay = Date(документ, "ДатаРождения"),
                Identity = new Identity(
                    Text(документ, "Тип") == "СвидетельствоОРождении" ? IdentityTypes.BirthCertificate : IdentityTypes.Passport,
                    Text(документ, "ОрганВыдавшийДокумент"), Text(документ, "Серия"), Text(документ, "Номер"), name,
                    Date(документ, "ДатаВыдачи"), Date(документ, "ДатаРождения")),
                Workplace = имеетсяРабота ? Text(работа, "НазваниеОрганизации") : string.Empty,
                Occupation = Text(работа, имеетсяРабота ? "Должность" : "РодЗанятий"),
                Pretendent = Text(работа, "ДолжностьПретендуемая"),
                Address = Text(регистрация, "ДляПечати"),
                ReserveDataAddress = ReserveData.Address.SerializeToString(
                    Text(регистрация, "Страна"), Text(регистрация, "Индекс"), Text(регистрация, "Регион"),
                    Text(регистрация, "Район"), Text(регистрация, "Город"), Text(регистрация, "Улица"),
                    Text(регистрация, "Дом"), Text(регистрация, "Корпус"), Text(регистрация, "Строение"),
                    Text(регистрация, "Квартира"), Text(регистрация, "ДополнительнаяИнформация"),
                    Text(регистрация, "ДляПечати"))
            };
        }

        private static ProfitSource ReadProfitSource(XmlNode доход)
        {
            // A missing amount becomes 0. The third argument is true for every income kind except
            // "ИнойДоход".
            return new ProfitSource(Text(доход, "СведениеОДоходе"), Number(доход, "ВеличинаДохода") ?? 0,
                Text(доход, "ВидДохода") != "ИнойДоход")
            {
                ShortName = Text(доход, "КатегорияДохода"),
                Address = Text(Item(доход, "МестонахождениеИмущества"), "ДляПечати")
            };
        }

        private static Purchasing ReadPurchasing(XmlNode расход)
        {
            var вид = Text(расход, "ВидНедвижимогоИмущества");
            // When the real estate kind is present, it decides between land (the kind starts with
            // ЗемельныйУчасток) and other real estate. Otherwise ВидИмущества picks a vehicle, and
            // anything else counts as securities.
            var type = вид.Length > 0
                ? (вид.StartsWith("ЗемельныйУчасток") ? PurchasingAssetTypes.GroundArea : PurchasingAssetTypes.OtherRealAsset)
                : Text(расход, "ВидИмущества") == "ТранспортноеСредство" ? PurchasingAssetTypes.Vehical : PurchasingAssetTypes.CapitalIssues;
            var наименование = Text(расход, "Наименование");
            var адрес = Text(Item(расход, "МестонахождениеИмущества"), "ДляПечати");
            // The description adds the address in parentheses only when there is one, so name "A"
            // with address "B" gives "A (B)". The sum stays null when it is missing.
            return new Purchasing(type, Number(расход, "СуммаСделки"), Text(расход, "ИсточникСредств"),
                Text(расход, "ОснованиеПриобретения"),
                адрес.Length == 0 ? наименование : string.Format("{0} ({1})", наименование, адрес))
            {
                ShortDescription = наименование
            };
        }

        private static RealAsset ReadRealAsset(XmlNode имущество)
        {
            var вид = Text(имущество, "ВидНедвижимогоИмущества");
            // Checks run in order. A prefix ЗемельныйУчасток gives land, and a prefix Жилой or Дач
            // gives a house. Then exact "Квартира" and "Гараж" are tested. Anything else,
            // including empty, is Other.
            return new RealAsset
            {
                Type = вид.StartsWith("ЗемельныйУчасток") ? RealAssetTypes.GroundArea
                    : вид.StartsWith("Жилой") || вид.StartsWith("Дач") ? RealAssetTypes.House
                    : вид == "Квартира" ? RealAssetTypes.Flat
                    : вид == "Гараж" ? RealAssetTypes.Garage : RealAssetTypes.Other,
                Description = Text(имущество, "НаименованиеНедвижимогоИмуществаСПояснением"),
                FormOfOwnership = Text(имущество, "ВидСобственностиДляПечати"),
                Address = Text(Item(имущество, "МестонахождениеИмущества"), "ДляПечати"),
                Area = Text(имущество, "ПлощадьДляПечати"),
                Ground = Text(имущество, "ОснованиеПриобретенияИИсточникСредств")
            };
        }

        private static Asset ReadMovable(XmlNode собственность)
        {
            // IndexOf returns -1 for an unknown or empty kind, and that value is mapped to Other
            // below.
            var index = Array.IndexOf(ВидыТранспортныхСредств, Text(собственность, "ВидТранспортногоСредства"));
            return new Movable
            {
                Type = index < 0 ? MovableTypes.Other : (MovableTypes)index,
                Description = Text(собственность, "НаименованиеИМаркаТранспортногоСредстваДляПечати"),
                FormOfOwnership = Text(собственность, "ВидСобственностиДляПечати"),
                PlaceOfRegistration = Text(собственность, "МестоРегистрации")
            };
        }

        private static Account ReadAccount(XmlNode счет)
        {
            // Date returns DateTime.MinValue when the date is missing, and that is turned into a
            // null OpeningDate.
            var открыт = Date(счет, "ДатаОткрытияСчета");
            return new Account
            {
                LendingAgencyNameAndAddress = Text(счет, "КредитнаяОрганизацияДляПечати"),
                TypeAndCurrency = Text(счет, "ВидСчетаИВалютаДляПечати"),
                OpeningDate = открыт == DateTime.MinValue ? (DateTime?)null : открыт,
                Balance = Number(счет, "ОстатокНаСчете") ?? 0,
                CashDeposit = Text(счет, "СуммаПоступившихСредствДляПечати")
            };
        }

        private static ShareInBusiness ReadShareInBusiness(XmlNode участие)
        {
            var организация = Item(участие, "КоммерческаяОрганизация");
            return new ShareInBusiness
            {
                OrganizationName = Text(организация, "НаименованиеИОрганизационноПравоваяФормаДляПечати"),
                OrganizationAddress = Text(Item(организация, "ЮридическийАдрес"), "ДляПечати"),
                OrganizationCapital = Number(организация, "УставнойКапитал"),
                MarketShare = Text(участие, "ДоляУчастияДляПечати"),
                Grounds = Text(участие, "ОснованиеУчастия")
            };
        }

        private static NegotiablePaper ReadNegotiablePaper(XmlNode бумага)
        {
            // Numeric fields stay null when they are missing, unlike the sums in other mappers
            // that default to 0.
            return new NegotiablePaper
            {
                Type = Text(бумага, "ВидЦеннойБумагиДляПечати"),
                Issuer = Text(бумага, "Эмитент"),
                NominalValue = Number(бумага, "НоминальнаяВеличинаОбязательства"),
                TotalAamount = Number(бумага, "ОбщееКоличество"),
                TotalCost = Number(бумага, "ОбщаяСтоимость")
            };
        }

        private static RealAssetObligation ReadRealAssetObligation(XmlNode пользование)
        {
            // ReadRealAsset runs on the same node, so a usage entry must carry the property
            // attributes, such as kind, address and area, directly.
            return new RealAssetObligation
            {
                Grounds = Text(пользование, "ОснованиеПользования"),
                TypeAndPeriod = Text(пользование, "ВидИСрокиПользованияДляПечати"),
                RealAsset = ReadRealAsset(пользование)
            };
        }

        private static FinancialObligation ReadFinancialObligation(XmlNode обязательство)
        {
            return new FinancialObligation
            {
                Content = string.Format("{0} {1}", Text(обязательство, "ВидОбязательства"), Text(обязательство, "ПоясненияОбязательства")).Trim(),
                CredirorOrDebtor = Text(обязательство, "ВтораяСторонаОбязательства"),
                Grounds = Text(обязательство, "ОснованиеВозникновения"),
                Sum = Number(обязательство, "СуммаОбязательства") ?? 0,
                Size = Number(обязательство, "РазмерОбязательства") ?? 0,
                Conditions = Text(обязательство, "УсловиеОбязательства")
            };
        }

        /// <summary>
        /// Возвращает объект, записанный в Атрибуте с указанным именем.
        /// </summary>
        private static XmlNode Item(XmlNode node, string name)
        {
            // Returns the first child element of the first Атрибут with that Имя, or null. Because
            // a null node passes through as null, chained calls on a missing section end in empty
            // values instead of an exception.
            return node == null ? null : node.SelectSingleNode(string.Format("Атрибут[@Имя=\"{0}\"]/*", name));
        }

        /// <summary>
        /// Возвращает элементы коллекции, записанной в Атрибуте с указанным именем, в порядке документа.
        /// </summary>
        private static IEnumerable<XmlNode> Items(XmlNode node, string name)
        {
            // Returns the child elements of every matching Атрибут in document order. An empty
            // sequence means the collection is absent.
            return node.SelectNodes(string.Format("Атрибут[@Имя=\"{0}\"]/*", name)).Cast<XmlNode>();
        }

        /// <summary>
        /// Возвращает значение Атрибута с указанным именем (пустую строку, если его нет).
        /// </summary>
        private static string Text(XmlNode node, string name)
        {
            // InnerText joins the text of all descendants, so a value is expected to be plain
            // text.
            var attribute = node == null ? null : node.SelectSingleNode(string.Format("Атрибут[@Имя=\"{0}\"]", name));
            return attribute == null ? string.Empty : attribute.InnerText;
        }

        private static double? Number(XmlNode node, string name)
        {
            var text = Text(node, name);
            // Invariant culture expects a dot as the decimal separator. "1234.5" parses, while
            // "1234,5" throws FormatException.
            return text.Length == 0 ? (double?)null : double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static DateTime Date(XmlNode node, string name)
        {
            var text = Text(node, name);
            // DateTime.MinValue marks a missing date; ReadAccount depends on this to detect an
            // absent opening date.
            return text.Length == 0 ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        private static bool Bool(XmlNode node, string name)
        {
            // Only "true" in any letter case counts as true. "1", "да" or a missing value give
            // false.
            return string.Equals(Text(node, name), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
