/*
 * Defines the certificate filed for the applicant's spouse. It has a fixed FillingFor value, a
 * per-instance section tree laid out like the child certificate's but with spouse titles and its
 * own first page, and a context menu that deletes it from the package. It keeps the spouse's sex
 * opposite to the applicant's: whenever the applicant's personal-data object reports any property
 * change and the applicant's sex is set, the spouse's sex is overwritten. The constructor turns
 * off editing of the declarant's private data and of the applicant's sex kind, and records the
 * package's own-certificate as the applicant's.
 */
namespace БК {
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;
    using log4net;

    /// <summary>
    /// Shares the Справка root element with the other certificate types; the ЗаполняетсяНа value
    /// tells them apart.
    /// </summary>
    [XmlRoot("Справка")]
    public sealed class СправкаНаСупругаИлиСупругу: Справка {
        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Built per instance before the base constructor runs, so each spouse certificate has its
        /// own Раздел objects. Pages after the first reuse the same page Uris and help keys as the
        /// child certificate, so FindSectionByUri resolves them to the matching section in this
        /// tree only.
        /// </summary>
        readonly Раздел[] SectionsInternal = {
                                                 new Раздел("Информация о супруге", "/БК;component/Страницы/GeneralInformation_ForSpouse.xaml", "Изображение:Заявитель", "Раздел:ИнформацияОСупруге"),
                                                 new Раздел("Раздел 1. Сведения о доходах супруги (супруга)", "/БК;component/Страницы/Доходы.xaml", "Изображение:Доходы", "Раздел:СведенияОДоходах"),
                                                 new Раздел("Раздел 2. Сведения о расходах супруги (супруга)", "/БК;component/Страницы/Расходы.xaml", "Изображение:СведенияОРасходах", "Раздел:СведенияОРасходах"),
                                                 new Раздел("Раздел 3. Сведения об имуществе супруги (супруга)", "/БК;component/Страницы/Имущество.xaml", "Изображение:СведенияОИмуществе", "Раздел:СведенияОбИмуществе") {
                                                                                                                                                                                                     new Раздел("3.1. Недвижимое имущество", "/БК;component/Страницы/НедвижимоеИмущество.xaml", "Изображение:НедвижимоеИмущество", "Раздел:НедвижимоеИмущество"),
                                                                                                                                                                                                     new Раздел("3.2. Транспортные cредства", "/БК;component/Страницы/ТранспортныеСредства.xaml", "Изображение:ТранспортныеСредства", "Раздел:ТранспортныеСредства")
                                                                                                                                                                                                 },
                                                 new Раздел("Раздел 4. Сведения о счетах в банках и иных кредитных организациях супруги (супруга)", "/БК;component/Страницы/СведенияОСчетахВБанкахИИныхКредитныхОрганизациях.xaml", "Изображение:СведенияОСчетахВБанкахИИныхКредитныхОрганизациях", "Раздел:СведенияОСчетахВБанкахИИныхКредитныхОрганизациях"),
                                                 new Раздел("Раздел 5. Сведения о ценных бумагах супруги (супруга)", "/БК;component/Страницы/СведенияОЦенныхБумагах.xaml", "Изображение:СведенияОЦенныхБумагах") {
                                                                                                                                                                                                                       new Раздел("5.1 Акции и иное участие в коммерческих организациях и фондах", "/БК;component/Страницы/АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах.xaml", "Изображение:Акции", "Раздел:АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах"),
                                                                                                                                                                                                                       new Раздел("5.2 Иные ценные бумаги", "/БК;component/Страницы/ИныеЦенныеБумаги.xaml", "Изображение:ИныеЦенныеБумаги", "Раздел:СведенияОЦенныхБумагах")
                                                                                                                                                                                                                   },
                                                 new Раздел("Раздел 6. Сведения об обязательствах имущественного характера супруги (супруга)", "/БК;component/Страницы/Обязательства.xaml", "Изображение:Обязательства") {
                                                                                                                                                                                                                                                          new Раздел("6.1. Объекты недвижимого имущества, находящиеся в пользовании", "/БК;component/Страницы/Пользование.xaml", "Изображение:Пользование", "Раздел:ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании"),
                                                                                                                                                                                                                                                          new Раздел("6.2. Срочные обязательства финансового характера", "/БК;component/Страницы/СрочныеОбязательстваФинансовогоХарактера.xaml", "Изображение:СрочныеОбязательстваФинансовогоХарактера", "Раздел:СрочныеОбязательстваФинансовогоХарактера")
                                                                                                                                                                                                                                                      },
                                                 new Раздел("Приложение", "/БК;component/Страницы/Приложение.xaml", "Изображение:Приложение")
                                             };

        public СправкаНаСупругаИлиСупругу(Пакет пакет)
            : base(пакет) {
            // Both flags are cleared before the menu is built; together with the override below,
            // the spouse's sex follows the applicant's instead of being edited directly.
            CanEditDeclarantPrivateInfo = false;
            CanEditSexKindForApplicant = false;
            // A new menu per certificate, because CommandParameter has to name this instance for
            // the delete command.
            ContextMenu = new ContextMenu();
            ContextMenu.Items.Add(new MenuItem {
                                                   Header = "Удалить",
                                                   Icon = new Image {Source = (BitmapImage) Application.Current.Resources["MinusImage"]},
                                                   Command = Пакет.КоммандаУдалитьСправку,
                                                   CommandTarget = пакет.CommandTarget,
                                                   CommandParameter = this
                                               });
            // Links the applicant's certificate, whose ЛичныеДанныеЗаявителя the sex override
            // below watches.
            СправкаЗаявителя = пакет.СправкаНаСебя;
        }

        /// <summary>
        /// A constant, so every spouse certificate is written with ЗаполняетсяНа set to
        /// НаСупругаИлиСупругу.
        /// </summary>
        [XmlElement("ЗаполняетсяНа")]
        public override FillingFor FillingFor {
            get { return FillingFor.НаСупругаИлиСупругу; }
        }

        /// <summary>
        /// Returns the same array on every call, so callers share this instance's section objects.
        /// </summary>
        [XmlIgnore]
        public override Раздел[] Sections {
            get { return SectionsInternal; }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// The base handler runs first. Afterwards, only notifications raised by the applicant's
        /// personal data are handled, and any property change there, not only a sex change,
        /// re-applies the rule.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.OnPropertyChanged(sender, e);
            if (Object.ReferenceEquals(sender, ЛичныеДанныеЗаявителя)) {
                // When the applicant's sex is unset, the spouse's current sex is left untouched.
                if (ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Пол.HasValue) {
                    // Inverts the applicant's sex: Мужской gives Женский, and any other set value
                    // gives Мужской.
                    ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол = ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Пол == Пол.Мужской ? Пол.Женский : Пол.Мужской;
                }
            }
        }

        /// <summary>
        /// Creates a blank spouse certificate tied to the same package, which goes through the
        /// constructor and so gets its own menu and section tree.
        /// </summary>
        protected override SerializableObject CreateInstance() {
            return new СправкаНаСупругаИлиСупругу(Пакет);
        }
    }
}
