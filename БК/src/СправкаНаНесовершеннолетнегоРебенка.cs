/*
 * Defines the certificate filed for a minor child within a package. It fixes the FillingFor value,
 * supplies its own tree of page sections written as Раздел collection initializers, and picks its
 * icon from the child's recorded sex. Each new instance takes the next of six background brushes
 * in rotation, using a static counter shared by all instances, so certificates can be told apart
 * by colour. The constructor disables editing of the declarant's private data, marks the child as
 * having no job, and attaches a context menu whose Удалить item sends the package's delete command
 * with this certificate as its parameter. It also records the package's СправкаНаСебя as the
 * applicant's certificate.
 */
namespace БК {
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;
    using log4net;

    /// <summary>
    /// Both this class and the spouse certificate use the root element Справка; they differ in the
    /// FillingFor value written as ЗаполняетсяНа.
    /// </summary>
    [XmlRoot("Справка")]
    public sealed class СправкаНаНесовершеннолетнегоРебенка: Справка {
        /// <summary>
        /// Count of instances created so far, shared by every instance and only ever incremented,
        /// so colours keep rotating even after certificates are removed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static internal int Ref;
        /// <summary>
        /// Index into AvailableBrushes, fixed at construction and always between 0 and 5.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly int ColorIndex;
        /// <summary>
        /// Six fixed brushes shared by every instance; Background picks one by ColorIndex.
        /// </summary>
        static readonly Brush[] AvailableBrushes = {
                                                       new SolidColorBrush(Color.FromRgb(146, 235, 28)),
                                                       new SolidColorBrush(Color.FromRgb(211, 152, 235)),
                                                       new SolidColorBrush(Color.FromRgb(250, 190, 40)),
                                                       new SolidColorBrush(Color.FromRgb(136, 193, 0)),
                                                       new SolidColorBrush(Color.FromRgb(196, 208, 245)),
                                                       new SolidColorBrush(Color.FromRgb(0, 193, 118))
                                                   };
        /// <summary>
        /// An instance field, so each certificate builds its own Раздел tree, and its sections keep
        /// their own IsSelected and Status values. In C# this initializer runs before the base
        /// constructor. Parents 5 and 6 and Приложение pass no help key, so their HelpKey is null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly Раздел[] SectionsInternal = {
                                                 new Раздел("Информация о несовершеннолетнем ребёнке", "/БК;component/Страницы/GeneralInformation_ForUnderage.xaml", "Изображение:Заявитель", "Раздел:ИнформацияОРебенке"),
                                                 new Раздел("Раздел 1. Сведения о доходах несовершеннолетнего ребёнка", "/БК;component/Страницы/Доходы.xaml", "Изображение:Доходы", "Раздел:СведенияОДоходах"),
                                                 new Раздел("Раздел 2. Сведения о расходах несовершеннолетнего ребёнка", "/БК;component/Страницы/Расходы.xaml", "Изображение:СведенияОРасходах", "Раздел:СведенияОРасходах"),
                                                 new Раздел("Раздел 3. Сведения об имуществе", "/БК;component/Страницы/Имущество.xaml", "Изображение:СведенияОИмуществе", "Раздел:СведенияОбИмуществе") {
                                                                                                                                                                                              new Раздел("3.1. Недвижимое имущество", "/БК;component/Страницы/НедвижимоеИмущество.xaml", "Изображение:НедвижимоеИмущество", "Раздел:НедвижимоеИмущество"),
                                                                                                                                                                                              new Раздел("3.2. Транспортные cредства", "/БК;component/Страницы/ТранспортныеСредства.xaml", "Изображение:ТранспортныеСредства", "Раздел:ТранспортныеСредства")
                                                                                                                                                                                          },
                                                 new Раздел("Раздел 4. Сведения о счетах в банках и иных кредитных организациях несовершеннолетнего ребёнка", "/БК;component/Страницы/СведенияОСчетахВБанкахИИныхКредитныхОрганизациях.xaml", "Изображение:СведенияОСчетахВБанкахИИныхКредитныхОрганизациях", "Раздел:СведенияОСчетахВБанкахИИныхКредитныхОрганизациях"),
                                                 new Раздел("Раздел 5. Сведения о ценных бумагах несовершеннолетнего ребёнка", "/БК;component/Страницы/СведенияОЦенныхБумагах.xaml", "Изображение:СведенияОЦенныхБумагах") {
                                                                                                                                                                                                                                new Раздел("5.1 Акции и иное участие в коммерческих организациях и фондах", "/БК;component/Страницы/АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах.xaml", "Изображение:Акции", "Раздел:АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах"),
                                                                                                                                                                                                                                new Раздел("5.2 Иные ценные бумаги", "/БК;component/Страницы/ИныеЦенныеБумаги.xaml", "Изображение:ИныеЦенныеБумаги", "Раздел:СведенияОЦенныхБумагах")
                                                                                                                                                                                                                            },
                                                 new Раздел("Раздел 6. Сведения об обязательствах имущественного характера несовершеннолетнего ребёнка", "/БК;component/Страницы/Обязательства.xaml", "Изображение:Обязательства") {
                                                                                                                                                                                                                                                   new Раздел("6.1. Объекты недвижимого имущества, находящиеся в пользовании", "/БК;component/Страницы/Пользование.xaml", "Изображение:Пользование", "Раздел:ОбъектыНедвижимогоИмуществаНаходящиесяВПользовании"),
                                                                                                                                                                                                                                                   new Раздел("6.2. Срочные обязательства финансового характера", "/БК;component/Страницы/СрочныеОбязательстваФинансовогоХарактера.xaml", "Изображение:СрочныеОбязательстваФинансовогоХарактера", "Раздел:СрочныеОбязательстваФинансовогоХарактера")
                                                                                                                                                                                                                                               },
                                                 new Раздел("Приложение", "/БК;component/Страницы/Приложение.xaml", "Изображение:Приложение")
                                             };

        public СправкаНаНесовершеннолетнегоРебенка(Пакет пакет)
            : base(пакет) {
            // With six brushes, the first certificate (Ref 0) gets index 0, the seventh (Ref 6)
            // wraps back to 0 and the eighth gets 1. The index is taken before Ref is incremented.
            ColorIndex = Ref % AvailableBrushes.Length;
            Ref++;
            CanEditDeclarantPrivateInfo = false;
            ЛичныеДанные.МестоРаботы.IsHasJob = false;
            // Builds a new menu for each certificate, because CommandParameter must point at this
            // instance so the delete command knows which certificate to remove.
            ContextMenu = new ContextMenu();
            ContextMenu.Items.Add(new MenuItem {
                                                   Header = "Удалить",
                                                   Icon = new Image {Source = (BitmapImage) Application.Current.Resources["MinusImage"]},
                                                   Command = Пакет.КоммандаУдалитьСправку,
                                                   CommandTarget = пакет.CommandTarget,
                                                   CommandParameter = this
                                               });
            // Links this certificate to the package's own-certificate after the menu is set up.
            СправкаЗаявителя = пакет.СправкаНаСебя;
        }

        /// <summary>
        /// A constant, so every minor-child certificate reports НаНесовершеннолетнегоРебенка.
        /// </summary>
        [XmlElement("ЗаполняетсяНа")]
        [Код("вз")]
        public override FillingFor FillingFor {
            get { return FillingFor.НаНесовершеннолетнегоРебенка; }
        }

        /// <summary>
        /// Excluded from XML; the brush is recomputed from ColorIndex rather than saved.
        /// </summary>
        [XmlIgnore]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override Brush Background {
            get { return AvailableBrushes[ColorIndex]; }
        }

        /// <summary>
        /// Chooses BoyImage or GirlImage from the sex in the identity document, falling back to the
        /// Пусто template when no sex is recorded or it is neither value.
        /// </summary>
        [XmlIgnore]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override ControlTemplate Изображение {
            get {
                // GetValueOrDefault returns the enum's default when no sex is set, so the HasValue
                // test keeps an unset sex from matching whichever value is the default. The single
                // & evaluates both sides, but they are side-effect free.
                if (ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол.GetValueOrDefault() == Пол.Мужской & ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол.HasValue) {
                    return (ControlTemplate) Application.Current.Resources["BoyImage"];
                }
                if (ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол.GetValueOrDefault() == Пол.Женский & ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол.HasValue) {
                    return (ControlTemplate) Application.Current.Resources["GirlImage"];
                }
                return (ControlTemplate) Application.Current.Resources["Пусто"];
            }
        }

        /// <summary>
        /// Returns the same array on every call; callers share the instance's section objects
        /// rather than copies.
        /// </summary>
        [XmlIgnore]
        public override Раздел[] Sections {
            get { return SectionsInternal; }
        }

        /// <summary>
        /// Creates a blank certificate of the same type tied to the same package; it goes through
        /// the constructor, so it takes the next colour in rotation.
        /// </summary>
        protected override SerializableObject CreateInstance() {
            return new СправкаНаНесовершеннолетнегоРебенка(Пакет);
        }
    }
}
