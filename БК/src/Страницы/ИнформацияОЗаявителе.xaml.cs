/*
 * A WPF navigation page edits the personal data of the Справка it receives as DataContext. It
 * caches that object in a field and keeps the work/occupation radio buttons in step with IsHasJob.
 * It fills in sex from the patronymic, upper-cases the surname, and checks the chosen sex against
 * the sex stored for the entered first name and patronymic. It also picks the next section by
 * FillingFor and routes Ctrl+F10 to the main window's close-package command. Every handler that
 * touches the model first checks the cached Справка for null, because it is set only once
 * DataContext holds a Справка.
 */
using System;
using System.Windows.Controls;
using log4net;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Navigation;
using System.Windows.Input;
using System.ObjectModel.DataProcessing;
using System.ObjectModel.DataProcessing.UI;
using Cladr;
using System.Text;
using System.Reflection;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Windows.Threading;

namespace БК.Страницы
{
    /// <summary>
    /// Логика взаимодействия для ИнформацияОЗаявителе.xaml
    /// </summary>
    public partial class ИнформацияОЗаявителе : Page, IProvideCustomContentState
    {
        /// <summary>
        /// Set from Tag each time Tag changes to a Раздел; any other Tag value leaves the previous
        /// section in place.
        /// </summary>
        public Раздел Раздел { get; private set;}

        /// <summary>
        /// Cached DataContext, replaced in OnPropertyChanged; it is null whenever DataContext is
        /// not a Справка.
        /// </summary>
        private Справка Справка;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Marking F5 handled in the tunnelling phase means neither the page nor any child
            // control acts on the key.
            if (e.Key == Key.F5)
            {
                e.Handled = true;
            }
        }

        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        
        /// <summary>
        /// Registered with a default of false; the wrapper below only reads and writes the
        /// dependency property value.
        /// </summary>
        public static readonly System.Windows.DependencyProperty HasErrorProperty =
            System.Windows.DependencyProperty.Register("HasError", typeof(bool), typeof(ИнформацияОЗаявителе), new FrameworkPropertyMetadata(false));

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }



        /// <summary>
        /// Static, so one command and one binding serve every instance of the page.
        /// </summary>
        private static readonly RoutedCommand ClosePackageCommand = new RoutedCommand();

        /// <summary>
        /// The shared binding is added only to the controls listed in the constructor. The routed
        /// command is therefore handled only while focus is inside one of them.
        /// </summary>
        private static readonly CommandBinding ClosePackageCommandBinding = new CommandBinding(
            ClosePackageCommand, OnExecuteClosePackage, OnCanExecuteClosePackage);

        static ИнформацияОЗаявителе()
        {
            // The static constructor runs before any instance exists, so the Ctrl+F10 gesture is
            // in place before any binding is used.
            ClosePackageCommand.InputGestures.Add(new KeyGesture(Key.F10, ModifierKeys.Control));
        }

        private static void OnCanExecuteClosePackage(object sender, CanExecuteRoutedEventArgs e)
        {
            // The main window's command gets a fresh, non-cancelled CancelEventArgs as its
            // parameter; the same kind of argument is passed on execute.
            e.CanExecute = MainWindow.Instance.ClosePackageCommand.CanExecute(new System.ComponentModel.CancelEventArgs(false));
        }

        private static void OnExecuteClosePackage(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow.Instance.ClosePackageCommand.Execute(new System.ComponentModel.CancelEventArgs(false));
        }

        /// <summary>
        /// Maps each sex to the mnemonic compared, case-insensitively, with the classifier's Sex
        /// attribute in hasSexDataConflict.
        /// </summary>
        private readonly Dictionary<Пол, string> _sexMnemoValues = new Dictionary<Пол, string> {
            {Пол.Мужской, "м"},
            {Пол.Женский, "ж"}
        };

        public ИнформацияОЗаявителе()
        {
            // Named controls exist only after InitializeComponent, so every line below depends on
            // it running first.
            InitializeComponent();
            Имя.CommandBindings.Add(ClosePackageCommandBinding);
            cmbSex.CommandBindings.Add(ClosePackageCommandBinding);
            Отчество.CommandBindings.Add(ClosePackageCommandBinding);
            Ввод_НазваниеОрганизации.CommandBindings.Add(ClosePackageCommandBinding);
            НаименованиеКадровогоПодразделения.CommandBindings.Add(ClosePackageCommandBinding);
            PART_Registration.Owner = MainWindow.Instance;

            // The radio buttons write IsHasJob to the model; the opposite direction (model to
            // radio) happens in OnPropertyChanged and Page_Loaded.
            МестоРаботы.Click += (sender, e) =>
            {
                if (Справка != null)
                    Справка.ЛичныеДанные.МестоРаботы.IsHasJob = true;
            };
            РодЗанятий.Click += (sender, e) =>
            {
                if (Справка != null)
                    Справка.ЛичныеДанные.МестоРаботы.IsHasJob = false;
            };

            // Sex is inferred only when it has no value yet. For example, "Петровна" ends in "вна"
            // and gives Женский, "Петрович" gives Мужской, and a null or empty patronymic leaves
            // it unset.
            Отчество.LostFocus += (sender, e) =>
            {
                if (Справка != null)
                {
                    if (!Справка.ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Пол.HasValue)
                    {
                        if (Справка.ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Отчество != null && Справка.ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Отчество.EndsWith("вна"))
                            Справка.ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Пол = Пол.Женский;
                        else if (!string.IsNullOrEmpty(Справка.ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Отчество))
                            Справка.ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Пол = Пол.Мужской;
                    }
                }
            };

            Фамилия.TextChanged += (sender, e) =>
            {
                if (Справка != null)
                {
                    // Assigning Text moves the caret, so its position is saved here and restored
                    // afterwards. The assignment also raises TextChanged again from inside this
                    // handler.
                    int i = Фамилия.CaretIndex;
                    Справка.ЛичныеДанныеЗаявителя.ДокументУдостоверяющийЛичность.Фамилия = Фамилия.Text.ToUpLetrString();
                    Фамилия.Text = Фамилия.Text.ToUpLetrString();
                    Фамилия.CaretIndex = i;
                }
            };
            ВРамкахДекларационнойКомпании.Checked += (sender, e) =>
            {
                if (Справка != null)
                {
                    // When the checkbox is checked and the report date binding has a validation
                    // error, UpdateTarget re-reads the source value into the picker.
                    var expression = ДатаОтчета.GetBindingExpression(DateTimePicker.ValueProperty);
                    if (expression != null && expression.ValidationError != null)
                    {
                        expression.UpdateTarget();
                    }
                }
            };



        }

        System.Windows.Navigation.CustomContentState IProvideCustomContentState.GetContentState()
        {
            // The journal entry stores the current DataContext and the Tag section, so navigating
            // back restores the page with the same report.
            return new PageCustomContentState(this.DataContext, Tag as Раздел);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (ReferenceEquals(e.Property, FrameworkElement.DataContextProperty))
            {
                // The subscription moves from the old Справка to the new one before the field is
                // overwritten, because both comparisons rely on the field still holding the old
                // object.
                var справка = DataContext as Справка;
                if (!ReferenceEquals(справка, Справка) && Справка != null)
                    Справка.PropertyChanged -= OnPropertyChanged;
                if (!ReferenceEquals(справка, Справка) && справка != null)
                    справка.PropertyChanged += OnPropertyChanged;

                Справка = (DataContext as Справка);
                if (Справка != null)
                {
                    // Setting IsChecked from code does not raise Click, so this sync does not
                    // write IsHasJob back to the model.
                    var radio = Справка.ЛичныеДанные.МестоРаботы.IsHasJob ? МестоРаботы : РодЗанятий;
                    radio.IsChecked = true;
                }
            }
            else if (ReferenceEquals(e.Property, FrameworkElement.TagProperty))
            {
                if (e.NewValue is Раздел)
                    Раздел = ((Раздел)e.NewValue);
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Справка != null)
            {
                var report = Справка;
                if (report != null)
                {
                    // Repeats the radio sync on load, then puts focus in the personnel department
                    // field.
                    var radio = report.ЛичныеДанные.МестоРаботы.IsHasJob ? МестоРаботы : РодЗанятий;
                    radio.IsChecked = true;
                }
            }
            НаименованиеКадровогоПодразделения.Focus();
        }

        private void NextButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (NavigationService != null && Справка != null)
            {
                // The default next section is Доходы. Spouse and minor-child reports replace it
                // with their own general-information page, and the same Справка goes along as
                // navigation extra data.
                Раздел page = Справка.FindSectionByUri(new Uri(@"/БК;component/Страницы/Доходы.xaml", UriKind.Relative));
                if (Справка != null)
                {
                    if (Справка.FillingFor == FillingFor.НаСупругаИлиСупругу)
                        page = Справка.FindSectionByUri(new Uri(@"/БК;component/Страницы/GeneralInformation_ForSpouse.xaml", UriKind.Relative));
                    if (Справка.FillingFor == FillingFor.НаНесовершеннолетнегоРебенка)
                        page = Справка.FindSectionByUri(new Uri(@"/БК;component/Страницы/GeneralInformation_ForUnderage.xaml", UriKind.Relative));
                }

                NavigationService.Navigate(page.Uri, Справка);

            }
        }

        private void EditDeclarantPrivateInfo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                // Goes to this same page for the package's first report filled for the declarant,
                // so the declarant's own data can be edited from a relative's report.
                Пакет p = Справка.Пакет;
                Справка родительскаяСправка = p.Справки.FirstOrDefault(i => i.FillingFor == FillingFor.НаСебя);
                if (родительскаяСправка != null)
                {
                    Раздел page = родительскаяСправка.FindSectionByUri(new Uri(@"/БК;component/Страницы/ИнформацияОЗаявителе.xaml", UriKind.Relative));
                    NavigationService.Navigate(page.Uri, родительскаяСправка);
                }
            }
        }

        private void PART_JobGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Focus moves to the organisation field only when the work option has actually been
            // checked.
            if (МестоРаботы.IsChecked.GetValueOrDefault(false))
                Ввод_НазваниеОрганизации.Focus();
        }

        private void PART_JobLineGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (РодЗанятий.IsChecked.GetValueOrDefault(false))
                Ввод_РодДеятельности.Focus();
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            var dateTimePicker = sender as DateTimePicker;
            if (sender is DateTimePicker)
            {
                // A picker holding DateTime.MinValue is treated as empty and cleared when it loses
                // focus.
                if (dateTimePicker.Value == DateTime.MinValue)
                    dateTimePicker.Clear();
            }
        }

        private void PART_Registration_OnAddressChanged(object sender, CladrBrowser.ChangeAddressArgs e)
        {
            // Keeps AddressList in step with the registration browser: the old address is removed
            // first, then the new one is added unless already present.
            AddressList.RemoveAddress(e.СтарыйАдрес, false);
            AddressList.AddAddressIfNotExists(e.НовыйАдрес);
        }

        private void cmbSex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the XAML is still loading, before these controls
            // exist. The handler then narrows both classifiers to the selected sex and recomputes
            // both conflict flags.
            if (Имя == null || Отчество == null) return;
            Имя.MatchFilter = Отчество.MatchFilter = getFilter();
            _hasNameSexConflict = hasSexDataConflict(Имя);
            _hasSecondNameSexConflict = hasSexDataConflict(Отчество);
            showOrHideSexConflictIndicator();
        }

        private IFilter getFilter()
        {
            // Returns null when nothing is selected. Empty item text gives a filter with no sex;
            // otherwise the text is converted to Пол by EnumConverter.
            if (cmbSex == null) return null;
            var selectedItem = cmbSex.SelectedValue as ComboBoxItem;

            if (selectedItem == null)
                return null;

            var cmbSexText = selectedItem.Content.ToString();

            if (String.IsNullOrEmpty(cmbSexText))
                return new SexMcFilter(); //без пола
            else
            {
                var sex = (Пол)EnumConverter.Convert(cmbSexText, typeof(Пол), null);
                return new SexMcFilter(sex);
            }
        }

        private void showCmbSexErr()
        {
            if (gridSexComboErr == null) return;
            gridSexComboErr.Visibility = Visibility.Visible;
        }

        private void hideCmbSexErr()
        {
            if (gridSexComboErr == null || gridSexErrTooltip == null) return;
            gridSexComboErr.Visibility = Visibility.Hidden;
            gridSexErrTooltip.Text = null;
        }
        /// <summary>
        /// Returns true only when every step succeeds. The entered text matches an item value
        /// case-insensitively, the item has a Sex attribute, a non-empty sex is selected, and its
        /// mnemonic differs from that attribute. For example, Женский gives "ж" against an item
        /// with Sex="м", which returns true. A missing piece at any step returns false.
        /// </summary>
        private bool hasSexDataConflict(XmlClassifier xmlClsf)
        {
            if (xmlClsf.Items == null)
                return false;

            var text = xmlClsf.Text;

            if (string.IsNullOrEmpty(text))
                return false;

            var item = xmlClsf.Items.Items.FirstOrDefault(a => a.Value.ToLower() == text.ToLower());

            if (item == null)
                return false;

            var sexAttribute = item.RawXElement.Attribute("Sex");

            if (sexAttribute == null)
                return false;

            var classifierSex = sexAttribute.Value;
            if (cmbSex == null) return false;
            var selectedItem = cmbSex.SelectedValue as ComboBoxItem;

            if (selectedItem == null)
                return false;

            var cmbSexText = selectedItem.Content.ToString();

            if (String.IsNullOrEmpty(cmbSexText))
                return false;

            var selectedSex = (Пол)EnumConverter.Convert(cmbSexText, typeof(Пол), null);

            return _sexMnemoValues[selectedSex].ToLower() != classifierSex.ToLower(); //true, если есть расхождение

        }
        /// <summary>
        /// Both flags persist between handlers, so each text change recomputes only its own field's
        /// flag while the indicator combines them.
        /// </summary>
        private bool _hasNameSexConflict;
        private bool _hasSecondNameSexConflict;
        private void Имя_TextChanged(object sender, EventArgs e)
        {

            _hasNameSexConflict = hasSexDataConflict(Имя);
            showOrHideSexConflictIndicator();

        }

        private void Отчество_TextChanged(object sender, EventArgs e)
        {
            _hasSecondNameSexConflict = hasSexDataConflict(Отчество);
            showOrHideSexConflictIndicator();
        }

        private void showOrHideSexConflictIndicator()
        {
            // The later checks overwrite the tooltip, so when both flags are set the combined
            // message is the one shown.
            if (_hasNameSexConflict || _hasSecondNameSexConflict)
            {
                if (_hasNameSexConflict)
                {
                    gridSexErrTooltip.Text = "Значение, указанное в поле ввода \"Пол\" отличается от пола имени";
                }
                if (_hasSecondNameSexConflict)
                {
                    gridSexErrTooltip.Text = "Значение, указанное в поле ввода \"Пол\" отличается от пола отчества";
                }
                if (_hasNameSexConflict && _hasSecondNameSexConflict)
                {
                    gridSexErrTooltip.Text = "Значение, указанное в поле ввода \"Пол\" отличается от пола имени и пола отчества";

                }
                showCmbSexErr();
                return;
            }
            // No conflict hides the indicator and clears the tooltip text.
            hideCmbSexErr();
        }

        private void НаименованиеКадровогоПодразделения_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In a non-editable combo box, Left and Right are swallowed; in editable mode they
            // reach the text box to move the caret.
            if (НаименованиеКадровогоПодразделения.IsEditable)
                return;

            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = true;
        }
    }
}
