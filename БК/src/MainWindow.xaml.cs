/*
 * Runs the main window of a WPF program that creates, opens, saves, prints and closes a package
 * (Пакет) of forms (Справка) filled for the applicant, a spouse or underage children. Command
 * handlers check Package, lock the window and then call shared helpers: OnExecuteClosePackage and
 * OnClosingPackage for the unsaved-data prompt, Save and OnExecuteSaveAs under _saveSync, and
 * PrintAll or DoPrint, which repeat while PrintState.NeedRestart is set. Window_Loaded, called
 * from ContentRendered, restores an autosaved file, opens a command-line file or loops the startup
 * dialog, and then starts the autosave loop. Navigation, tree and list handlers keep the frame
 * page, the selected form and the selected section in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using log4net;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Расходы;
using БК.МодельДанных.Счета;
using БК.МодельДанных.Управление;
using БК.МодельДанных.Прочее;
using БК.МодельДанных.ЦенныеБумаги;
using БК.МодельДанных.Доходы;
using Microsoft.Win32;
using ZendaRen.SpravkaBK.Reporting;
using System.ObjectModel.DataProcessing;
using Shared.Alert;
using Shared.Command;
using Shared.Event;
using DP = System.ObjectModel.DataProcessing;

namespace БК
{
    public partial class MainWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// Culture for user-facing text. It is fetched through CultureInfo.GetCultureInfo on every
        /// read, which returns a cached read-only instance, and it matches the culture that the
        /// constructor and Window_Loaded set on the GUI thread.
        /// </summary>
        public static CultureInfo CurrentUICulture
        {
            get { return CultureInfo.GetCultureInfo("ru-RU"); }
        }

        /// <summary>
        /// Path to "Заполните данные о заявителе." страница.
        /// </summary>
        private static readonly Uri ПредупреждениеОНеобходимостиЗаполнитьДанныеОЗаявителе = new Uri("/БК;component/Страницы/ПредупреждениеОНеобходимостиЗаполнитьДанныеОЗаявителе.xaml", UriKind.Relative);


        /// <summary>Package of InquiryForm of BK</summary>
        public Пакет Package
        {
            // Holds the open package, or null when none is open. The save, print, close and
            // new-form CanExecute checks all test it for null before allowing anything.
            get { return (Пакет) GetValue(PackageProperty); }
            // This CLR wrapper runs only when code assigns Package through the property. Bindings
            // and direct SetValue calls skip it, which is why the InquiryFormSelected subscription
            // lives in the OnPropertyChanged override instead of here.
            set
            {
                SetValue(PackageProperty, value);
                //Set CommandManager to reset disabled state of Commands such as New Inquiry Form Commands
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Registered with a null default. Every change also reaches the OnPropertyChanged
        /// override, which moves the InquiryFormSelected handler from the old package to the new
        /// one.
        /// </summary>
        internal static readonly DependencyProperty PackageProperty = DependencyProperty.Register(
            "Package", typeof (Пакет), typeof (MainWindow), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// IsShortTextView and IsLongTextView are kept as opposites by ShortOrLongTextView. It
        /// picks the short form when the package panel is narrower than 200 units.
        /// </summary>
        public bool IsShortTextView
        {
            get { return (bool) GetValue(IsShortTextViewProperty); }
            set { SetValue(IsShortTextViewProperty, value); }
        }

        internal static readonly DependencyProperty IsShortTextViewProperty =
            DependencyProperty.Register("IsShortTextView", typeof (bool), typeof (MainWindow), new FrameworkPropertyMetadata(false));

        public bool IsLongTextView
        {
            get { return (bool) GetValue(IsLongTextViewProperty); }
            set { SetValue(IsLongTextViewProperty, value); }
        }

        /// <summary>
        /// The default here is true, but the constructor sets IsShortTextView true and this one
        /// false at once. Window_Loaded then recomputes both from the saved package panel width.
        /// </summary>
        internal static readonly DependencyProperty IsLongTextViewProperty =
            DependencyProperty.Register("IsLongTextView", typeof (bool), typeof (MainWindow), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// GetCurrentMethod inside a static field initializer returns the type initializer, whose
        /// DeclaringType is MainWindow, so the logger is named after this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Выявить и отобразить (пометить) неклассифицированные в КЛАДР адреса
        /// </summary>
        public bool ShowInvalidAddresses
        {
            get { return (bool)GetValue(ShowInvalidAddressesProperty); }
            set { SetValue(ShowInvalidAddressesProperty, value); }
        }

        /// <summary>
        /// The change callback warns only when the flag becomes true while the address database
        /// singleton reports IsLoaded false. Switching the flag off, or on after loading has
        /// finished, shows nothing.
        /// </summary>
        private static readonly DependencyProperty ShowInvalidAddressesProperty =
            DependencyProperty.Register("ShowInvalidAddresses", typeof(bool), typeof(MainWindow),
            new PropertyMetadata(
                (sender, arg) =>
                {
                    if (
                        ((MainWindow) sender).ShowInvalidAddresses
                            && !CladrBrowser.DbModel.DbEngine.Singletone.IsLoaded
                    )
                    {
                        // The warning is queued at Background priority on the dispatcher of the
                        // thread that changed the property. It is therefore shown later from the
                        // dispatcher queue, not inside the property change itself.
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background
                            , new Action(() =>
                                {
                                    MessageBox.Show(
                                        "Внимание: Подготовка локальной базы адресов ещё не завершена. Проверка адресов пакета начнется автоматически после завершения подготовки локальной базы адресов к использованию."
                                        );
                                }
                            ));
                    }
                }
            )
        );

        #region Global InputBindings


        /// <summary>
        /// Keeps every binding passed to RegisterClassInputBinding. The MenuCommand callback
        /// searches it by command reference to show a command's key gesture as menu text and to add
        /// it to CommandGestures.
        /// </summary>
        private static readonly HashSet<InputBinding> InputBindingCollection = new HashSet<InputBinding>();

        /// <summary>
        /// A class input binding applies to every MainWindow instance, not to one element. Storing
        /// the binding in the set as well is what lets menu items with no CommandGesture of their
        /// own still display and use the shortcut.
        /// </summary>
        private static void RegisterClassInputBinding(InputBinding binding)
        {
            CommandManager.RegisterClassInputBinding(typeof (MainWindow), binding);
            InputBindingCollection.Add(binding);
        }

        #endregion

        /// <summary>
        /// The static constructor binds Ctrl+M to the static spouse command. Instance-level
        /// commands get their gestures in the instance constructor, because their objects do not
        /// exist until a window is built.
        /// </summary>
        static MainWindow()
        {
            RegisterClassInputBinding(new InputBinding(NewInquiryFormFillingForSpouseCommand,
                new KeyGesture(Key.M, ModifierKeys.Control)));

            // When the address database finishes loading but HasError is set, ApplyRegions is
            // given the region values from Страны.Regions. After a clean load this handler does
            // nothing.
            CladrBrowser.DbModel.DbEngine.OnLoaded += () =>
            {
                if (CladrBrowser.DbModel.DbEngine.Singletone.HasError)
                {
                    CladrBrowser.DbModel.DbEngine.ApplyRegions(Страны.Regions.Select(c => c.Value).ToArray());
                }
            };
        }

        /// <summary>
        /// Resolves the starting font size against the saved setting, registers the child-form
        /// shortcuts, builds the XAML parts, sets culture and alert handling, and installs the
        /// window-wide key handler that consumes CommandGestures.
        /// </summary>
        public MainWindow()
        {
            InitialFontSize = FontSize;
            // The lock on the settings object is the same one taken by the other settings writers
            // in this class, such as the panel drag handlers and the font combo box.
            lock (Properties.Settings.Default)
            {
                InitialFontSize = Properties.Settings.Default.FontSize;
                // A saved size above 8 wins. For example, a saved 14 makes the window use 14,
                // while StoredFontSize keeps the XAML default so that "По умолчанию" can restore
                // it. A saved value of 8 or less, such as 0, is replaced in the settings by the
                // current default.
                if (InitialFontSize > 8d)
                {
                    StoredFontSize = FontSize;
                    FontSize = InitialFontSize;
                    Properties.Settings.Default.FontSize = FontSize;
                    Properties.Settings.Default.Save();
                }
                else
                {
                    StoredFontSize = FontSize;
                    Properties.Settings.Default.FontSize = FontSize;
                    Properties.Settings.Default.Save();
                }
            }
            // After either branch, InitialFontSize is the size actually in use. Window_Loaded
            // writes its integer part into the font combo box, so 14.0 appears as "14".
            InitialFontSize = FontSize;

            // Reading these properties creates the DelegateCommand instances lazily. The same
            // objects are later returned to XAML bindings, so the class bindings and the menu
            // items refer to identical commands and ReferenceEquals in the MenuCommand callback
            // matches them.
            RegisterClassInputBinding(new InputBinding(NewInquiryFormFillingForUnderageMaleCommand,
                new KeyGesture(Key.J, ModifierKeys.Control)));
            RegisterClassInputBinding(new InputBinding(NewInquiryFormFillingForUnderageFemaleCommand,
                new KeyGesture(Key.D, ModifierKeys.Control)));

            // InitializeComponent must run before anything below, because PART_NavigationFrame and
            // the other named parts are null until it has run.
            InitializeComponent();
            // Static members such as the spouse command and its CanExecute reach the window only
            // through Instance, so it is set as soon as the parts exist.
            Instance = this;
            // The address engine is given this window's dispatcher before Singletone is first read
            // on the next line.
            CladrBrowser.DbModel.DbEngine.Context = Dispatcher;
            _ = CladrBrowser.DbModel.DbEngine.Singletone; // база адресов КЛАДР загружается в фоне с запуска программы
            // The culture is set on the GUI thread here and again in Window_Loaded, so dates and
            // numbers are formatted with the ru-RU rules.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("ru-RU");
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("ru-RU");
            Thread.CurrentThread.Name = "GUI";
            IsShortTextView = true;
            IsLongTextView = false;
            // Alerts can be raised from any thread. AlertManager_OnShowAlertMessage marshals them
            // onto this window's dispatcher before it touches the popup.
            AlertManager.OnShowAlertMessage += AlertManager_OnShowAlertMessage;
            // The start page stays in the frame until a package is shown. OnExecuteClosePackage
            // and form deletion return to it as well.
            NavigateToStartUpPage();

            // A window-level shortcut dispatcher. It looks up the pressed key and the current
            // modifiers in CommandGestures, which the MenuCommand attached property fills from
            // XAML.
            Instance.KeyDown += (sender, args) =>
            {
                // With Alt held down, WPF reports Key.System and puts the real key in SystemKey,
                // so the comparison switches fields. For Alt+F, for example, Key is System and
                // SystemKey is F.
                var gesture = CommandGestures.FirstOrDefault(pair => args.Key != Key.System
                    ? pair.Value.Item1 == args.Key && pair.Value.Item2 == Keyboard.Modifiers
                    : pair.Value.Item1 == args.SystemKey && pair.Value.Item2 == Keyboard.Modifiers);
                // FirstOrDefault on a dictionary returns a default KeyValuePair with a null string
                // key, which means that no gesture matched.
                if (gesture.Key == null)
                {
                    return;
                }
                // The key is marked handled even when CanExecute returns false, so a matched
                // gesture never reaches the focused control.
                args.Handled = true;
                var command = gesture.Value.Item3;
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            };

            Cladr.CladrBrowser.Countries = Страны.Countries;
        }

        private DelegateCommand _newInquiryFormCommand;

        public DelegateCommand NewInquiryFormCommand
        {
            // Commands here are created lazily on first read and cached in their backing field, so
            // every binding receives the same instance.
            get { return _newInquiryFormCommand ?? (_newInquiryFormCommand = new DelegateCommand(OnExecuteNewInquiryForm, OnCanExecuteNewInquiryForm)); }
        }

        /// <summary>
        /// Always enabled. Its handler builds the sample package from CreatePackage.
        /// </summary>
        private bool OnCanExecuteNewInquiryForm(object sender)
        {
            return true;
        }

        /// <summary>
        /// Replaces Package directly with the sample package from CreatePackage. Unlike opening a
        /// file, it does not call OnExecuteClosePackage first, so no unsaved-data prompt is shown.
        /// </summary>
        private void OnExecuteNewInquiryForm(object sender)
        {
            lock (this)
            {
                {
                    Package = CreatePackage();
                    //Если пакет создан, то сетка загрузки файлов скрывается, а вид справок отображается
                    if (Package != null)
                        PART_NavigationFrame.Visibility = Visibility.Visible;

                    // DataContext is switched to the new package so that the window's bindings
                    // follow it.
                    DataContext = Package;
                    // The first form, if there is one, is selected and pushed through
                    // OnInquiryFormSelected. That fills the section tree and scrolls the form list
                    // before the selection flag is set.
                    var doc = Package != null ? Package.Справки.FirstOrDefault() : null;
                    if (doc != null)
                    {
                        OnInquiryFormSelected(Package, new ItemSelectedEventArgs<Справка>(doc));
                        doc.IsSelected = true;
                        // The package structure panel opens only when there is more than one form
                        // to choose from. The sample package has four.
                        if (Package.Справки.Length > 1)
                        {
                            ShowOrHidePackageStructureMenuItem.IsChecked = true;
                        }
                    }
                    // Tells the startup loop in Window_Loaded that the Test choice succeeded, so
                    // the loop stops showing the startup dialog.
                    SetHandledForAnonimousObject(sender);
                    // Forces WPF to query CanExecute again at once, since the spouse and child
                    // commands depend on the new package's contents.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        #region NewInquiryFormFillingForSpouseCommand

        /// <summary>
        /// Создание новой справки на супруга(у).
        /// Действует только, если справка на себя считается заполненной
        /// в соответствии с требованиями к ней.
        /// </summary>
        public static DelegateCommand NewInquiryFormFillingForSpouseCommand =
            new DelegateCommand(OnExecuteNewInquiryFormFillingForSpouse, OnCanExecuteNewInquiryFormFillingForSpouse);

        /// <summary>
        /// Enabled only when a window exists, a package is open, it contains a self form whose main
        /// data are marked filled, and it has no spouse form yet. For example, once one spouse form
        /// has been added, the command turns off.
        /// </summary>
        private static void OnCanExecuteNewInquiryFormFillingForSpouse(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e != null)
            {
                e.CanExecute = Instance != null 
                    && Instance.Package != null 
                    && Instance.Package.ИмеетсяСправкаНаСебя
                    && !Instance.Package.ИмеетсяСправкаНаСупругуИлиСупруга
                    && Instance.Package.СправкаНаСебя.ПризнакЗаполненияОсновныхДанных;
            }
        }

        /// <summary>
        /// Adds a spouse form to the open package. It asks whether to base the form on the current
        /// one, pre-sets the opposite sex and the applicant data, links the general fields, and
        /// selects the new form after the next layout.
        /// </summary>
        private static void OnExecuteNewInquiryFormFillingForSpouse(object sender, ExecutedRoutedEventArgs e)
        {
            // The handler is static, so it locks and reaches everything through Instance rather
            // than this.
            lock (Instance)
            {
                if (Instance.Package != null)
                {
                    lock (Instance.Package)
                    {
                        // Yes copies the current form into the new one. No leaves it blank apart
                        // from the links set below. Cancel returns before any form is created.
                        var result = MessageBox.Show(БК.Properties.Resources.СоздатьНовуюСправкуПоОбразцуТекущей, БК.Properties.Resources.Вопрос, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        var spouseInquiryForm = new СправкаНаСупругаИлиСупругу(Instance.Package);

                        // The self form is found by FillingFor. The null check covers a call made
                        // when no self form exists, in which case the sex and applicant data are
                        // left as the constructor made them.
                        var applicantsSelf = Instance.Package.Справки.FirstOrDefault(i => i.FillingFor == FillingFor.НаСебя);

                        if (applicantsSelf != null)
                        {
                            var paspSpouse = spouseInquiryForm.ЛичныеДанные.ДокументУдостоверяющийЛичность;
                            // The sex is the opposite of the applicant's. Мужской gives Женский
                            // and Женский gives Мужской, while an unset sex on the applicant
                            // leaves the spouse's sex null.
                            paspSpouse.Пол = applicantsSelf.ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол == Пол.Мужской ? Пол.Женский
                                : (applicantsSelf.ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол == Пол.Женский ? Пол.Мужской : null as Пол?);

                            spouseInquiryForm.ЛичныеДанныеЗаявителя = applicantsSelf.ЛичныеДанныеЗаявителя;
                        }
                        if (result == MessageBoxResult.Yes)
                        {
                            spouseInquiryForm.CopyFrom(Instance.Package.ТекущаяСправка);
                        }
                        // The handler is declared before it is assigned, so that the lambda can
                        // refer to its own variable when it unsubscribes.
                        EventHandler handler = null;
                        // BindGeneralFields receives the self form found above, which can be null
                        // when there is none.
                        Пакет.BindGeneralFields(spouseInquiryForm, applicantsSelf);//добавляем лицензию и заявителя
                        Instance.Package.Add(spouseInquiryForm);
                        //Если пакет создан, то сетка загрузки файлов скрывается, а вид справок отображается
                        Instance.PART_NavigationFrame.Visibility = Visibility.Visible;

                        Instance.DataContext = Instance.Package;
                        // Selection is deferred to PART_BDLB's next layout pass after the Add. The
                        // handler detaches itself first, so it runs only once. It also assumes the
                        // new form has at least one section.
                        handler = (o, args) =>
                        {
                            Instance.PART_BDLB.LayoutUpdated -= handler;
                            spouseInquiryForm.IsSelected = true;
                            spouseInquiryForm.Sections[0].IsSelected = true;
                        };
                        Instance.PART_BDLB.LayoutUpdated += handler;
                        // The structure panel is opened, because the package now holds at least
                        // the self form and the spouse form.
                        Instance.ShowOrHidePackageStructureMenuItem.IsChecked = true;
                    }
                }
            }
        }

        #endregion


        #region NewInquiryFormFillingForUnderageCommand

        private DelegateCommand _newInquiryFormFillingForUnderageCommand;

        /// <summary>
        /// Создание новой справки на ребенка.
        /// Действует только, если справка на себя считается заполненной
        /// в соответствии с требованиями к ней.
        /// </summary>
        public DelegateCommand NewInquiryFormFillingForUnderageCommand
        {
            get
            {
                return _newInquiryFormFillingForUnderageCommand ?? (_newInquiryFormFillingForUnderageCommand =
                    new DelegateCommand(OnExecuteNewInquiryFormFillingForUnderage, OnCanExecuteNewInquiryFormFillingForUnderage));
            }
        }

        /// <summary>
        /// CanExecute shared by all three child commands. Unlike the spouse check, it sets no
        /// limit, so any number of child forms can be added once the self form's main data are
        /// filled.
        /// </summary>
        private bool OnCanExecuteNewInquiryFormFillingForUnderage(object sender)
        {
            return Package != null 
                && Package.ИмеетсяСправкаНаСебя
                && Package.СправкаНаСебя.ПризнакЗаполненияОсновныхДанных;
        }

        private void OnExecuteNewInquiryFormFillingForUnderage(object sender)
        {
            // A null sex leaves the child's sex unset, even when the form is copied from the
            // current one.
            СоздатьСправкуНаНесовершеннолетнегоРебенка(null);
        }

        #endregion


        #region NewInquiryFormFillingForUnderageMaleCommand

        private DelegateCommand _newInquiryFormFillingForUnderageMaleCommand;

        /// <summary>
        /// Создание новой справки на сына.
        /// Действует только, если справка на себя считается заполненной
        /// в соответствии с требованиями к ней.
        /// </summary>
        public DelegateCommand NewInquiryFormFillingForUnderageMaleCommand
        {
            get
            {
                return _newInquiryFormFillingForUnderageMaleCommand ?? (_newInquiryFormFillingForUnderageMaleCommand =
                    new DelegateCommand(OnExecuteNewInquiryFormFillingForUnderageMale, OnCanExecuteNewInquiryFormFillingForUnderage));
            }
        }

        private void OnExecuteNewInquiryFormFillingForUnderageMale(object sender)
        {
            СоздатьСправкуНаНесовершеннолетнегоРебенка(Пол.Мужской);
        }

        #endregion


        #region NewInquiryFormFillingForUnderageFemaleCommand

        private DelegateCommand _newInquiryFormFillingForUnderageFemaleCommand;

        /// <summary>
        /// Создание новой справки на дочь.
        /// Действует только, если справка на себя считается заполненной
        /// в соответствии с требованиями к ней.
        /// </summary>
        public DelegateCommand NewInquiryFormFillingForUnderageFemaleCommand
        {
            get
            {
                return _newInquiryFormFillingForUnderageFemaleCommand ?? (_newInquiryFormFillingForUnderageFemaleCommand =
                    new DelegateCommand(OnExecuteNewInquiryFormFillingForUnderageFemale, OnCanExecuteNewInquiryFormFillingForUnderage));
            }
        }

        private void OnExecuteNewInquiryFormFillingForUnderageFemale(object sender)
        {
            СоздатьСправкуНаНесовершеннолетнегоРебенка(Пол.Женский);
        }

        #endregion

        /// <summary>
        /// Создание справки на несовершеннолетнего ребенка с указанным полом.
        /// </summary>
        private void СоздатьСправкуНаНесовершеннолетнегоРебенка(Пол? пол)
        {
            // Adds one underage-child form in the same way the spouse command does. The difference
            // is that the sex comes from the caller instead of being derived from the applicant.
            lock (this)
            {
                if (Package != null)
                {
                    lock (Package)
                    {
                        // The same Yes/No/Cancel choice as for a spouse: copy the current form,
                        // start blank, or create nothing.
                        var result = MessageBox.Show(БК.Properties.Resources.СоздатьНовуюСправкуПоОбразцуТекущей, БК.Properties.Resources.Вопрос, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        var underageInquiryForm = new СправкаНаНесовершеннолетнегоРебенка(Package);

                        var applicantsSelf = Package.Справки.FirstOrDefault(i => i.FillingFor == FillingFor.НаСебя);
                        if (applicantsSelf != null)
                        {
                            // Only the applicant data are taken from the self form. No sex is
                            // derived here, unlike for a spouse.
                            underageInquiryForm.ЛичныеДанныеЗаявителя = applicantsSelf.ЛичныеДанныеЗаявителя;
                        }
                        if (result == MessageBoxResult.Yes)
                        {
                            underageInquiryForm.CopyFrom(Package.ТекущаяСправка);
                        }
                        // The sex is assigned after CopyFrom, so the caller's value overrides
                        // anything copied. For example, copying a son's form with the daughter
                        // command still gives Женский, and the generic command clears the sex to
                        // null.
                        underageInquiryForm.ЛичныеДанные.ДокументУдостоверяющийЛичность.Пол = пол;
                        Пакет.BindGeneralFields(underageInquiryForm, applicantsSelf);
                        Package.Add(underageInquiryForm);
                        PART_NavigationFrame.Visibility = Visibility.Visible;

                        DataContext = Package;
                        // The new form is scrolled into view now, and it is selected on the next
                        // layout pass by the self-removing handler below.
                        PART_BDLB.ScrollIntoView(underageInquiryForm);
                        EventHandler handler = null;
                        handler = (o, args) =>
                        {
                            PART_BDLB.LayoutUpdated -= handler;
                            underageInquiryForm.IsSelected = true;
                            underageInquiryForm.Sections[0].IsSelected = true;
                        };
                        PART_BDLB.LayoutUpdated += handler;
                        ShowOrHidePackageStructureMenuItem.IsChecked = true;
                    }
                }
            }
        }


        #region NewInquiryFormForYouselfCommand

        private DelegateCommand _newInquiryFormFillingForYouselfCommand;

        /// <summary>
        /// Создание новой справки на себя.
        /// Действует только, если справка на себя не заполнялась.
        /// </summary>
        public DelegateCommand NewInquiryFormFillingForYouselfCommand
        {
            get
            {
                return _newInquiryFormFillingForYouselfCommand ?? (_newInquiryFormFillingForYouselfCommand =
                    new DelegateCommand(OnExecuteNewInquiryFormFillingForYouself, OnCanExecuteNewInquiryFormFillingForYouself));
            }
        }

        /// <summary>
        /// True when no package is open, because the handler will then create one. With a package
        /// open, it is true only while no form in it has FillingFor.НаСебя.
        /// </summary>
        private bool OnCanExecuteNewInquiryFormFillingForYouself(object sender)
        {
            {
                if (Package != null)
                {
                    return Package.Справки.FirstOrDefault(i => i.FillingFor == FillingFor.НаСебя) == null;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates a package containing a single self form, but only when no package is open. In
        /// every case it signals success to a startup loop caller and requeries the commands.
        /// </summary>
        private void OnExecuteNewInquiryFormFillingForYouself(object sender)
        {
            lock (this)
            {
                if (Package == null)
                {
                    Package = new Пакет(this);
                    // Whether the package displays images follows the App's RawImages flag, the
                    // same as in CreatePackage.
                    Package.ОтображатьОбразы = ((App)Application.Current).RawImages;
                    var applicantsSelf = Справка.Create(FillingFor.НаСебя, Package);
                    // The self form's personal data are set to its applicant data, because on this
                    // form the declarant and the applicant are the same person.
                    applicantsSelf.ЛичныеДанные = applicantsSelf.ЛичныеДанныеЗаявителя;
                    Package.Add(applicantsSelf);

                    //Если пакет создан, то сетка загрузки файлов скрывается, а вид справок отображается
                    PART_NavigationFrame.Visibility = Visibility.Visible;

                    DataContext = Package;
                    applicantsSelf.IsSelected = true;
                }
                SetHandledForAnonimousObject(sender);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        /// <summary>
        /// The startup loop passes a DP.Tuple&lt;bool&gt; as the command parameter, and setting
        /// Item1 tells it that the action finished. Any other sender, including null, is ignored.
        /// </summary>
        private static void SetHandledForAnonimousObject(object sender)
        {
            var arg = sender as DP.Tuple<bool>;
            if (arg == null)
            {
                return;
            }
            arg.Item1 = true;
        }

        /// <summary>
        /// Set\Hide package structure
        /// </summary>
        private DelegateCommand _showOrHidePackageStructureCommand;

        public DelegateCommand ShowOrHidePackageStructureCommand
        {
            get { return _showOrHidePackageStructureCommand ?? (_showOrHidePackageStructureCommand = new DelegateCommand(OnExecuteShowOrHidePackageStructure)); }
        }

        private void OnExecuteShowOrHidePackageStructure(object sender)
        {
        }

        /// <summary>
        /// Выход из программы.
        /// </summary>
        private ICommand _exitCommand;

        public ICommand ExitCommand
        {
            // Exiting goes through Close, so the OnClosing override can still cancel it through
            // the unsaved-data prompt.
            get { return _exitCommand ?? (_exitCommand = new DelegateCommand(o => Close())); }
        }

        /// <summary>
        /// Закрытие пакета со справками.
        /// </summary>
        private DelegateCommand _closePackageCommand;

        public DelegateCommand ClosePackageCommand
        {
            get { return _closePackageCommand ?? (_closePackageCommand = new DelegateCommand(OnExecuteClosePackage2, OnCanExecuteClosePackage)); }
        }

        /// <summary>
        /// Uses the parameter as CancelEventArgs when one is passed and otherwise a new
        /// non-cancelled one. Because the argument is never null, the DelegateCommand path always
        /// goes through the save prompt.
        /// </summary>
        private void OnExecuteClosePackage2(object obj)
        {
            OnExecuteClosePackage(obj as CancelEventArgs ?? new CancelEventArgs(false));
        }

        private bool OnCanExecuteClosePackage(object sender)
        {
            return Package != null;
        }


        /// <summary>
        /// Two modes. With non-null e, it runs OnClosingPackage, which may save or cancel, and on
        /// success calls itself with null. With null, it tears the package down without asking.
        /// </summary>
        private void OnExecuteClosePackage(CancelEventArgs e)
        {
            lock (this)
            {
                //Если e!=null, то закрытие пакета происходит с проверкой сохранения документа(ов)
                if (e != null)
                {
                    OnClosingPackage(e);
                    if (!e.Cancel)
                    {
                        // The cast to CancelEventArgs selects this overload rather than an
                        // ambiguous one, so the recursion performs only the teardown branch.
                        OnExecuteClosePackage((CancelEventArgs)null);
                    }
                }
                else
                {
                    // Teardown order: the package and the DataContext are cleared first, so
                    // bindings release the old data before the tree, the frame and the navigation
                    // panel are hidden and the start page is shown.
                    Package = null;
                    DataContext = null;
                    // The unclassified-address count goes back to -1, the same value as its
                    // registered default.
                    НеклассифицированныеАдреса = -1;
                    PART_TreeView.ItemsSource = null; //Close files.
                    PART_NavigationFrame.Visibility = Visibility.Collapsed;
                    CommandManager.InvalidateRequerySuggested();
                    PART_StandardNavigationPanel.Visibility = Visibility.Collapsed;
                    NavigateToStartUpPage();
                }
            }
        }

        /// <summary>
        /// The routed-command handlers below wrap the same logic in a new non-cancelled
        /// CancelEventArgs, so each of them prompts before closing.
        /// </summary>
        private void OnExecuteClosePackage(object sender, ExecutedRoutedEventArgs e)
        {
            OnExecuteClosePackage(new CancelEventArgs(false));
        }

        private void OnExecuteClosePackage(object sender, RoutedEventArgs e)
        {
            OnExecuteClosePackage(new CancelEventArgs(false));
        }


        /// <summary>
        /// Выбор принтера.
        /// </summary>
        private DelegateCommand _printerSelectCommand;

        public DelegateCommand PrinterSelectCommand
        {
            // Enabled only while a package is open, although the dialog itself only edits the
            // printer settings.
            get { return _printerSelectCommand ?? (_printerSelectCommand = new DelegateCommand(OnExecutePrinterSelect2, OnCanExecutePrinterSelect)); }
        }

        private void OnExecutePrinterSelect2(object obj)
        {
            OnExecutePrinterSelect(obj as CancelEventArgs ?? new CancelEventArgs(false));
        }

        private bool OnCanExecutePrinterSelect(object sender)
        {
            return Package != null;
        }

        /// <summary>
        /// Lets the user pick a printer. The server name and printer name are stored in the
        /// settings, and PrintAll and DoPrint read them later. The CancelEventArgs argument is not
        /// inspected.
        /// </summary>
        private void OnExecutePrinterSelect(CancelEventArgs e)
        {
            lock (this)
            {
                // The dialog opens pre-filled with the saved server and printer, so pressing OK
                // without changes saves the same values again.
                var dialog = new PrinterSelectDialog
                {
                    ServerName = БК.Properties.Settings.Default.ПринтерСервер,
                    PrinterName = БК.Properties.Settings.Default.ПринтерИмя
                };
                var res = dialog.ShowDialog();
                // ShowDialog returns a nullable bool. The settings are saved only on an explicit
                // true, so closing the dialog leaves them unchanged.
                if (res != null && res.Value)
                {
                    БК.Properties.Settings.Default.ПринтерСервер = dialog.ServerName;
                    БК.Properties.Settings.Default.ПринтерИмя = dialog.PrinterName;
                    БК.Properties.Settings.Default.Save();
                }
            }
        }

        private void OnExecutePrinterSelect(object sender, ExecutedRoutedEventArgs e)
        {
            OnExecutePrinterSelect(new CancelEventArgs(false));
        }

        private void OnExecutePrinterSelect(object sender, RoutedEventArgs e)
        {
            OnExecutePrinterSelect(new CancelEventArgs(false));
        }

        #region PrintAllCommand

        /// <summary>
        /// Печать всех справок в пакете по одной с выводом запроса о сохранении каждой справки.
        /// </summary>
        public static readonly RoutedUICommand PrintAllCommand = new RoutedUICommand("Печать всех справок в пакете", "PrintAllCommand", typeof (MainWindow));

        /// <summary>
        /// Prints the whole package. PrintAll can ask for a second pass through
        /// printState.NeedRestart when the user chose a printer that differs from the saved one, so
        /// it is called in a loop.
        /// </summary>
        private void OnExecutePrintAll(object sender, ExecutedRoutedEventArgs e)
        {
            ShowPrinterAdviceMessage();
            // One PrintState is shared across passes. It carries NeedRestart and the print queue
            // and ticket chosen in the first pass.
            var printState = new PrintState();
            do
            {
                PrintAll(printState);
            } while (printState.NeedRestart);
        }

        private void OnCanExecutePrintAll(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Package != null;
            e.Handled = true;
        }

        /// <summary>
        /// Static, so the advice about one-sided printing is shown at most once per process,
        /// whichever print command comes first.
        /// </summary>
        private static bool NeedToShowPrinterAdviceMessage = true;

        private void ShowPrinterAdviceMessage()
        {
            if (!NeedToShowPrinterAdviceMessage)
            {
                return;
            }
            MessageBox.Show(БК.Properties.Resources.ПредложениеПоНастройкеОдностороннейПечати, БК.Properties.Resources.Внимание, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            NeedToShowPrinterAdviceMessage = false;
        }

        /// <summary>
        /// Validates the whole package, builds the printable declaration from its XML, asks for a
        /// printer and prints. When the chosen printer differs from the saved one, it stores it and
        /// returns with NeedRestart set, so that the next pass rebuilds the declaration with the
        /// new printer name.
        /// </summary>
        private void PrintAll(PrintState printState)
        {
            if (Package != null)
            {
                // Every form must carry the confirmation flag. With three forms, one of them
                // unconfirmed, nothing is printed and the error box below is shown.
                if (Package.Справки.All(i => i.ДостоверностьИПолнотуНастоящихСведенийПодтверждаю))
                {
                    DeclarationControl declaration = null;
                    try
                    {
                        BeginWaitCursor();
                        var хотябыОднаДатаВСправкеБольшеДатыНаКомпьютере = false;
                        foreach (var inquiryForm in Package.Справки)
                        {
                            // Each form receives the saved printer name before its XML is built
                            // below. That is why a printer change in the dialog later needs
                            // another pass.
                            inquiryForm.НазваниеПринтера = БК.Properties.Settings.Default.ПринтерИмя;
                            // Set when any form's timestamp date is later than the computer's
                            // current date. For example, one form stamped tomorrow is enough to
                            // ask for confirmation.
                            хотябыОднаДатаВСправкеБольшеДатыНаКомпьютере |= inquiryForm.МеткаВремени.Date > DateTime.Now.Date;
                        }
                        if (хотябыОднаДатаВСправкеБольшеДатыНаКомпьютере)
                        {
                            var messageBoxResult = MessageBox.Show(БК.Properties.Resources.ПодтверждениеДатыНаКомпьютере, БК.Properties.Resources.Внимание, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                            if (messageBoxResult != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }

                        // Missing mandatory fields give a three-way choice. Yes opens the list of
                        // missing fields and stops, No goes on printing anyway, and Cancel stops.
                        var статусПолей = Package.СтатусЗаполненностиОбязательныхПолей;
                        if (статусПолей != null && статусПолей.Count > 0)
                        {
                            // The wait cursor is released before the message box. refc is clamped
                            // at zero, so the EndWaitCursor call in finally does no harm
                            // afterwards.
                            EndWaitCursor();
                            var messageBoxResult = MessageBox.Show(БК.Properties.Resources.ОбнаруженыНезаполненныеОбязательныеПоля, БК.Properties.Resources.Внимание, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                            if (messageBoxResult == MessageBoxResult.Cancel)
                            {
                                return;
                            }
                            if (messageBoxResult == MessageBoxResult.Yes)
                            {
                                ShowStatus(Package, БК.Properties.Resources.ПроверкаЗаполненияОбязательныхПолейПакета);
                                return;
                            }
                        }

                        // Address problems are handled with the same Yes/No/Cancel pattern, using
                        // the package's list of unclassified addresses.
                        var статусАдресов = Package.КлассифицированныйАдрес;
                        if (статусАдресов != null && статусАдресов.Count > 0)
                        {
                            EndWaitCursor();
                            var messageBoxResult = MessageBox.Show(БК.Properties.Resources.ПроверкаАдресовПакетаВыявилаПроблемы, БК.Properties.Resources.Внимание, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                            if (messageBoxResult == MessageBoxResult.Cancel)
                            {
                                return;
                            }
                            if (messageBoxResult == MessageBoxResult.Yes)
                            {
                                ShowAddressesStatus(Package, БК.Properties.Resources.ПроверкаАдресовПакета);
                                return;
                            }
                        }

                        // The declaration is built from the package XML. A non-null value tells
                        // the finally block that this pass got past all the checks.
                        declaration = new DeclarationControl();
                        declaration.LoadFromXml(Package.ToXml().InnerXml);
                    }
                    finally
                    {
                        EndWaitCursor();
                        // Проход, прерванный до печати, не повторяется
                        printState.NeedRestart &= declaration != null;
                    }

                    // A restart pass reuses the queue and ticket stored by the earlier pass. It
                    // clears the flag so the loop in OnExecutePrintAll ends after this print.
                    if (printState.NeedRestart)
                    {
                        printState.NeedRestart = false;
                    }
                    else
                    {
                        var printDialog = new PrintDialog();
                        // Cancelling the print dialog ends printing. NeedRestart is already false
                        // here, so the loop stops.
                        if (printDialog.ShowDialog().Value == false)
                            return;

                        // The queue and ticket are kept in printState, so a restart pass can print
                        // without showing the dialog again.
                        printState.Queue = printDialog.PrintQueue;
                        printState.Ticket = printDialog.PrintTicket;
                        // Example: saved printer A, user picks B. B is saved, NeedRestart is set
                        // and the method returns. The next pass writes B into each form and into
                        // the XML and then prints to B. If B equals the saved printer, it prints
                        // straight away.
                        if (БК.Properties.Settings.Default.ПринтерСервер != printDialog.PrintQueue.HostingPrintServer.Name || БК.Properties.Settings.Default.ПринтерИмя != printDialog.PrintQueue.FullName)
                        {
                            БК.Properties.Settings.Default.ПринтерСервер = printDialog.PrintQueue.HostingPrintServer.Name;
                            БК.Properties.Settings.Default.ПринтерИмя = printDialog.PrintQueue.FullName;
                            БК.Properties.Settings.Default.Save();
                            printState.NeedRestart = true;
                            return;
                        }
                    }

                    try
                    {
                        BeginWaitCursor();
                        // Colours and the extra-details flag come from the settings at print time,
                        // so changes made since the declaration was built still apply.
                        declaration.SignBrush = БК.Properties.Settings.Default.SignBrush;
                        declaration.PageNumberBrush = БК.Properties.Settings.Default.PageNumberBrush;
                        declaration.Ean13DigitsBrush = БК.Properties.Settings.Default.Ean13DigitsBrush;
                        declaration.BoxBrush = БК.Properties.Settings.Default.BoxBrush;
                        declaration.PrintAddress = БК.Properties.Settings.Default.ПечатьДопРеквизитов;
                        declaration.PrintAll(printState.Queue, printState.Ticket);
                    }
                    catch (Exception exc)
                    {
                        // Print failures are logged and shown by PrintErrorShow instead of
                        // propagating. The finally block still restores the cursor.
                        PrintErrorShow(exc);
                    }
                    finally
                    {
                        EndWaitCursor();
                    }
                }
                else
                {
                    MessageBox.Show(
                        "Печать справок невозможна!\nПодтвердите полноту и достоверность данных (в конце раздела \"Приложение\").",
                        БК.Properties.Resources.Ошибка, MessageBoxButton.OK, MessageBoxImage.Error
                        );
                }
            }
        }

        #endregion

        #region SaveCommand

        private DelegateCommand _saveCommand;

        public DelegateCommand SaveCommand
        {
            // Enabled while a package is open. The handler asks for a file name when the package
            // has none yet.
            get { return _saveCommand ?? (_saveCommand = new DelegateCommand(OnExecuteSave, OnCanExecuteSave)); }
        }

        private bool OnCanExecuteSave(object sender)
        {
            return Package != null;
        }

        /// <summary>
        /// Saves and reports success. A package that still has a temporary name goes to Save As, so
        /// cancelling that dialog returns false. OnClosingPackage uses this result to cancel the
        /// close.
        /// </summary>
        private bool OnExecuteSave()
        {
            bool result;
            lock (this)
            {
                if (Package.IsTemporalFileName)
                {
                    result = OnExecuteSaveAs();
                }
                else
                {
                    // _saveSync is the same lock the autosave callback takes, so a manual save and
                    // an autosave tick never write at the same time.
                    lock (_saveSync)
                    {
                        result = Save(autosave: false);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The same routing as the bool overload, with a wait cursor around the direct save. The
        /// lock on this is re-entrant, so OnExecuteSaveAs can take it again on the same thread.
        /// </summary>
        private void OnExecuteSave(object sender)
        {
            lock (this)
            {
                if (Package.IsTemporalFileName)
                {
                    OnExecuteSaveAs(sender);
                }
                else
                {
                    try
                    {
                        BeginWaitCursor();
                        lock (_saveSync)
                        {
                            Save();
                        }
                    }
                    finally
                    {
                        EndWaitCursor();
                    }
                }
            }
        }

        /// <summary>
        /// This routed handler saves under the current name without the temporary-name check that
        /// OnExecuteSave makes.
        /// </summary>
        private void saveComand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                BeginWaitCursor();
                lock (_saveSync)
                {
                    Save();
                }
            }
            finally
            {
                EndWaitCursor();
            }
        }

        private void saveComand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Package != null;
        }

        #endregion

        #region SaveAsCommand

        private DelegateCommand _saveAsCommand;

        public DelegateCommand SaveAsCommand
        {
            get { return _saveAsCommand ?? (_saveAsCommand = new DelegateCommand(OnExecuteSaveAs, OnCanExecuteSaveAs)); }
        }

        private bool OnCanExecuteSaveAs(object sender)
        {
            return Package != null;
        }

        private void OnExecuteSaveAs(object sender)
        {
            lock (this)
            {
                OnExecuteSaveAs();
            }
        }

        /// <summary>
        /// Действие для сохранения справки с указанием имени файла.
        /// </summary>
        private bool OnExecuteSaveAs()
        {
            lock (this)
            {
                if (Package != null)
                {
                    // The suggested name comes from the package. The .xsb filter restricts the
                    // dialog to this program's files.
                    var dialog = new SaveFileDialog
                    {
                        CheckPathExists = true,
                        CheckFileExists = false,
                        AddExtension = true,
                        Filter = "Документы Справки БК|*.xsb",
                        FileName = Package.GetPreferredFileName(),
                    };
                    // A package that already has a real file name opens the dialog in that file's
                    // folder. A package with a temporary name uses the dialog's default folder.
                    if (!Package.IsTemporalFileName)
                    {
                        var directory = Path.GetDirectoryName(Package.ИмяФайла);
                        if (!string.IsNullOrEmpty(directory))
                        {
                            dialog.InitialDirectory = directory;
                        }
                    }

                    // Characters that are not allowed in file names are removed from the suggested
                    // name. For example, "a:b?" becomes "ab". The Join only tests whether any such
                    // character occurs.
                    var invalidFileChars = Path.GetInvalidFileNameChars();
                    var filenameChars = dialog.FileName.ToCharArray();
                    var joinedChars = filenameChars.Join(invalidFileChars, fnc => fnc, ic => ic, (fnc, ic) => ic);
                    if (joinedChars.Any())
                    {
                        var file = dialog.FileName;
                        foreach (var ic in invalidFileChars)
                        {
                            file = file.Replace(ic.ToString(), "");
                        }
                        dialog.FileName = file;
                    }
                    if (dialog.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(dialog.FileName))
                    {
                        try
                        {
                            BeginWaitCursor();
                            // The extension is compared case-insensitively, so "x.XSB" is kept as
                            // it is and "x" becomes "x.xsb".
                            if (!dialog.FileName.EndsWith(".xsb", StringComparison.OrdinalIgnoreCase))
                            {
                                dialog.FileName += ".xsb";
                            }
                            Package.SaveAs(dialog.FileName, !App.IsXml);
                            UpdateLastFiles(dialog.FileName);
                            // Clearing the recovery entry means Window_Loaded will not offer to
                            // restore this session's autosaved file on the next start.
                            БК.Properties.Settings.Default.ПоследнийАвтоСохранённыйФайл = "";
                            БК.Properties.Settings.Default.Save();
                            return true;
                        }
                        finally
                        {
                            EndWaitCursor();
                        }
                    }
                }
            }
            return false;
        }

        private void saveAsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnExecuteSaveAs();
        }

        private void saveAsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Package != null;
        }

        #endregion

        #region OpenCommand

        private DelegateCommand _openCommand;

        public DelegateCommand OpenCommand
        {
            get { return _openCommand ?? (_openCommand = new DelegateCommand(OnExecuteOpen)); }
        }

        /// <summary>
        /// Действие для открытия файла.
        /// </summary>
        private void OnExecuteOpen(string filename, bool temporal, bool isDraft)
        {
            // Opens a package from a path. It first runs the close-with-prompt path, and
            // cancelling there aborts the open. temporal marks an autosave recovery and keeps the
            // file out of the recent list. isDraft is passed through to Пакет.Load.
            try
            {
                try
                {
                    // A new CancelEventArgs starts as not cancelled. OnExecuteClosePackage sets
                    // Cancel when the user refuses to leave unsaved data, and when no package is
                    // open it only resets the view.
                    var eventArgs = new CancelEventArgs();
                    OnExecuteClosePackage(eventArgs);
                    if (eventArgs.Cancel)
                    {
                        return;
                    }
                    BeginWaitCursor();
                    // A null path is thrown as ArgumentNullException and reaches the general catch
                    // below, which shows its message in a box.
                    if (filename == null)
                    {
                        throw new ArgumentNullException("filename");
                    }
                    // Имя файла передается через параметры открытия файла
                    var package = Пакет.Load(filename, this, isDraft);
                    if (package != null)
                    {
                        // Recovered autosave files are not added to the recent list. Window_Loaded
                        // renames them to their real name after opening.
                        if (!temporal)
                        {
                            UpdateLastFiles(filename);
                        }
                        Package = package;

                        PART_NavigationFrame.Visibility = Visibility.Visible;

                        DataContext = Package;
                        // As after creating the sample package, the first form is selected and
                        // passed through OnInquiryFormSelected, and the structure panel opens when
                        // there are several forms.
                        var doc = Package != null ? Package.Справки.FirstOrDefault() : null;
                        if (doc != null)
                        {
                            OnInquiryFormSelected(Package, new ItemSelectedEventArgs<Справка>(doc));
                            doc.IsSelected = true;
                            if (Package.Справки.Length > 1)
                            {
                                ShowOrHidePackageStructureMenuItem.IsChecked = true;
                            }
                        }
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
                catch (FileNotFoundException exc)
                {
                    // A missing file gets a dedicated message, and any other failure shows the
                    // exception text. The finally block always restores the cursor.
                    MessageBox.Show(string.Format(БК.Properties.Resources.ФайлНеНайден, exc.Message), "Ошибка открытия файла", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, "Ошибка открытия файла", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    EndWaitCursor();
                }
            }
            catch (FileNotFoundException eFnf)
            {
                Logger.ErrorFormat("{0}", eFnf.ToString(null));
                MessageBox.Show(string.Format(БК.Properties.Resources.ФайлНеНайден, eFnf.FileName), БК.Properties.Resources.Ошибка);
            }
            catch (InvalidOperationException eInv)
            {
                Logger.ErrorFormat("{0}", eInv.ToString(null));
                MessageBox.Show(string.Format(
                    "Ошибка открытия \"{0}\", файл повреждён или имеет неверный формат.",
                    filename), БК.Properties.Resources.Ошибка);
            }
        }

        /// <summary>
        /// Shows the open dialog and passes the chosen path to the path overload, which does the
        /// closing, loading and error reporting itself.
        /// </summary>
        private void OnExecuteOpen()
        {
            string filename = null;
            lock (this)
            {
                try
                {
                    var dialog = new OpenFileDialog
                    {
                        CheckPathExists = true,
                        CheckFileExists = false,
                        AddExtension = true,
                        Filter = "Документы Справки БК|*.xsb"
                    };
                    // Nothing happens when the dialog is cancelled or returns an empty name.
                    if (dialog.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(dialog.FileName))
                    {
                        filename = dialog.FileName;
                        OnExecuteOpen(filename, false, false);
                    }
                }
                catch (FileNotFoundException eFnf)
                {
                    Logger.ErrorFormat("{0}", eFnf.ToString(null));
                    MessageBox.Show(string.Format(БК.Properties.Resources.ФайлНеНайден, eFnf.FileName), БК.Properties.Resources.Ошибка);
                }
                catch (InvalidOperationException eInv)
                {
                    Logger.ErrorFormat("{0}", eInv.ToString(null));
                    MessageBox.Show(string.Format(
                        "Ошибка открытия \"{0}\", файл повреждён или имеет неверный формат.",
                        filename), БК.Properties.Resources.Ошибка);
                }
                catch (Exception eGeneral)
                {
                    Logger.ErrorFormat("{0}", eGeneral.ToString(null));
                    MessageBox.Show(
                        string.Format("Ошибка открытия \"{0}\",файл повреждён или имеет неверный формат.",
                            filename),
                            "Ошибка открытия файла", MessageBoxButton.OK, MessageBoxImage.Hand
                        );
                }
            }
        }

        /// <summary>
        /// Marks a startup caller's request as handled even when the user cancelled the dialog. The
        /// startup loop therefore also checks Package before it stops.
        /// </summary>
        private void OnExecuteOpen(object sender)
        {
            OnExecuteOpen();
            SetHandledForAnonimousObject(sender);
        }

        private void openCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnExecuteOpen(null);
        }

        private void openCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region PrintCommand

        private DelegateCommand _printCommand;

        public DelegateCommand PrintCommand
        {
            get { return _printCommand ?? (_printCommand = new DelegateCommand(OnExecutePrint, OnCanExecutePrint)); }
        }

        private bool OnCanExecutePrint(object sender)
        {
            return Package != null;
        }

        /// <summary>
        /// Prints or previews the current form, looping while a pass asks for a restart.
        /// Window_Loaded also calls it for the command-line print and print-preview commands.
        /// </summary>
        internal void OnExecutePrint(object sender)
        {
            if (Package == null)
            {
                return;
            }
            ShowPrinterAdviceMessage();
            var printState = new PrintState();
            do
            {
                DoPrint(printState);
            } while (printState.NeedRestart);
        }
        /// <summary>
        /// Checks the current form (printer, dates, mandatory fields, addresses), then opens the
        /// report preview window with the package XML and the selected form index. When the preview
        /// closes with a chapter number, it navigates to that section.
        /// </summary>
        private void DoPrint(PrintState printState)
        {
            ReportPreviewWindow reportPreview = null;
            var bError = false;
            try
            {
                BeginWaitCursor();
                var doc = Package.ТекущаяСправка;
                // With no saved printer, the local default queue is saved as the printer and the
                // server name is left empty. The using blocks dispose the server and queue objects
                // once the names have been copied.
                if (string.IsNullOrEmpty(БК.Properties.Settings.Default.ПринтерИмя))
                {
                    using (var server = new LocalPrintServer())
                    using (var queue = server.DefaultPrintQueue)
                    {
                        БК.Properties.Settings.Default.ПринтерСервер = string.Empty;
                        БК.Properties.Settings.Default.ПринтерИмя = queue.FullName;
                    }
                    БК.Properties.Settings.Default.Save();
                }
                // Every form, not only the current one, receives the printer name, because the
                // preview is built from the whole package XML.
                foreach (var inquiryForm in Package.Справки)
                {
                    inquiryForm.НазваниеПринтера = БК.Properties.Settings.Default.ПринтерИмя;
                }
                // A form stamped with a date later than today must be confirmed. Any answer other
                // than Yes stops this pass.
                if (doc.МеткаВремени.Date > DateTime.Now.Date)
                {
                    var messageBoxResult = MessageBox.Show(БК.Properties.Resources.ПодтверждениеДатыНаКомпьютере, БК.Properties.Resources.Внимание, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (messageBoxResult != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
                // For the declaration campaign the signing month is checked. Month 5 or later
                // gives the first warning. Month 4 on a form that is not a correction (Уточнение)
                // gives the second. Months 1 to 3, or month 4 on a correction, pass without a
                // warning.
                if (doc.ОснованиеПодачиСправки == ОснованиеПодачиСправки.ВРамкахДекларационнойКомпании)
                {
                    var date = doc.ДатаПодписи;
                    if (date.Month > 4)//Если последующее декларирование, должно быть в январе-апреле.
                    {
                        var messageBoxResult = MessageBox.Show(
                            БК.Properties.Resources.НекорректнаяДатаПодписиВРамкахДекларационнойКампании,
                            БК.Properties.Resources.Внимание, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                        if (messageBoxResult != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    else if (!doc.Уточнение && date.Month > 3)
                    {
                        var messageBoxResult = MessageBox.Show(
                            БК.Properties.Resources.НекорректнаяДатаПодписиУточненияВРамкахДекларационнойКампании,
                            БК.Properties.Resources.Внимание, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                        if (messageBoxResult != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                }
                // A reporting period that ends after the signing date needs confirmation. For
                // example, a period ending in December with a signature in March of the same year
                // triggers the warning.
                if (doc.ОтчетныйПериодКонец > doc.ДатаПодписи)
                {
                    var messageBoxResult = MessageBox.Show(
                        БК.Properties.Resources.НекорректнаяДатаПодписиКОтчетномуПериоду,
                        БК.Properties.Resources.Внимание, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                    if (messageBoxResult != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
                // The mandatory-field check covers only the current form here, while PrintAll
                // checks the whole package.
                var статусПолей = doc.СтатусЗаполненностиОбязательныхПолей;
                if (статусПолей != null && статусПолей.Count > 0)
                {
                    EndWaitCursor();
                    var messageBoxResult = MessageBox.Show(БК.Properties.Resources.ОбнаруженыНезаполненныеОбязательныеПоля, БК.Properties.Resources.Внимание, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                    if (messageBoxResult == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        ShowStatus(doc, БК.Properties.Resources.ПроверкаЗаполненияОбязательныхПолейТекущейСправки);
                        return;
                    }
                }

                var статусАдресов = doc.КлассифицированныйАдрес;
                if (статусАдресов != null && статусАдресов.Count > 0)
                {
                    EndWaitCursor();
                    var messageBoxResult = MessageBox.Show(БК.Properties.Resources.ПроверкаАдресовСправкиВыявилаПроблемы, БК.Properties.Resources.Внимание, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                    if (messageBoxResult == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        // Choosing Yes also turns on ShowInvalidAddresses before the list opens,
                        // so unclassified addresses get marked in the form.
                        ShowInvalidAddresses = true;
                        ShowAddressesStatus(doc, БК.Properties.Resources.ПроверкаАдресовСправки);
                        return;
                    }
                }

                // The preview receives printState, so it can request another pass. A list with no
                // selection (-1) is sent as index 0, the first form.
                reportPreview = new ReportPreviewWindow(printState, Package.ToXml(), (PART_BDLB.SelectedIndex == -1 ?  0 : PART_BDLB.SelectedIndex), doc.ДостоверностьИПолнотуНастоящихСведенийПодтверждаю)
                {
                    Owner = this
                };
                EndWaitCursor();
            }
            catch (Exception exc)
            {
                PrintErrorShow(exc);
                bError = true;
            }
            finally
            {
                EndWaitCursor();
                // Проход, прерванный до просмотра, не повторяется
                printState.NeedRestart &= reportPreview != null;
            }
            // The preview opens only when preparation finished without an exception.
            if (!bError && reportPreview != null)
            {
                try
                {
                    reportPreview.ShowDialog();
                    // The preview set NeedRestart, so this returns without navigating and
                    // OnExecutePrint's loop runs DoPrint again.
                    if (printState.NeedRestart)
                    {
                        return;
                    }
                    // The preview reports which chapter to go to. Values 0 to 9 map to the section
                    // pages below, and -1 or any other number leaves url null and stays where it
                    // is.
                    if (reportPreview.CurrentChapterNumber >= 0)//Если значение равно -1, то значит переход не нужен
                    {
                        if (PART_NavigationFrame.NavigationService != null)//Запрос справки может происходить до инициализации NavigationService
                        {
                            var справка = Package.ТекущаяСправка;
                            string url = null;
                            switch (reportPreview.CurrentChapterNumber)
                            {
                                // Chapter 0 is the general-information page, which differs by who
                                // the form is for: self, spouse or underage child.
                                case 0:
                                    switch (справка.FillingFor)
                                    {
                                        case FillingFor.НаСебя:
                                            url = "/БК;component/Страницы/ИнформацияОЗаявителе.xaml";
                                            break;
                                        case FillingFor.НаСупругаИлиСупругу:
                                            url = "/БК;component/Страницы/GeneralInformation_ForSpouse.xaml";
                                            break;
                                        case FillingFor.НаНесовершеннолетнегоРебенка:
                                            url = "/БК;component/Страницы/GeneralInformation_ForUnderage.xaml";
                                            break;
                                    }
                                    break;
                                case 1:
                                    url = "/БК;component/Страницы/Доходы.xaml";
                                    break;
                                case 2:
                                    url = "/БК;component/Страницы/Расходы.xaml";
                                    break;
                                case 3:
                                    url = "/БК;component/Страницы/НедвижимоеИмущество.xaml";
                                    break;
                                case 4:
                                    url = "/БК;component/Страницы/ТранспортныеСредства.xaml";
                                    break;
                                case 5:
                                    url = "/БК;component/Страницы/СведенияОСчетахВБанкахИИныхКредитныхОрганизациях.xaml";
                                    break;
                                case 6:
                                    url = "/БК;component/Страницы/АкцииИИноеУчастиеВКоммерческихОрганизацияхИФондах.xaml";
                                    break;
                                case 7:
                                    url = "/БК;component/Страницы/ИныеЦенныеБумаги.xaml";
                                    break;
                                case 8:
                                    url = "/БК;component/Страницы/Пользование.xaml";
                                    break;
                                case 9:
                                    url = "/БК;component/Страницы/СрочныеОбязательстваФинансовогоХарактера.xaml";
                                    break;
                            }
                            // The section is looked up on the current form by URI and navigated to
                            // with the form as ExtraData, so NavigationService_Navigated can set
                            // the page's DataContext and selection.
                            if (url != null)
                            {
                                var раздел = справка.FindSectionByUri(new Uri(url, UriKind.Relative));
                                PART_NavigationFrame.NavigationService.Navigate(раздел.Uri, справка);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // If showing the preview or navigating fails, the preview is closed before the
                    // error is reported.
                    reportPreview.Close();
                    PrintErrorShow(exc);
                }
            }
        }



        private void printCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnExecutePrint(null);
        }

        private void printCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Package != null;
        }
        #endregion

        /// <summary>
        /// Сохранение файла.
        /// </summary>
        private bool Save(bool autosave = false)
        {
            // Saves the open package through Package.Save and returns its result, or false when no
            // package is open. The autosave loop calls it with autosave set to true.
            bool result;
            lock (this)
            {
                if (Package != null)
                {
                    result = Package.Save(autosave);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        private void NavigateToStartUpPage()
        {
            // The start page is navigated to without ExtraData, so NavigationService_Navigated
            // only binds its font size.
            PART_NavigationFrame.NavigationService.Navigate(new Uri("/БК;component/Страницы/НачальнаяСтраница.xaml", UriKind.RelativeOrAbsolute));
        }


        #region Properties
        /// <summary>
        /// Возвращает экземпляр класса MainWindow
        /// </summary>
        /// <value>Текущий экземпляр класса</value>
        public static MainWindow Instance { get; private set; }


        /// <summary>
        /// Разрешение автосохранения
        /// </summary>
        /// <value>
        /// true  - Разрешено автосохранение
        /// false - Не разрешено автосохранение
        /// </value>
        public bool РазрешитьАвтосохранение
        {
            get { return (bool)GetValue(СвойствоРазрешитьАвтосохранение); }
            set { SetValue(СвойствоРазрешитьАвтосохранение, value); }
        }
        /// <summary>
        /// The default value is read from the settings once, when the type is initialised. The
        /// callback writes every later change back to the settings, and the autosave loop reads
        /// that setting on each tick.
        /// </summary>
        private static readonly DependencyProperty СвойствоРазрешитьАвтосохранение = DependencyProperty.Register(
            "РазрешитьАвтосохранение", typeof(bool), typeof(MainWindow), 
            new FrameworkPropertyMetadata(
                        БК.Properties.Settings.Default.РазрешитьАвтосохранение, 
                        (d, e) =>
                        {
                            lock (Properties.Settings.Default)
                            {
                                //Set in App.Properties.Settings this changed property state
                                Properties.Settings.Default.РазрешитьАвтосохранение = (bool)e.NewValue;
                                Properties.Settings.Default.Save();
                                Logger.InfoFormat("{0}", Properties.Settings.Default.РазрешитьАвтосохранение 
                                    ? "Автосохранение включено" 
                                    : "Автосохранение выключено");
                            }
                        }
                      )
            );


        /// <summary>
        /// Включить реквизиты в печатную форму декларации.
        /// </summary>
        /// <value>
        /// true  - Включить реквизиты
        /// false - Не включать реквизиты
        /// </value>
        public bool ПечатьДопРеквизитов
        {
            get { return (bool)GetValue(СвойствоПечатьДопРеквизитов); }
            set { SetValue(СвойствоПечатьДопРеквизитов, value); }
        }
        /// <summary>
        /// This works like the autosave flag: the default comes from the settings, and changes are
        /// saved and logged. PrintAll reads the settings value when it sets PrintAddress.
        /// </summary>
        private static readonly DependencyProperty СвойствоПечатьДопРеквизитов = DependencyProperty.Register(
            "ПечатьДопРеквизитов", typeof(bool), typeof(MainWindow),
            new FrameworkPropertyMetadata(
                        БК.Properties.Settings.Default.ПечатьДопРеквизитов,
                        (d, e) =>
                            {
                                lock (Properties.Settings.Default)
                                {
                                    //Set in App.Properties.Settings this changed property state
                                    Properties.Settings.Default.ПечатьДопРеквизитов = (bool)e.NewValue;
                                    Properties.Settings.Default.Save();
                                    Logger.InfoFormat("{0}", Properties.Settings.Default.ПечатьДопРеквизитов
                                        ? "Печать доп.реквизитов включена"
                                        : "Печать доп.реквизитов выключена");
                                }
                        }
                    )
            );



        /// <summary>
        /// Количество неклассифицированных адресов
        /// </summary>
        /// <value>
        /// int - количество адресов
        /// </value>
        public int НеклассифицированныеАдреса
        {
            get { return (int)GetValue(СвойствоНеклассифицированныеАдреса); }
            set { SetValue(СвойствоНеклассифицированныеАдреса, value); }
        }
        /// <summary>
        /// Defaults to -1, and OnExecuteClosePackage resets it to -1 when a package is closed.
        /// </summary>
        private static readonly DependencyProperty СвойствоНеклассифицированныеАдреса = DependencyProperty.Register(
            "НеклассифицированныеАдреса", typeof(int), typeof(MainWindow), new PropertyMetadata(-1)
            );

        #endregion

        #region Command binding

        /// <summary>
        /// Use with "Menu.Command" to add Click event hadler and enable/disable MenuItem.
        /// </summary>
        public static readonly DependencyProperty MenuCommandProperty = DependencyProperty.RegisterAttached("MenuCommand", typeof(ICommand), typeof(MainWindow),
                new PropertyMetadata(
                    (o, a) =>
                        {
                            var element = (UIElement)o;
                            var command = (ICommand)a.NewValue;
                            var menuItem = element as MenuItem;
                            if (menuItem != null)
                            {
                                // The command is executed with a null parameter, the same as from
                                // the KeyDown handler. Handlers that expect a DP.Tuple<bool>
                                // ignore it.
                                menuItem.Click += (sender, args) => command.Execute(null);
                            }
                            var button = element as Button;
                            if (button != null)
                            {
                                button.Click += (sender, args) => command.Execute(null);
                            }
                            // IsEnabled is re-evaluated on every layout pass of the element, not
                            // on CommandManager's requery event.
                            element.LayoutUpdated += (sender, args) => element.IsEnabled = command.CanExecute(null);
                            // CommandGesture is read at the moment MenuCommand is set. In XAML the
                            // CommandGesture attribute must therefore be applied before
                            // MenuCommand, or the callback sees null and falls back to the class
                            // bindings.
                            var cgesture = GetCommandGesture(element);
                            if (!string.IsNullOrEmpty(cgesture))
                            {
                                // The text must be exactly one modifier and one key. "Ctrl+S"
                                // gives the parts "Ctrl" and "S". "Ctrl+Shift+S" has three parts
                                // and throws.
                                var parts = cgesture.Split("+".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                if (parts.Length != 2)
                                {
                                    throw new Exception("Wrong GESTURE expression. Must have '+', format: <Modifier>+<Key>. Example: Ctrl+C");
                                }
                                // Enum.Parse is case-sensitive, so "Ctrl+F5" gives Key.F5, while
                                // "Ctrl+f5" throws.
                                var key = (Key)Enum.Parse(typeof(Key), parts[1]);
                                // Only "Ctrl", "Alt" and "Shift" are recognised, spelled exactly
                                // like that. Any other word maps to None and throws below.
                                var modifier = parts[0] == "Ctrl" ? ModifierKeys.Control
                                    : (parts[0] == "Alt" ? ModifierKeys.Alt
                                    : (parts[0] == "Shift" ? ModifierKeys.Shift
                                    : ModifierKeys.None));
                                if (modifier == ModifierKeys.None)
                                {
                                    throw new Exception("Unknown KEY MODIFIER. Possible values: Ctrl, Alt, Shift.");
                                }
                                if (o is MenuItem)
                                {
                                    ((MenuItem)o).InputGestureText = cgesture;
                                }
                                lock (CommandGestures)
                                {
                                    // Dictionary.Add throws when the same gesture text is
                                    // registered twice, for example two elements both declaring
                                    // "Ctrl+S".
                                    CommandGestures.Add(cgesture, new DP.Tuple<Key, ModifierKeys, ICommand>(key, modifier, command));
                                }
                            }
                            else if (InputBindingCollection != null)
                            {
                                // Without an explicit gesture, the class input binding whose
                                // command is the same object is used to build the gesture text.
                                var bind = InputBindingCollection.FirstOrDefault(i => ReferenceEquals(i.Command, command));
                                if (bind != null)
                                {
                                    var gest = bind.Gesture as KeyGesture;
                                    if (gest != null)
                                    {
                                        const string delimiter = "+";
                                        // Builds the text in the order Ctrl, Alt, Shift, key,
                                        // leaving out modifiers that are absent. For example,
                                        // Control with Key.M gives "Ctrl+M".
                                        cgesture = string.Join(delimiter, new[] {
                                                    (gest.Modifiers & ModifierKeys.Control) == ModifierKeys.Control ? "Ctrl" : null 
                                                    , (gest.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt ? "Alt" : null 
                                                    , (gest.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift ? "Shift" : null 
                                                    , gest.Key.ToString()
                                                }.Where(i => i != null).ToArray());
                                        if (o is MenuItem)
                                        {
                                            ((MenuItem)o).InputGestureText = cgesture;
                                        }
                                        lock (CommandGestures)
                                        {
                                            // The indexer overwrites, so the same class binding
                                            // reached from a menu item and a button does not
                                            // throw.
                                            CommandGestures[cgesture] = new DP.Tuple<Key, ModifierKeys, ICommand>(gest.Key, gest.Modifiers, command);
                                        }
                                    }
                                }
                            }
                        }
                    )
            );

        /// <summary>
        /// Global Execution Command Gestures
        /// </summary>
        private static readonly Dictionary<string, DP.Tuple<Key, ModifierKeys, ICommand>> CommandGestures = new Dictionary<string, DP.Tuple<Key, ModifierKeys, ICommand>>();
        /// <summary>
        /// Gets Menu.Command
        /// </summary>
        /// <param name="o">MenuItem</param>
        public static ICommand GetMenuCommand(DependencyObject o)
        {
            return (ICommand)o.GetValue(MenuCommandProperty);
        }
        /// <summary>
        /// Sets Menu.Command
        /// </summary>
        /// <param name="o">MenuItem</param>
        /// <param name="value">Handler</param>
        public static void SetMenuCommand(DependencyObject o, ICommand value)
        {
            o.SetValue(MenuCommandProperty, value);
        }

        /// <summary>
        /// Attached gesture text in the form "&lt;Modifier&gt;+&lt;Key&gt;". The MenuCommand
        /// callback is its only reader here.
        /// </summary>
        public static readonly DependencyProperty CommandGestureProperty =
            DependencyProperty.RegisterAttached("CommandGesture", typeof(string), typeof(MainWindow), new PropertyMetadata(null));
        /// <summary>
        /// Gets Menu.CommandGesture
        /// </summary>
        /// <param name="element">Target Element</param>
        public static string GetCommandGesture(UIElement element)
        {
            return (string)element.GetValue(CommandGestureProperty);
        }
        /// <summary>
        /// Sets Menu.CommandGesture
        /// </summary>
        /// <param name="element">Target Element</param>
        /// <param name="value">Command Gesture</param>
        public static void SetCommandGesture(UIElement element, string value)
        {
            element.SetValue(CommandGestureProperty, value);
        }
        #endregion

        #region Panels

        /// <summary>
        /// The drag state below is shared by both panel splitters. Each DragStarted resets it and
        /// each DragCompleted clears it, so only one drag is tracked at a time.
        /// </summary>
        private bool IsDragging;

        private double DraggedPanelWidth;

        /// <summary>
        /// The horizontal change summed since the drag started. It is added to the width recorded
        /// at the start rather than to the current width.
        /// </summary>
        private double Delta;

        /// <summary>
        /// The font size in effect after the constructor. Window_Loaded shows it in the font combo
        /// box.
        /// </summary>
        private double InitialFontSize;

        /// <summary>
        /// Writes the current in-memory package next to its file as "Cmp-&lt;name&gt;" and starts
        /// the configured comparer on the saved file and that copy. For example, "D:\a\x.xsb" is
        /// compared with "D:\a\Cmp-x.xsb".
        /// </summary>
        private void CompareMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var comparerPath = БК.Properties.Settings.Default.ComparerPath;
            // The comparer path is checked before the package, so an invalid path is reported even
            // when nothing is open.
            if (!File.Exists(comparerPath))
            {
                MessageBox.Show("Путь к файлу программы сравнения не найден", "Сравнение справок", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (Package == null)
            {
                return;
            }
            var fileName = Package.ИмяФайла;
            var compareFileName = Path.Combine(Path.GetDirectoryName(fileName), string.Format("Cmp-{0}", Path.GetFileName(fileName)));
            Package.SaveAs(compareFileName);
            Process.Start(new ProcessStartInfo(comparerPath)
            {
                Arguments = string.Format(" \"{0}\" \"{1}\" ", fileName, compareFileName)
            });
        }

        /// <summary>
        /// Records the panel's rendered width when the drag starts. DragDelta adds the summed
        /// change to this value.
        /// </summary>
        private void PackagePanel_Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            IsDragging = true;
            DraggedPanelWidth = PackagePanel.ActualWidth;
            Delta = 0d;
        }

        private void PackagePanel_Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;
            Delta = 0d;
            DraggedPanelWidth = 0d;
        }

        /// <summary>
        /// Chooses the short text view below 200 units and the long one otherwise. For example, 199
        /// gives short and 200 gives long.
        /// </summary>
        private void ShortOrLongTextView()
        {
            if (PackagePanel.Width < 200d)
            {
                IsShortTextView = true;
                IsLongTextView = false;
                return;
            }
            IsShortTextView = false;
            IsLongTextView = true;
        }

        /// <summary>
        /// Example: the panel starts at 250 and the user drags by +30 and then -100, so Delta is
        /// -70 and the width becomes 180, unless MinWidth is higher. The short view is then chosen,
        /// and the width is saved to the settings on every step.
        /// </summary>
        private void PackagePanel_Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (IsDragging)
            {
                Delta += e.HorizontalChange;
                PackagePanel.Width = Math.Max(PackagePanel.MinWidth, DraggedPanelWidth + Delta);
                ShortOrLongTextView();
                lock (Properties.Settings.Default)
                {
                    Properties.Settings.Default.ШиринаПанелиПакета = PackagePanel.Width;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// The same as the package panel drag, but for the section-list panel. It does not switch
        /// the text view.
        /// </summary>
        private void DocumentPanel_Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (IsDragging)
            {
                Delta += e.HorizontalChange;
                DocumentPanel.Width = Math.Max(DocumentPanel.MinWidth, DraggedPanelWidth + Delta);
                lock (Properties.Settings.Default)
                {
                    Properties.Settings.Default.ШиринаПанелиСпискаРазделов = DocumentPanel.Width;
                    Properties.Settings.Default.Save();
                }
            }
        }

        private void DocumentPanel_Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            IsDragging = true;
            DraggedPanelWidth = DocumentPanel.ActualWidth;
            Delta = 0d;
        }

        private void DocumentPanel_Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;
            Delta = 0d;
            DraggedPanelWidth = 0d;
        }

        #endregion

        /// <summary>
        /// Invoking an empty action at Background priority blocks until the dispatcher has run all
        /// queued work of higher priority, such as layout and rendering.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        /// <summary>
        /// Removes a leading "~$" from either the whole string or the file-name part. For example,
        /// "~$a.xsb" gives "a.xsb" and "C:\d\~$a.xsb" gives "C:\d\a.xsb". Other paths are returned
        /// unchanged.
        /// </summary>
        private static string FromTemporal(string source)
        {
            if (source.StartsWith("~$"))
            {
                return source.Substring(2);
            }
            if (Path.GetFileName(source).StartsWith("~$"))
            {
                return Path.Combine(Path.GetDirectoryName(source), Path.GetFileName(source).Substring(2));
            }
            return source;
        }

        /// <summary>
        /// Start-up sequence, called from MW_ContentRendered: hook navigation, restore fonts and
        /// panel widths, offer autosave recovery, open a command-line file or loop the startup
        /// dialog, and then start the autosave loop.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Navigating blocks Back and guards the self form. Navigated binds the page font and
            // DataContext and the section selection.
            PART_NavigationFrame.NavigationService.Navigated += NavigationService_Navigated;
            PART_NavigationFrame.NavigationService.Navigating += NavigationService_Navigating;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("ru-RU");
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("ru-RU");
            // The handler is attached before Text is set, so choosing a size later saves it. The
            // initial text comes from InitialFontSize.
            ComboBox_FontSize.SelectionChanged += ComboBox_SelectionChanged;
            ComboBox_FontSize.Text = ((int)InitialFontSize).ToString();
            DocumentPanel.Width = Properties.Settings.Default.ШиринаПанелиСпискаРазделов;
            PackagePanel.Width = Properties.Settings.Default.ШиринаПанелиПакета;
            ShortOrLongTextView();

            // A recovery entry that points to an existing file means the previous session did not
            // clear it. Clearing it happens after Save As and when a package is closed.
            var autoSavedFile = Properties.Settings.Default.ПоследнийАвтоСохранённыйФайл;
            var isTemporalFileName = Properties.Settings.Default.IsTemporalFileName;
            if (!string.IsNullOrEmpty(autoSavedFile) && File.Exists(autoSavedFile))
            {
                if (MessageBox.Show("Предыдущий сеанс работы программы был завершён некорректно,\nпродолжить работу?", БК.Properties.Resources.Внимание, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    OnExecuteOpen(autoSavedFile, true, false);
                    if (Package != null)
                    {
                        // The temporary-name flag is restored, so a package that was never saved
                        // still asks for a name on the next save. The real name comes from
                        // removing the "~$" prefix.
                        Package.IsTemporalFileName = isTemporalFileName;
                        Package.ИмяФайла = FromTemporal(autoSavedFile);
                    }
                }
                else
                {
                    // Declining recovery deletes the autosaved file. DeleteFile ignores any
                    // failure. The recovery settings are then cleared.
                    DeleteFile(autoSavedFile);
                    lock (Properties.Settings.Default)
                    {
                        Properties.Settings.Default.ПоследнийАвтоСохранённыйФайл = null;
                        Properties.Settings.Default.IsTemporalFileName = false;
                        Properties.Settings.Default.Save();
                    }
                }
            }
            UpdateLastFilesView();

            var app = (App)Application.Current;
            // A file passed by the App opens like a normal file. For the print and print-preview
            // commands, pending dispatcher work is drained first and then the current form is
            // printed. After a command-line open this method returns before the autosave loop
            // below starts.
            if (app.Source != null)
            {
                OnExecuteOpen(app.Source, false, app.IsDraft);
                if (Package != null)
                {
                    switch (app.Command)
                    {
                        case AppCommand.PrintPreview:
                        case AppCommand.Print:
                            DoEvents();
                            OnExecutePrint(null);
                            return;
                        default:
                            return;
                    }
                }
            }

            if (Package == null)
            {
                // The startup dialog repeats until the user closes it without a result or a choice
                // succeeds. A new StartupWindow is created on each round, because a closed WPF
                // window cannot be shown again.
                var startupWindow = new StartupWindow();
                while (true)
                {
                    // A new flag for each round. Handlers that finish their work set Item1 through
                    // SetHandledForAnonimousObject.
                    var handled = new DP.Tuple<bool> { Item1 = false };
                    if (!startupWindow.ShowDialog().GetValueOrDefault())
                    {
                        break;
                    }
                    if (startupWindow.Command == StartupWindowCommand.Test)
                    {
                        OnExecuteNewInquiryForm(handled);
                        if (handled.Item1)
                        {
                            break;
                        }
                    }
                    if (startupWindow.Command == StartupWindowCommand.New)
                    {
                        OnExecuteNewInquiryFormFillingForYouself(handled);
                        if (handled.Item1)
                        {
                            break;
                        }
                    }
                    if (startupWindow.Command == StartupWindowCommand.Open)
                    {
                        // Opening counts as done only when a package is actually loaded. The open
                        // handler sets the flag even when the file dialog was cancelled.
                        OnExecuteOpen(handled);
                        if (handled.Item1 && Package != null)
                        {
                            break;
                        }
                    }
                    if (startupWindow.Command == StartupWindowCommand.OpenRecent)
                    {
                        // The recent entry's path travels in the dialog's Tag. When it fails to
                        // open, the user may remove it from the saved recent list.
                        var recentFile = startupWindow.Tag as string;
                        OnExecuteOpen(recentFile, false, false);
                        if (Package != null)
                        {
                            break;
                        }
                        if (MessageBox.Show("Удалить файл из списка быстрого запуска?", "Вопрос", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes
                            && Properties.Settings.Default.ПоследниеФайлы != null)
                        {
                            Properties.Settings.Default.ПоследниеФайлы.Remove(recentFile);
                            Properties.Settings.Default.Save();
                        }
                    }
                    startupWindow = new StartupWindow();
                }
            }

            // Raises PropertyChanged for FontSize, because bindings to this INotifyPropertyChanged
            // source may need the font restored in the constructor.
            OnPropertyChanged("FontSize");
            if (!Properties.Settings.Default.РазрешитьАвтосохранение)
            {
                Logger.WarnFormat("Внимание: Автосохранение отключено");
            }
            // A pool thread sleeps Константы.ВремяЗадержкиЦиклаАвтосохранения in an endless loop
            // and then saves on the GUI thread through Dispatcher.Invoke under _saveSync. The
            // setting is read on every tick, so switching autosave on or off takes effect on the
            // next cycle.
            ThreadPool.QueueUserWorkItem(state =>
            {
                while (true)
                {
                    Thread.Sleep(Константы.ВремяЗадержкиЦиклаАвтосохранения);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lock (_saveSync)
                        {
                            if (Properties.Settings.Default.РазрешитьАвтосохранение)
                            {
                                Save(true);
                            }
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// Cancels all Back navigation. It also keeps the user on the first section of an
        /// incomplete self form by redirecting to the warning page.
        /// </summary>
        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                e.Cancel = true;
                return;
            }
            // Only navigation whose ExtraData is a self form with ПризнакЗаполненияОсновныхДанных
            // false is restricted. Spouse and child forms are never redirected.
            var справкаНаСебя = e.ExtraData as СправкаНаСебя;
            if (справкаНаСебя != null && !справкаНаСебя.ПризнакЗаполненияОсновныхДанных)
            {
                Logger.DebugFormat("NavigationService_Navigating:ПризнакЗаполненияОсновныхДанных:\"{0}\"", false);
                // The warning page itself is exempt, otherwise redirecting to it would cancel
                // itself.
                if (!Раздел.Equals(e.Uri, ПредупреждениеОНеобходимостиЗаполнитьДанныеОЗаявителе))
                {
                    var раздел = справкаНаСебя.FindSectionByUri(e.Uri);
                    // Only the first section (index 0) stays reachable. Going to any other section
                    // is cancelled, the warning page is shown with the form, and the requested
                    // section is still marked selected in the tree.
                    if (Array.IndexOf(справкаНаСебя.Sections, раздел) != 0)
                    {
                        e.Cancel = true;
                        PART_NavigationFrame.NavigationService.Navigate(ПредупреждениеОНеобходимостиЗаполнитьДанныеОЗаявителе, справкаНаСебя);
                        PART_StandardNavigationPanel.Visibility = Visibility.Visible;
                        раздел.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// After each navigation, it binds the page font to the window, gives the page its form as
        /// DataContext and its section as Tag, and marks the form and section selected.
        /// </summary>
        private void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            // Frame не передаёт страницам наследуемые свойства окна: размер шрифта страницы берётся у окна
            var страница = e.Content as Page;
            if (страница != null)
            {
                System.Windows.Data.BindingOperations.SetBinding(страница, Page.FontSizeProperty, new System.Windows.Data.Binding("FontSize") { Source = this });
            }
            // Navigations made with a form in ExtraData set the DataContext. Navigations without
            // it use the page's existing DataContext to find the form and section.
            if (e.ExtraData != null)
            {
                var page = e.Content as Page;
                if (page != null)
                {
                    var справка = e.ExtraData as Справка;
                    if (справка != null)
                    {
                        справка.IsSelected = true;
                        var раздел = справка.FindSectionByUri(e.Uri);
                        if (раздел != null)
                        {
                            раздел.IsSelected = true;
                            PART_StandardNavigationPanel.Visibility = Visibility.Visible;
                            page.Tag = раздел;
                        }
                    }
                    page.DataContext = e.ExtraData;
                }
            }
            else
            {
                var page = e.Content as Page;
                if (page != null)
                {
                    var справка = page.DataContext as Справка;
                    if (справка != null)
                    {
                        справка.IsSelected = true;
                        var раздел = справка.FindSectionByUri(e.Uri);
                        if (раздел != null)
                        {
                            page.Tag = раздел;
                            PART_StandardNavigationPanel.Visibility = Visibility.Visible;
                            раздел.IsSelected = true;
                        }
                    }
                }
            }
        }

        #region Test Methods
        /// <summary>
        /// Example_Create_FillingFor_Youself
        /// </summary>
        /// <returns></returns>
        private static Справка Example_Create_FillingFor_Youself(Пакет package)
        {
            // Builds a self form filled with sample entries in every chapter: incomes,
            // acquisitions with funding sources, real estate of each ownership kind, vehicles,
            // accounts, securities, property in use, obligations and an attachment. CreatePackage
            // calls it.
            var applicantsSelf = Справка.Create(FillingFor.НаСебя, package);
            // As in the real self-form command, the form's personal data are set to its applicant
            // data.
            applicantsSelf.ЛичныеДанные = applicantsSelf.ЛичныеДанныеЗаявителя;
            applicantsSelf.Доходы.Add(new ИнойДоходПолученныйОтФизическогоЛица
            {
                КатегорияДохода = "Выигрыш в карты",
                ВеличинаДохода = 100000M,
                Имя = "Иванов Петр Сергеевич",
            });
            applicantsSelf.Доходы.Add(new ИнойДоход { КатегорияДохода = "Выплаты участникам боевых действий", ВеличинаДохода = 100000M, });
            applicantsSelf.Доходы.Add(new ДоходПолученныйОтПродажиТранспортногоСредства
                                          {
                                              ВидТранспортногоСредства = ВидТранспортногоСредства.ЛегковойАвтомобиль,
                                              МаркаТранспортногоСредства = "Лексус",
                                              МодельТранспортногоСредства = "RX60",
                                              ГодВыпуска = 2001,
                                              ВеличинаДохода = 1500000M,
                                          });
            applicantsSelf.Доходы.Add(new ДоходПолученныйОтПродажиТранспортногоСредства
                {
                    ВидТранспортногоСредства = ВидТранспортногоСредства.СельскохозяйственнаяТехника,
                    НаименованиеТранспортногоСредства = "Трактор",
                    МаркаТранспортногоСредства = "KIOTI",
                    МодельТранспортногоСредства = "DK551",
                    ГодВыпуска = 2013,
                    ВеличинаДохода = 1500000M,
                });
            applicantsSelf.Доходы.Add(new ДоходПолученныйОтПродажиКвартиры
                {
                    ВеличинаДохода = 7500000M,
                    МестонахождениеИмущества = new Адрес
                    {
                        Страна = Страны.Countries.First().Value,
                        Регион = "Республика Башкортостан",
                        Район = "Кармаскалиинский район",
                        Город = "село Суук-Чишма",
                        Улица = "ул. Ленина",
                        Дом = "5",
                        Корпус = "2",
                        Квартира = "7",
                    },
                    Площадь = 120.3M,
                });
            applicantsSelf.Доходы.Add(new ДоходПолученныйОтСдачиКвартирыВАренду
                {
                    ВеличинаДохода = 40000M,
                    МестонахождениеИмущества = new Адрес
                    {
                        Страна = Страны.Countries.First().Value,
                        Регион = "Республика Татарстан",
                        Город = "г.Казань",
                        Улица = "пр.Ямашева",
                        Дом = "14",
                        Квартира = "8",
                    },
                    Площадь = 54.7M,
                });
            applicantsSelf.Доходы.Add(new ДоходПолученныйОтПродажиГаража
                {
                    ВеличинаДохода = 137000M,
                    МестонахождениеИмущества = new Адрес
                    {
                        Страна = Страны.Countries.First().Value,
                        Регион = "Республика Башкортостан",
                        Район = "Кармаскалиинский район",
                        Город = "село Суук-Чишма",
                        Улица = "ул. Пушкина",
                        Строение = "Гаражный кооператив, зд.319",
                    },
                    Площадь = 20.4M,
                });
            applicantsSelf.Доходы.Add(new ДоходПолученныйОтПродажиЗемельногоУчастка
                {
                    ВеличинаДохода = 2000000M,
                    МестонахождениеИмущества = new Адрес
                    {
                        Страна = Страны.Countries.First().Value,
                        Регион = "Московская область",
                        Город = "г.Клин, пос.Чайковского",
                    },
                    Площадь = 1000M,
                });
            applicantsSelf.Доходы.Add(new ДоходПолученныйОтПродажиЦенныхБумаг
                {
                    ВеличинаДохода = 700000M,
                });
            applicantsSelf.Доходы.Add(new ДоходПолученныйОтПродажиДолиВУставномКапитале
                {
                    ВеличинаДохода = 800000M,
                });

            //Купленные земельный участок
            applicantsSelf.Расходы.Add(new Приобретение<Актив>
                {
                    Актив = new ЗемельныйУчасток { НаименованиеНедвижимогоИмущества = "Участок в дачном поселке" },
                    ОснованиеПриобретения = "Договор купли/продажи",
                    ИсточникиСредств = new ObservableCollection<ИсточникСредств>
                        {
                            new ИсточникСредств {Источник = "Заработная плата", СуммаСредств = 50000},
                            new ИсточникСредств
                                {
                                    Источник = new ДоходПолученныйОтПродажиГаража(typeof(ФильтрУдаленияСвойстваВеличинаДохода))
                                        {
                                            ВеличинаДохода = 137000M,
                                            МестонахождениеИмущества = new Адрес
                                            {
                                                Страна = Страны.Countries.First().Value,
                                                Регион = "Республика Башкортостан",
                                                Район = "Кармаскалиинский район",
                                                Город = "село Суук-Чишма",
                                                Улица = "ул. Пушкина",
                                                Строение = "Гаражный кооператив, зд.319",
                                            },
                                            Площадь = 20.4M,
                                        }
                                },
                        },
                    СуммаСделки = 1000000M,
                });
            //Квартира
            applicantsSelf.Расходы.Add(new Приобретение<Актив>
                {
                    Актив = new Квартира(),
                    ОснованиеПриобретения = "Договор купли/продажи",
                    ИсточникиСредств = new ObservableCollection<ИсточникСредств>
                        {
                            new ИсточникСредств {Источник = new Доход(typeof(ФильтрУдаленияСвойстваВеличинаДохода)){ВидДохода = ВидДохода.ДоходОтПедагогическойИНаучнойДеятельности, ВеличинаДохода = 50000M}},
                            new ИсточникСредств {Источник = new ИнойДоходПрочее(typeof(ФильтрУдаленияСвойстваВеличинаДохода))
                                {
                                    КатегорияДохода = "Накопления за предыдущие годы", ВеличинаДохода = 50000M,
                                }},
                            new ИсточникСредств {Источник = "Заработная плата"},
                        },
                    СуммаСделки = 1000000M,
                });
            //Автотранспорт:
            applicantsSelf.Расходы.Add(new Приобретение<Актив>
                {
                    Актив = new ТранспортноеСредство { ВидТранспортногоСредства = ВидТранспортногоСредства.ЛегковойАвтомобиль, МодельТранспортногоСредства = "Land Rover", МаркаТранспортногоСредства = "Range Rover Sport", ГодВыпуска = 2014 },
                    ОснованиеПриобретения = "Договор купли/продажи",
                    ИсточникиСредств = new ObservableCollection<ИсточникСредств>
                        {
                            new ИсточникСредств {Источник = "Заработная плата"},
                        },
                    СуммаСделки = 2500000M,
                });
            applicantsSelf.Расходы.Add(new Приобретение<Актив>
                {
                    Актив = new ТранспортноеСредство { ВидТранспортногоСредства = ВидТранспортногоСредства.ЛегковойАвтомобиль, МодельТранспортногоСредства = "Ауди", МаркаТранспортногоСредства = "A8", ГодВыпуска = 2010 },
                    ОснованиеПриобретения = "Договор купли/продажи",
                    ИсточникиСредств = new ObservableCollection<ИсточникСредств> { new ИсточникСредств { Источник = "Заработная плата" }, },
                    СуммаСделки = 5000000M,
                });
            applicantsSelf.Расходы.Add(new Приобретение<Актив>
                {
                    Актив = new ТранспортноеСредство { ВидТранспортногоСредства = ВидТранспортногоСредства.ВодныйТранспорт, МодельТранспортногоСредства = "Казанка", МаркаТранспортногоСредства = "M4", ГодВыпуска = 2001 },
                    ОснованиеПриобретения = "Договор купли/продажи",
                    ИсточникиСредств = new ObservableCollection<ИсточникСредств> { new ИсточникСредств { Источник = "Заработная плата" }, },
                    СуммаСделки = 50000M,
                });
            //Участие в коммерческой организации:
            applicantsSelf.Расходы.Add(new Приобретение<Актив>
                {
                    Актив = new УчастиеВКоммерческихОрганизацияхИФондах
                        {
                            КоммерческаяОрганизация = new КоммерческаяОрганизация
                            {
                                Имя = "Газпром",
                                ОрганизационноПравоваяФорма = "ОАО",
                                ЮридическийАдрес = new Адрес { Страна = Страны.Countries.First().Value, Город = "г. Москва", Улица = "ул. Намёткина", Дом = "16" },
                                УставнойКапитал = 118367564500M,
                            },
                            КоличествоАкций = 50M,
                            НоминальнаяСтоимостьАкции = 1000M,
                            ОснованиеУчастия = "Личные отношения",
                        },
                    ИсточникиСредств = new ObservableCollection<ИсточникСредств>
                        {
                            new ИсточникСредств {Источник = "Заработная плата"},
                        },
                    СуммаСделки = 1500000M,
                });
            //END chapter 2

            //Chapter 3 BEGIN
            applicantsSelf.НедвижимоеИмущество.Add(new Собственность<НедвижимоеИмущество>
                {
                    Имущество = new Квартира { МестонахождениеИмущества = new Адрес { Страна = Страны.Countries.First().Value, Регион = "Московская область", Город = "г. Одинцово", Улица = "ул. Ленина", Дом = "51", Квартира = "18" }, Площадь = 120M },
                    ВидСобственности = ВидСобственности.Индивидуальная,
                });
            // The share size is set by casting the ownership record to ДолеваяСобственность after
            // it has been added to the collection.
            var долеваяСобственность = new Собственность<НедвижимоеИмущество>
            {
                Имущество = new Квартира { МестонахождениеИмущества = new Адрес { Страна = Страны.Countries.First().Value, Город = "г. Москва", Улица = "ул. Тверская", Дом = "4", Квартира = "6" }, Площадь = 320M },
                ВидСобственности = ВидСобственности.Долевая,
            };
            applicantsSelf.НедвижимоеИмущество.Add(долеваяСобственность);
            ((ДолеваяСобственность)долеваяСобственность).РазмерДоли = "1/4";
            // The joint-ownership record receives its co-owners through a cast to
            // СовместнаяСобственность after it has been added.
            var совместнаяСобственность = new Собственность<НедвижимоеИмущество>
            {
                Имущество = new Квартира { МестонахождениеИмущества = new Адрес { Страна = Страны.Countries.First().Value, Город = "г. Москва", Улица = "ул. Живописная", Дом = "4", Корпус = "4", Квартира = "2" }, Площадь = 320M },
                ВидСобственности = ВидСобственности.Совместная,
            };
            applicantsSelf.НедвижимоеИмущество.Add(совместнаяСобственность);
            ((СовместнаяСобственность)совместнаяСобственность).AddRange(new[]
                        {
                            new ФизическоеЛицо { Имя = "Иванов Сергей Иванович", ДатаРождения = new DateTime(1956, 1, 12) },
                            new ФизическоеЛицо { Имя = "Иванов Петр Сергеевич", ДатаРождения = new DateTime(1945, 6, 5) },
                        });
            applicantsSelf.ТранспортныеСредства.Add(new Собственность<ТранспортноеСредство>
            {
                Имущество = new ТранспортноеСредство
                {
                    ВидТранспортногоСредства = ВидТранспортногоСредства.ЛегковойАвтомобиль,
                    МодельТранспортногоСредства = "S600",
                    МаркаТранспортногоСредства = "Мерседес",
                    ГодВыпуска = 2014,
                },
                ВидСобственности = ВидСобственности.Индивидуальная,
            });
            applicantsSelf.ТранспортныеСредства.Add(new Собственность<ТранспортноеСредство>
                {
                    Имущество = new ТранспортноеСредство
                    {
                        ВидТранспортногоСредства = ВидТранспортногоСредства.МототранспортноеСредство,
                        НаименованиеТранспортногоСредства = "Мотоцикл",
                        МаркаТранспортногоСредства = "Ямаха",
                        МодельТранспортногоСредства = "XJ6 Diversion",
                        ГодВыпуска = 2014,
                    },
                    ВидСобственности = ВидСобственности.Индивидуальная,
                });
            //Chapter 3 END
            //Chapter 4 BEGIN
            applicantsSelf.Счета.Add(new Счет
                {
                    ВидСчета = "Текущий",
                    ВалютаСчета = "Рубль",
                    ДатаОткрытияСчета = new DateTime(2006, 1, 14),
                    ОстатокНаСчете = 412640M,
                    СуммаПоступившихСредств = 20000M,
                    КредитнаяОрганизация = "МБОАО \"Сбербанк России\" ДО Стромынское № 9038/0034",
                });
            applicantsSelf.Счета.Add(new Счет
            {
                ВидСчета = "Депозитный",
                ВалютаСчета = "Евро",
                ДатаОткрытияСчета = new DateTime(2007, 5, 20),
                ОстатокНаСчете = 2000000M,
                СуммаПоступившихСредств = 74653.17M,
                КредитнаяОрганизация = "МБОАО \"Сбербанк России\" ДО Стромынское № 9038/1716",
            });
            applicantsSelf.Счета.Add(new Счет
                {
                    ВидСчета = "Текущий",
                    ВалютаСчета = "Рубль",
                    ДатаОткрытияСчета = new DateTime(2007, 12, 14),
                    ОстатокНаСчете = 438543.0M,
                    СуммаПоступившихСредств = 678.45M,
                    КредитнаяОрганизация = "ОАО \"Газпромбанк\"",
                });
            applicantsSelf.Счета.Add(new Счет
            {
                ВидСчета = "Текущий",
                ВалютаСчета = "Рубли",
                ДатаОткрытияСчета = new DateTime(2001, 12, 14),
                ОстатокНаСчете = 10M,
                СуммаПоступившихСредств = 0.12M,
                КредитнаяОрганизация = "ЗАО \"ВТБ24\"",
            });
            applicantsSelf.Счета.Add(new Счет
            {
                ВидСчета = "Ссудный",
                ВалютаСчета = "Рубль",
                ДатаОткрытияСчета = new DateTime(2008, 8, 5),
                ОстатокНаСчете = 45M,
                СуммаПоступившихСредств = 0.04M,
                КредитнаяОрганизация = "ЗАО \"Райфайзен банк Астрия\"",
            });
			//Chapter 4 END

			//Chapter 5 BEGIN
            applicantsSelf.ЦенныеБумаги.Add(new УчастиеВКоммерческихОрганизацияхИФондах
                {
                    КоммерческаяОрганизация = new КоммерческаяОрганизация
                    {
                        Имя = "Газпром",
                        ОрганизационноПравоваяФорма = "ОАО",
                        ЮридическийАдрес = new Адрес { Страна = Страны.Countries.First().Value, Город = "г. Москва", Улица = "ул. Намёткина", Дом = "16" },
                        УставнойКапитал = 118367564500M,
                    },
                });
            applicantsSelf.ИныеЦенныеБумаги.Add(new ЦеннаяБумага
                {
                    ВидЦеннойБумаги = "Вексель",
                    Эмитент = "\"ОАО Банк Москвы\"",
                    НоминальнаяВеличинаОбязательства = 100000M,
                    ОбщееКоличество = 5M,
                });
            //Chapter 5 END

            //Chapter 6 BEGIN
            applicantsSelf.НедвижимоеИмуществоВПользовании.Add(new Пользование<НедвижимоеИмущество>
                {
                    ВидПользования = "Фактическое предоставление",
                    Начало = 2005,
                    Конец = null,
                    ОснованиеПользования = "Фактическое предоставление",
                    Имущество = new Квартира { МестонахождениеИмущества = new Адрес { Страна = Страны.Countries.First().Value, Город = "г. Москва", Улица = "Краснопресненская наб.", Дом = "15", Квартира = "10" }, Площадь = 120M },
                });
            applicantsSelf.НедвижимоеИмуществоВПользовании.Add(new Пользование<НедвижимоеИмущество>
                {
                    Начало = 2007,
                    Конец = "2056",
                    ВидПользования = "Аренда",
                    ОснованиеПользования = "Договор аренды с департаментом Правительства Москвы №1234 от 01.07.2007",
                    Имущество = new НедвижимоеИмущество { ВидНедвижимогоИмущества = ВидНедвижимогоИмущества.ЗемельныйУчастокПодГаражом, МестонахождениеИмущества = new Адрес { Страна = Страны.Countries.First().Value, Город = "г. Москва", Улица = "Проектируемый пр-д.", Строение = "вл.14" }, Площадь = 20M },
                });

            applicantsSelf.НедвижимоеИмуществоВПользовании.Add(new Пользование<НедвижимоеИмущество>
                {
                    ОснованиеПользования = "фактическое предоставление",
                    ВидПользования = "Безвозмездное пользование",
                    Начало = 2003,
                    Конец = null,
                    Имущество = new НедвижимоеИмущество { ВидНедвижимогоИмущества = ВидНедвижимогоИмущества.ДачныйДом, МестонахождениеИмущества = new Адрес { Страна = Страны.Countries.First().Value, Регион = "Московская область", Район = "Дмитровский район", Город = "деревня Петрово", Улица = "ДНТ \"Строитель\"", Строение = "уч. \"№20\"" }, Площадь = 70M },
                });
            //Chapter 6 END

            //Chapter 7 BEGIN
            applicantsSelf.СрочныеОбязательства.Add(new СрочноеОбязательство
                {
                    ВидОбязательства = "Кредит",
                    ПоясненияОбязательства = "на ремонт дачного дома",
                    ВтораяСторонаОбязательства = "ЗАО \"Райфайзен Банк Австрия\", г.Москва, ул.Троицкая д.17, стр.1",
                    ОснованиеВозникновения = "Договор №CTR/425250/CBD от 05.08.2008",
                    СуммаОбязательства = 1500000M,
                    РазмерОбязательства = 1000000M,
                    УсловиеОбязательства = "19% (дачный дом в залоге)",
                });
            applicantsSelf.СрочныеОбязательства.Add(new СрочноеОбязательство
                {
                    ВидОбязательства = "Кредит",
                    ПоясненияОбязательства = "на строительство гаража",
                    ВтораяСторонаОбязательства = "ООО \"Ромашка\", ИНН 7705934055, г.Москва, ул.Ильинка д.16, кор.1, офис 13",
                    ОснованиеВозникновения = "Договор №01/2010 от 09.01.2010",
                    СуммаОбязательства = 50000M,
                    РазмерОбязательства = 45000M,
                    УсловиеОбязательства = "0%",
                });

            applicantsSelf.СрочныеОбязательства.Add(new СрочноеОбязательство
                {
                    ВидОбязательства = "Предоставление в аренду двухкомнатной квартиры (Московская область, Ленинский район, г/п Московский, ул.Солнечная д.14, кв.99)",
                    ВтораяСторонаОбязательства = "Сидоров Николай Петрович, 15.08.1949 г.р.,г. Москва, ул.Садовая д.1, кв.1",
                    ОснованиеВозникновения = "Договор №78988/2008 от 15.04.2008",
                    СуммаОбязательства = 35000M,
                    РазмерОбязательства = 0M,
                    УсловиеОбязательства = "0%",
                });
            //Chapter 7 END

            applicantsSelf.Приложения.Add(new Приложение { Наименование = "Пакет документов", КоличествоЛистов = 3, ИмяФайла = "Документ1.doc" });

            return applicantsSelf;
        }

        /// <summary>
        /// Example_Create_FillingFor_Spouse
        /// </summary>
        /// <returns></returns>
        private static Справка Example_Create_FillingFor_Spouse(Пакет package)
        {
            // Builds a spouse form with sample incomes, acquisitions and its own personal data.
            // CanEditSexKindForApplicant is turned off on this form.
            var супруг = new СправкаНаСупругаИлиСупругу(package)
            {
                CanEditSexKindForApplicant = false,
            };

            супруг.Доходы.Add(new ИнойДоход { КатегорияДохода = "Выплаты участникам боевых действий", ВеличинаДохода = 100000M, });
            супруг.Доходы.Add(new ДоходПолученныйОтПродажиТранспортногоСредства
                {
                    МаркаТранспортногоСредства = "БМВ",
                    МодельТранспортногоСредства = "7",
                    ГодВыпуска = 2005,
                    ВидТранспортногоСредства = ВидТранспортногоСредства.ЛегковойАвтомобиль,
                    ВеличинаДохода = 2500000M,
                });
            супруг.Доходы.Add(new ДоходПолученныйОтПродажиКвартиры
                {
                    ВеличинаДохода = 5700000M,
                    МестонахождениеИмущества = new Адрес
                    {
                        Страна = Страны.Countries.First().Value,
                        Регион = "Республика Башкортостан",
                        Район = "Кармаскалиинский район",
                        Город = "село Суук-Чишма",
                        Улица = "ул. Ленина",
                        Дом = "5",
                        Корпус = "2",
                        Квартира = "7",
                    },
                    Площадь = 120.3M,
                });
            супруг.Доходы.Add(new ДоходПолученныйОтСдачиКвартирыВАренду
                {
                    ВеличинаДохода = 40000M,
                    МестонахождениеИмущества = new Адрес
                    {
                        Страна = Страны.Countries.First().Value,
                        Регион = "Республика Татарстан",
                        Город = "г.Казань",
                        Улица = "пр.Ямашева",
                        Дом = "14",
                        Квартира = "8",
                    },
                    Площадь = 54.7M,
                });
            супруг.Доходы.Add(new ДоходПолученныйОтПродажиГаража
                {
                    ВеличинаДохода = 137000M,
                    МестонахождениеИмущества = new Адрес
                    {
                        Страна = Страны.Countries.First().Value,
                        Регион = "Республика Башкортостан",
                        Район = "Кармаскалиинский район",
                        Город = "село Суук-Чишма",
                        Улица = "ул. Пушкина",
                        Строение = "Гаражный кооператив, зд.319",
                    },
                    Площадь = 20.4M,
                });
            супруг.Доходы.Add(new ДоходПолученныйОтПродажиЗемельногоУчастка
                {
                    ВеличинаДохода = 2000000M,
                    МестонахождениеИмущества = new Адрес
                    {
                        Страна = Страны.Countries.First().Value,
                        Регион = "Московская область",
                        Город = "г.Клин, пос.Чайковского",
                    },
                    Площадь = 1000M,
                });
            супруг.Доходы.Add(new ДоходПолученныйОтПродажиЦенныхБумаг
                {
                    ВеличинаДохода = 700000M,
                });
            супруг.Доходы.Add(new ДоходПолученныйОтПродажиДолиВУставномКапитале
                {
                    ВеличинаДохода = 800000M,
                });
            //END chapter 1

            //Купленные земельный участок
            супруг.Расходы.Add(new Приобретение<Актив>
                {
                    Актив = new ЗемельныйУчасток { НаименованиеНедвижимогоИмущества = "Участок в дачном поселке" },
                    ОснованиеПриобретения = "Договор купли/продажи",
                    ИсточникиСредств = new ObservableCollection<ИсточникСредств>
                        {
                            new ИсточникСредств {Источник = "Заработная плата"},
                        },
                    СуммаСделки = 1000000M,
                });
            //Автотранспорт
            супруг.Расходы.Add(new Приобретение<Актив>
                {
                    Актив = new ТранспортноеСредство { ВидТранспортногоСредства = ВидТранспортногоСредства.ЛегковойАвтомобиль, ГодВыпуска = 2013, МодельТранспортногоСредства = "БМВ", МаркаТранспортногоСредства = "7 серии" },
                    ОснованиеПриобретения = "Договор купли/продажи",
                    ИсточникиСредств = new ObservableCollection<ИсточникСредств>
                        {
                            new ИсточникСредств {Источник = "Заработная плата"},
                        },
                    СуммаСделки = 5000000M,
                });
            супруг.Расходы.Add(new Приобретение<Актив>
                {
                    Актив = new ТранспортноеСредство { ВидТранспортногоСредства = ВидТранспортногоСредства.ЛегковойАвтомобиль, ГодВыпуска = 2014, МодельТранспортногоСредства = "Ауди", МаркаТранспортногоСредства = "A6" },
                    ОснованиеПриобретения = "Договор купли/продажи",
                    ИсточникиСредств = new ObservableCollection<ИсточникСредств> { new ИсточникСредств { Источник = "Заработная плата" }, },
                    СуммаСделки = 5000000M,
                });
            //END chapter 2
            var данныеЗаявителя = new PersonalInfo
                       {
                           ДокументУдостоверяющийЛичность = new Паспорт
                                                            {
                                                                Фамилия = "Петрова",
                                                                Имя = "Елена",
                                                                Отчество = "Сергеевна",
                                                                Номер = "765432",
                                                                Серия = "9456",
                                                                ДатаРождения = new DateTime(1964,7,14),
                                                                ДатаВыдачи = new DateTime(2003, 10, 28),
                                                                ОрганВыдавшийДокумент = "ОВД Кировского района, г. Казани, республики Татарстан",
                                                                Пол = Пол.Женский,
                                                            },
                           Регистрация = new Адрес
                                         {
                                             Страна = "Российская Федерация",
                                             Индекс = "143003",
                                             Регион = "Московская область",
                                             Район = "Одинцовский район",
                                             Город = "г. Одинцово",
                                             Улица = "ул. Маршала Жукова",
                                             Дом = "19",
                                             Квартира = "43",
                                         },
                           МестоРаботы = new МестоРаботы
                                         {
                                             НазваниеОрганизации = "МИД России",
                                             Должность = "Постоянный представитель Российской Федерации при отделении ООН и других международных организациях в Женеве и Постоянный представитель Российской Федерации при конференции по разоружению в Женеве по совместительству",
                                         },
                       };
            // The personal data object is replaced completely here, unlike the child examples,
            // which fill the object the constructor created.
            супруг.ЛичныеДанные = данныеЗаявителя;

            return супруг;
        }

        /// <summary>
        /// Создание пакета с теестовыми данными
        /// </summary>
        private Пакет CreatePackage()
        {
            // The nested initializers without "new" assign into objects that the Пакет constructor
            // must already have created. If ЛичныеДанныеЗаявителя, МестоРаботы or
            // ДокументУдостоверяющийЛичность were null, this would throw a NullReferenceException.
            var package = new Пакет(this)
                          {
                              ЛичныеДанныеЗаявителя =
                                  {
                                      МестоРаботы =
                                          {
                                              НазваниеОрганизации = "МВД России",
                                              Должность = "Командующий Объединённой группировкой войск (сил) по проведению КТО на территории Северо-Кавказского региона Российской Федерации - первый заместитель командующего войсками Северо-Кавказского регионального командования внутренних войск МВД России"
                                          },
                                      ДокументУдостоверяющийЛичность =
                                          {
                                              Фамилия = "Иванов",
                                              Имя = "Иван",
                                              Отчество = "Иванович",
                                              ДатаРождения = new DateTime(1956, 5, 13),
                                              ОрганВыдавшийДокумент = "УВД Одинцовского района Московской области",
                                              ДатаВыдачи = new DateTime(2001, 7, 12),
                                              Серия = "9205",
                                              Номер = "971621",
                                              Пол = Пол.Мужской,
                                          },
                                      Регистрация = new Адрес
                                                    {
                                                        Страна = "Российская Федерация",
                                                        Индекс = "143003",
                                                        Регион = "Московская область",
                                                        Район = "Одинцовский район",
                                                        Город = "г. Одинцово",
                                                        Улица = "ул. Маршала Жукова",
                                                        Дом = "19",
                                                        Квартира = "43",
                                                    },
                                  },
                          };
            package.ОтображатьОбразы = ((App)Application.Current).RawImages;

            package.Add(Example_Create_FillingFor_Youself(package));
            package.Add(Example_Create_FillingFor_Spouse(package));
            package.Add(Example_Create_FillingFor_Underage_Girl(package));
            package.Add(Example_Create_FillingFor_Underage_Boy(package));
            return package;
        }

        private static Справка Example_Create_FillingFor_Underage_Boy(Пакет package)
        {
            // The identity document is replaced inside the ЛичныеДанные object that the form's
            // constructor created, so ЛичныеДанные must not be null there.
            var ребенок = new СправкаНаНесовершеннолетнегоРебенка(package)
            {
                ЛичныеДанные =
                {
                    ДокументУдостоверяющийЛичность = new Паспорт
                                                     {
                                                         ДатаВыдачи = new DateTime(2014, 10, 28),
                                                         ДатаРождения = new DateTime(1999, 4, 5),
                                                         Имя = "Георгий",
                                                         Отчество = "Иванович",
                                                         Фамилия = "Иванов",
                                                         ОрганВыдавшийДокумент = "Отдел ОВД, г.Одинцова и Одинцовского района, Московской области",
                                                         Номер = "895444",
                                                         Серия = "9456",
                                                         Пол = Пол.Мужской
                                                     }
                }
            };
            return ребенок;
        }

        private static Справка Example_Create_FillingFor_Underage_Girl(Пакет package)
        {
            var ребенок = new СправкаНаНесовершеннолетнегоРебенка(package)
            {
                ЛичныеДанные =
                {
                    ДокументУдостоверяющийЛичность = new СвидетельствоОРождении
                    {
                        ДатаВыдачи = new DateTime(2001, 12, 14),
                        ДатаРождения = new DateTime(2001, 11, 12),
                        Имя = "Мария",
                        Отчество = "Ивановна",
                        Фамилия = "Иванова",
                        ОрганВыдавшийДокумент = "Отдел ЗАГС, г.Одинцова и Одинцовского района, Московской области",
                        Номер = "756661",
                        Серия = "I-КБ",
                        Пол = Пол.Женский
                    }
                }
            };
            return ребенок;
        }

        #endregion


        /// <summary>
        /// Guards Save against overlapping the autosave tick. Manual saves and the autosave
        /// callback both take it.
        /// </summary>
        private object _saveSync = new object();

        /// <summary>
        /// Nesting counter for the wait cursor. Only the first BeginWaitCursor sets it, and only a
        /// return to zero clears it.
        /// </summary>
        private int refc;

        private void PART_BDSP_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Example: Begin, Begin, End keeps the wait cursor (refc is 1), and a further End clears
        /// it.
        /// </summary>
        private void BeginWaitCursor()
        {
            if (refc == 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
            ++refc;
        }

        private void EndWaitCursor()
        {
            --refc;
            // An extra EndWaitCursor, as in the print paths that end the cursor before a message
            // and again in finally, is clamped back to 0 instead of going negative.
            refc = Math.Max(refc, 0);
            if (refc == 0)
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void StopWaitCursor()
        {
            refc = 0;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Failures are swallowed, so a missing or locked temporary file never stops closing or
        /// recovery.
        /// </summary>
        private static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            } 
            catch
            {
            }
        }

        /// <summary>
        /// Deletes a temporary file and can also clear the recovery entry in the settings, so the
        /// next start does not offer it again.
        /// </summary>
        private static void DeleteTemporalFile(string path, bool updateSettings)
        {
            DeleteFile(path);
            if (updateSettings)
            {
                БК.Properties.Settings.Default.ПоследнийАвтоСохранённыйФайл = null;
                БК.Properties.Settings.Default.Save();
            }
        }

        private void DeleteTemporalFile()
        {
            if (Package != null)
            {
                // Maps the package's real file name to its temporary counterpart, which is the
                // name used for autosaved data.
                var tempfile = Пакет.ToTemporal(Package.ИмяФайла);
                DeleteTemporalFile(tempfile, true);
            }
        }

        /// <summary>
        /// Shared by closing the window and closing the package. It decides whether unsaved data
        /// exist, asks to save, sets e.Cancel from the answer or from the save result, and removes
        /// the temporary file when the close proceeds.
        /// </summary>
        private void OnClosingPackage(CancelEventArgs e)
        {
            try
            {
                BeginWaitCursor();
                base.OnClosing(e);
                if (Package != null)
                {
                    // A package with a temporary name has never been saved under a real name, so
                    // it always asks.
                    if (Package.IsTemporalFileName)
                    {
                        var fileName = Пакет.ToTemporal(Package.ИмяФайла);
                        var result = MessageBox.Show("Имеются несохраненные данные. Сохранить?", "Внимание", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Cancel)
                        {
                            e.Cancel = true;
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            // With a temporary name, OnExecuteSave opens Save As. Cancelling that
                            // dialog returns false, which cancels the close.
                            e.Cancel = !OnExecuteSave();
                            if (!e.Cancel)
                            {
                                DeleteTemporalFile(fileName, true);
                            }
                        }
                        else
                        {
                            // No means discard. The close goes ahead and the autosaved temporary
                            // file is deleted.
                            e.Cancel = false;
                            DeleteTemporalFile(fileName, true);
                        }
                    }
                    else
                    {
                        bool needToSave;
                        lock (this)
                        {
                            needToSave = false;
                            try
                            {
                                // Changes are detected by reloading the saved file and comparing
                                // its XML text with the current package's XML. Any failure while
                                // loading or serialising counts as unsaved changes.
                                var сохраненныйДокумент = Пакет.Load(Package.ИмяФайла, null, false).ToXml().OuterXml;
                                var текущийДокумент = Package.ToXml().OuterXml;
                                needToSave = !string.Equals(сохраненныйДокумент, текущийДокумент);
                            }
                            catch 
                            {
                                needToSave = true;
                            }

                            if (needToSave)
                            {
                                var result = MessageBox.Show(
                                    "Имеются несохраненные данные. Сохранить?", "Внимание"
                                    , MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                                if (result == MessageBoxResult.Cancel)
                                {
                                    e.Cancel = true;
                                }
                                else if (result == MessageBoxResult.Yes)
                                {
                                    e.Cancel = !OnExecuteSave();
                                    if (!e.Cancel)
                                    {
                                        DeleteTemporalFile();
                                    }
                                }
                                else
                                {
                                    e.Cancel = false;
                                    DeleteTemporalFile();
                                }
                            }
                            else
                            {
                                e.Cancel = false;
                                DeleteTemporalFile();
                            }
                        }
                    }
                    // The address list is cleared whatever the user answered, including Cancel.
                    AddressList.ClearAddresses();
                }
            }
            finally
            {
                EndWaitCursor();
            }
        }

        /// <summary>
        /// Closing the window uses the same prompt as closing a package, so Cancel keeps the window
        /// open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            OnClosingPackage(e);
        }

        /// <summary>
        /// Shuts down the whole application with exit code 0, so windows such as help do not keep
        /// the process alive.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// The default font size restored by "По умолчанию". The constructor sets it, and the combo
        /// handler fills it on first use if it is still null.
        /// </summary>
        private double? StoredFontSize;

        /// <summary>
        /// Applies the chosen font size and saves it. "По умолчанию" restores StoredFontSize, and
        /// any other item must be an integer string, such as "16".
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (StoredFontSize == null)
            {
                StoredFontSize = FontSize;
            }

            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0];
                var value = ((ComboBoxItem)item).Content.ToString();
                if (value == "По умолчанию")
                {
                    FontSize = (double)StoredFontSize;
                }
                else
                {
                    FontSize = int.Parse(value);
                }
                lock (Properties.Settings.Default)
                {
                    Properties.Settings.Default.FontSize = FontSize;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Selecting a section in the tree makes it the current form's ТекущийРаздел and navigates
        /// there with the form as ExtraData. Deselecting sets it to null and navigates nowhere.
        /// </summary>
        private void PART_TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var doc = Package != null ? Package.ТекущаяСправка : null;
            if (doc != null)
            {
                doc.ТекущийРаздел = e.NewValue as Раздел;
                if (doc.ТекущийРаздел != null)
                {
                    PART_NavigationFrame.NavigationService.Navigate(doc.ТекущийРаздел.Uri, doc);
                }
            }
        }

        /// <summary>
        /// The InquiryFormSelected subscription follows Package here, so it holds however Package
        /// is set. Every dependency-property change is also raised as PropertyChanged under the
        /// property's name.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (ReferenceEquals(e.Property, PackageProperty) && !ReferenceEquals(e.NewValue, e.OldValue))
            {
                if (e.OldValue != null)
                {
                    ((Пакет)e.OldValue).InquiryFormSelected -= OnInquiryFormSelected;
                }
                if (e.NewValue != null)
                {
                    ((Пакет)e.NewValue).InquiryFormSelected += OnInquiryFormSelected;
                }
            }
            OnPropertyChanged(e.Property.Name);
        }

        /// <summary>
        /// Изменение доступности кнопок на панели в связи с переключением справок.
        /// </summary>
        private void OnInquiryFormSelected(object sender, ItemSelectedEventArgs<Справка> e)
        {
            //Update Tree View

            var справка = e.SelectedItem;
            // Loads the selected form's sections into the tree, restores its current section, and
            // selects and scrolls the form in PART_BDLB.
            if (справка != null)
            {
                var ТекущийРаздел = справка.ТекущийРаздел;
                if (ТекущийРаздел != null)
                {
                    ТекущийРаздел.IsSelected = true;
                }

                PART_TreeView.ItemsSource = справка.Sections;
                PART_TreeView.InvalidateVisual();
                PART_InquiryFormStructureBorder.UpdateTarget(Border.BackgroundProperty);

                // The scroll is deferred to the list's next layout pass, and the handler removes
                // itself, so it runs once.
                EventHandler handler = null;
                handler = (o, args) =>
                {
                    PART_BDLB.LayoutUpdated -= handler;
                    PART_BDLB.ScrollIntoView(справка);
                };
                PART_BDLB.LayoutUpdated += handler;

                // ContainerFromItem returns null when the item's container has not been generated
                // yet, in which case only the deferred scroll takes place.
                var container = PART_BDLB.ItemContainerGenerator.ContainerFromItem(справка);
                if (container != null)
                {
                    ((ListBoxItem)container).IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Deletes the form passed as the command parameter after confirmation, and selects a
        /// neighbour or returns to the start page when none is left.
        /// </summary>
        private void OnExecuteУдалитьСправку(object sender, ExecutedRoutedEventArgs e)
        {
            var документ = e.Parameter as Справка;
            if (документ != null)
            {
                var index = Array.IndexOf(Package.Справки, документ);
                if (index != -1)
                {
                    // The next form is chosen before deletion. For [A,B,C], deleting C selects B
                    // and deleting A selects B. With a single form the choice is null.
                    var selectableDoc = Package.Справки.Length == index + 1
                        ? (Package.Справки.Length == 1 ? null : Package.Справки[index - 1])
                        : Package.Справки[index + 1];
                    if (MessageBox.Show("Вы действительно хотите удалить справку?", БК.Properties.Resources.Внимание, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                    {
                        // The form is removed from Package.Документы, while the index and
                        // neighbour were found in Package.Справки.
                        Package.Документы.Remove(документ);

                        if (selectableDoc != null)
                        {
                            selectableDoc.IsSelected = true;
                        }
                        else
                        {
                            PART_TreeView.ItemsSource = null; //Close files.
                            NavigateToStartUpPage();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the file to the top of the saved recent list and refreshes the menu.
        /// </summary>
        private void UpdateLastFiles(string filename)
        {
            var recentFileNames = Properties.Settings.Default.ПоследниеФайлы;
            // The HashSet drops duplicate paths. Removing the file and then adding it first makes
            // it the newest entry, so opening an existing entry moves it rather than duplicating
            // it.
            var files = new LinkedList<string>(
                new HashSet<string>(
                    recentFileNames != null ? recentFileNames.Cast<string>().ToArray() : new string[0]
                ));

            files.Remove(filename);
            files.AddFirst(filename);

            // A new StringCollection replaces the setting, so Save writes the complete rebuilt
            // list.
            Properties.Settings.Default.ПоследниеФайлы = new StringCollection();
            Properties.Settings.Default.ПоследниеФайлы.AddRange(files.ToArray());

            lock (Properties.Settings.Default)
            {
                Properties.Settings.Default.Save();
            }

            UpdateLastFilesView();
        }

        /// <summary>
        /// Обновить последние использованные файлы
        /// </summary>
        private void UpdateLastFilesView()
        {
            // Rebuilds the recent-files menu from the settings and hides the menu and its
            // separator when the list is empty.
            var recentFileNames = Properties.Settings.Default.ПоследниеФайлы;
            if (recentFileNames != null && recentFileNames.Count > 0)
            {
                ПоследниеФайлы.Visibility = Visibility.Visible;
                ПоследниеФайлы.Items.Clear();
                ПоследниеФайлыРазделитель.Visibility = Visibility.Visible;
                // Paths whose files no longer exist are skipped but remain in the settings. At
                // most the first 8 existing files are shown.
                var recentFiles = recentFileNames.OfType<string>()
                    .Where(File.Exists)
                    .Select(i => DP.Tuple.Create(i, File.GetLastWriteTime(i)))
                    .Take(8).ToArray();
                foreach (var file in recentFiles)
                {
                    ItemCollection items = ПоследниеФайлы.Items;
                    MenuItem newItem;
                    items.Add(newItem = new MenuItem { Header = file.Item1 });
                    // Each foreach iteration captures its own file variable, so every menu item
                    // opens its own path.
                    newItem.Click +=
                        (o, args) => OnExecuteOpen(file.Item1, false, false);
                }
            }
            else
            {
                ПоследниеФайлы.Visibility = Visibility.Collapsed;
                ПоследниеФайлыРазделитель.Visibility = Visibility.Collapsed;
            }
        }


        private void MakeTestWindow_OnClick(object sender, RoutedEventArgs e)
        {
            new Window { Title = "Тестовое окно" }.ShowDialog();
        }

        [Annotations.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the check and the
            // call cannot turn it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Looker

        private void HelpMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            showHelpWindow();
        }

        private Window _helpWindow;

        /// <summary>
        /// Only one help window at a time. Closing it clears the field, so the next call creates a
        /// new one, and repeated calls restore and focus the existing window.
        /// </summary>
        private void showHelpWindow()
        {
            if (_helpWindow == null)
            {
                _helpWindow = new HelpWindow
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                _helpWindow.Closing += (o, args) =>
                {
                    _helpWindow = null;
                };
                _helpWindow.Show();
            }
            _helpWindow.WindowState = WindowState.Normal;
            _helpWindow.Focus();
        }

        private void helpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            showHelpWindow();
        }

        private void helpCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        private void PART_TreeView_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Logger.DebugFormat("PART_TreeView_FocusableChanged");
        }

        private void PART_TreeView_GotFocus(object sender, RoutedEventArgs e)
        {
            Logger.DebugFormat("PART_TreeView_GotFocus");
        }

        private void PART_TreeView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Logger.DebugFormat("PART_TreeView_MouseDown");
        }

        /// <summary>
        /// Fixes the selection problem.
        /// </summary>
        private void TreeViewItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a nested TreeViewItem bubble up through its parent items.
            // ContainerFromElement returns null only when the click is on the sender's own header,
            // so only the innermost item selects itself.
            Logger.DebugFormat("TreeViewItem_MouseLeftButtonDown");
            // Щелчок по подразделу выбирает только его, а не и раздел, в который он вложен
            if (sender is TreeViewItem && ItemsControl.ContainerFromElement((TreeViewItem)sender, (DependencyObject)e.OriginalSource) == null)
            {
                ((TreeViewItem)sender).IsSelected = true;
            }
        }

        /// <summary>
        /// Fixes the selection problem.
        /// </summary>
        private void TreeViewItem_MouseRightButtonDown(object sender, MouseEventArgs e)
        {
            // The right click selects and focuses the item only when the clicked TextBlock is
            // tagged with a section whose Uri equals the item's own section Uri. Any other click
            // leaves the selection unchanged.
            var item = sender as TreeViewItem;
            if (item != null)
            {
                var origin = e.OriginalSource as TextBlock;
                if (origin == null)
                {
                    return;
                }
                var originSection = origin.Tag as Раздел;
                if (originSection == null)
                {
                    return;
                }
                var header = item.Header as Раздел;
                if (header == null)
                {
                    return;
                }
                if (originSection.Uri != header.Uri)
                {
                    return;
                }
                item.IsSelected = true;
                item.Focus();
            }
        }


        #region ShowAlertMessage

        /// <summary>
        /// Alerts may come from other threads. Dispatcher.Invoke runs the popup update on the GUI
        /// thread and waits for it. Errors are swallowed, so an alert can never break its sender.
        /// </summary>
        private void AlertManager_OnShowAlertMessage(object sender, TEventArgs<AlertManagerData> e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    txtPopupCaption.Text = e.Data.Caption;
                    txtErrMsg.Text = e.Data.Text;

                    if (e.Data.Image == AlertViewImage.None)
                    {
                        imgPopup.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        imgPopup.Visibility = Visibility.Visible;
                        imgPopup.Source = e.Data.ViewImage;
                    }

                    popupMsg.Focusable = true;
                    btnPopupOkButton.Focusable = true;
                    popupMsg.IsOpen = true;
                    btnPopupOkButton.Focus();
                    // The sender is kept in Tag, so the OK button can later bring the user back to
                    // the control that raised the alert.
                    popupMsg.Tag = sender;

                }
                catch
                {
                }
            }));
        }

        /// <summary>
        /// Clears and closes the popup, then returns the user to the alerting control. It selects
        /// that control's section in the tree before focusing it.
        /// </summary>
        private void btnPopupOkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                txtPopupCaption.Text = null;

                txtErrMsg.Text = null;

                imgPopup.Visibility = Visibility.Collapsed;

                popupMsg.IsOpen = false;

                var alertSender = popupMsg.Tag as Control;
                if (alertSender != null)
                {
                    if (alertSender.Focusable)
                    {
                        // The walk goes up from the control to the enclosing Page. It stops early
                        // at a parent that is not a UIElement, in which case no section is
                        // selected.
                        DependencyObject parent = alertSender.Parent;
                        while (parent != null && !(parent is Page))
                        {
                            parent = VisualTreeHelper.GetParent(parent) as UIElement;
                        }

                        if (parent != null)
                        {
                            // The page's "Раздел" property is read through reflection. A page
                            // without it is skipped, and the control is still focused.
                            PropertyInfo info = parent.GetType().GetProperty("Раздел");

                            if (info != null)
                            {
                                var chapter = (Раздел)info.GetValue(parent, null);

                                // The tree item is matched by section Title, not by reference.
                                var selected = PART_TreeView.Items.OfType<Раздел>().FirstOrDefault(pg => pg.Title == chapter.Title);

                                if (selected != null)
                                {
                                    if (!selected.IsSelected)
                                    {
                                        selected.IsSelected = true;
                                    }
                                }
                            }
                        }
                        alertSender.Focus();
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region ShowStatus

        /// <summary>
        /// Opens the list of missing mandatory fields for the package or form in a modal window, or
        /// reports that nothing is missing when the status is null.
        /// </summary>
        private void ShowStatus(ИнтерфейСтатусЗаполненностиОбязательныхПолей source, string title)
        {
            if (source != null)
            {
                var status = source.СтатусЗаполненностиОбязательныхПолей;
                if (status != null)
                {
                    // The window is sized to 75% of the main window. For example, 1200×800 gives
                    // 900×600. It uses the main window's font size.
                    var window = new DataInfoWindow
                        {
                            Title = title,
                            GridTitle = "Незаполненные обязательные поля",
                            FontSize = FontSize,
                            Owner = this,
                            DataContext = status,
                            Width = ActualWidth * 0.75,
                            Height = ActualHeight * 0.75,
                            WindowState = WindowState.Normal,
                        };
                    window.ShowDialog();
                }
                else
                {
                    MessageBox.Show(БК.Properties.Resources.ПроверкаЗаполненияОбязательныхПолейНеВыявилаПроблем,
                        БК.Properties.Resources.Информация, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void ShowStatus_OnClick(object sender, RoutedEventArgs e)
        {
            if (Package != null)
            {
                ShowStatus(Package, БК.Properties.Resources.ПроверкаЗаполненияОбязательныхПолейПакета);
            }
        }
        #endregion

        #region ShowAddresses

        /// <summary>
        /// Shows unclassified addresses in a modal window. If the user picks an entry there, the
        /// method navigates to its section in the current form.
        /// </summary>
        private void ShowAddressesStatus(ИнтерфейсКлассифицированныйАдрес source, string title)
        {
            if (source != null && source.КлассифицированныйАдрес != null)
            {
                var window = new DataInfoWindow
                {
                    Title = title,
                    GridTitle = "Неклассифицированные адреса",
                    FontSize = FontSize,
                    Owner = this,
                    DataContext = source.КлассифицированныйАдрес,
                    Width = ActualWidth * 0.75,
                    Height = ActualHeight * 0.75,
                    WindowState = WindowState.Normal,
                };
                window.ShowDialog();
                // RedirectUri is resolved to a section of the current form and navigated to with
                // the form as ExtraData.
                if (window.RedirectUri != null)
                {
                    var doc = Package.ТекущаяСправка;
                    var раздел = doc.FindSectionByUri(window.RedirectUri);
                    PART_NavigationFrame.NavigationService.Navigate(раздел.Uri, doc);
                }
            }
        }

        private void ShowAddresses_OnClick(object sender, RoutedEventArgs e)
        {
            if (Package != null)
            {
                ShowAddressesStatus(Package, БК.Properties.Resources.ПроверкаАдресовПакета);
            }
        }

        #endregion

        /// <summary>
        /// The start-up work runs only after the window's content has first been rendered, with a
        /// null event argument.
        /// </summary>
        private void MW_ContentRendered(object sender, EventArgs e)
        {
            Window_Loaded(this, null);
        }

        private void PART_BDLB_LayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Mirrors the list selection onto the forms' IsSelected flags: added forms become selected
        /// and removed ones deselected. The event is marked handled, so it does not bubble further.
        /// </summary>
        private void PART_BDLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.DebugFormat("DBG:{0}:{1}", Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()), new StackTrace(true).GetFrame(0).GetFileLineNumber());
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                var item = (Справка)e.AddedItems[0];
                item.IsSelected = true;
            }
            if (e.RemovedItems != null)
            {
                foreach (var item in e.RemovedItems.OfType<Справка>())
                {
                    item.IsSelected = false;
                }
            }
            e.Handled = true;
            Logger.DebugFormat("DBG:{0}:{1}", Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()), new StackTrace(true).GetFrame(0).GetFileLineNumber());
        }

        /// <summary>
        /// Logs the full exception. An ArgumentException as inner exception gets a short message,
        /// while any other error also shows its stack trace.
        /// </summary>
        public void PrintErrorShow(Exception ex)
        {
            Logger.ErrorFormat("{0}", ex.ToString(null));
            if (ex.InnerException is ArgumentException)
            {
                MessageBox.Show(string.Format("Ошибка при просмотре/печати справки: {0}.", ex.Message));
            }
            else
            {
                MessageBox.Show(string.Format("Ошибка при просмотре/печати справки: message={0}, stack trace={1}", ex.Message, ex.StackTrace), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
