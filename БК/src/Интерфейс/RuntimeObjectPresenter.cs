/*
 * Builds an editing form at run time for the object in DataContext: a two-column grid with one row
 * per browsable property, a caption (with optional footnote) on the left and, on the right, an
 * input control chosen by the property's type and attributes and bound through its
 * PropertyDescriptor. The grid is rebuilt when DataContext changes and, while the control is
 * loaded, when TypeDescriptor reports a refresh for the shown object or for the owner of one of
 * its shown properties. That refresh rebuild is deferred to the dispatcher and returns keyboard
 * focus to the same property. Nested SerializableObject properties get their own presenter inside
 * a GroupBox, and collections get a summary plus a button that edits a copy in a list window. The
 * static part builds multi-bindings that colour table cells when invalid-address display is on and
 * any collected address is invalid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.ObjectModel.DataProcessing.UI;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Serialization;
using CladrBrowser;
using log4net;
using БК.Converters;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Прочее;
using БК.МодельДанных.Расходы;
using БК.МодельДанных.Управление;

namespace БК
{
    /// <summary>
    /// Редактор свойств объекта (DataContext): для каждого видимого свойства из описателей объекта
    /// (с фильтрами и свойствами вложенных объектов) — подпись со сноской и поле ввода по типу свойства,
    /// связанное с ним через описатель. Набор полей строится заново, когда меняется набор описателей объекта.
    /// </summary>
    public class RuntimeObjectPresenter : ContentControl
    {
        /// <summary>
        /// Used only for the debug line written after a list is edited.
        /// </summary>
        static readonly ILog Logger = LogManager.GetLogger(typeof(RuntimeObjectPresenter).Name);

        /// <summary>
        /// Column 0 holds captions and column 1 holds editors, sized 2:3 by the constructor.
        /// </summary>
        readonly Grid Поля = new Grid();

        /// <summary>
        /// Объект, свойства которого показаны
        /// </summary>
        object Объект;

        /// <summary>
        /// Первое поле ввода
        /// </summary>
        UIElement Первое;

        /// <summary>
        /// True from scheduling a deferred rebuild until it runs, so a burst of refresh events
        /// produces one rebuild.
        /// </summary>
        bool ПостроениеОжидается;

        public RuntimeObjectPresenter()
        {
            // Created before any handler is attached, so Построить and the refresh handler can
            // always use it.
            LinkedElements = new Dictionary<PropertyDescriptor, IInputElement>();
            Поля.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            Поля.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            Content = new ScrollViewer { Content = Поля, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            DataContextChanged += (sender, args) => Построить();
            // Unsubscribing first keeps repeated Loaded events from adding the static handler
            // twice; Unloaded removes it so the static event stops calling this control.
            Loaded += (sender, args) =>
            {
                TypeDescriptor.Refreshed -= ПриОбновленииОписателей;
                TypeDescriptor.Refreshed += ПриОбновленииОписателей;
            };
            Unloaded += (sender, args) => TypeDescriptor.Refreshed -= ПриОбновленииОписателей;
        }

        /// <summary>
        /// Поля ввода свойств объекта
        /// </summary>
        public IDictionary<PropertyDescriptor, IInputElement> LinkedElements { get; private set; }

        /// <summary>
        /// Возвращает поле ввода первого свойства (null, если полей нет)
        /// </summary>
        public UIElement FindFirstProperty()
        {
            return Первое;
        }

        #region Построение полей

        /// <summary>
        /// Ignores the event when nothing is shown, a rebuild is already pending, or the changed
        /// component is neither the shown object nor the owner of any property in LinkedElements
        /// (GroupBox rows are not in it).
        /// </summary>
        void ПриОбновленииОписателей(RefreshEventArgs e)
        {
            // Набор полей меняется и тогда, когда меняется набор свойств вложенного объекта, показанных как свойства этого объекта
            if (Объект == null || ПостроениеОжидается || !ReferenceEquals(e.ComponentChanged, Объект)
                && !LinkedElements.Keys.Any(i => ReferenceEquals(SerializableObject.GetPropertyOwner(Объект, i), e.ComponentChanged)))
            {
                return;
            }
            ПостроениеОжидается = true;
            // The rebuild runs later on the dispatcher, not inside the refresh notification.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ПостроениеОжидается = false;
                // The focused property is recorded before Построить clears LinkedElements; the new
                // editor is then found by that descriptor key, if one equal to it still exists.
                var фокус = LinkedElements.FirstOrDefault(i => ((UIElement)i.Value).IsKeyboardFocusWithin).Key;
                Построить();
                IInputElement поле;
                if (фокус != null && LinkedElements.TryGetValue(фокус, out поле))
                {
                    // В поле текста курсор ставится в конец, чтобы следующий символ не попал в начало
                    if (поле is DataGridCellTextBox)
                    {
                        DataGridCellTextBox.Focus((DataGridCellTextBox)поле);
                    }
                    else
                    {
                        поле.Focus();
                    }
                }
            }));
        }

        /// <summary>
        /// Everything is cleared first, so a null DataContext leaves an empty grid and
        /// FindFirstProperty returns null.
        /// </summary>
        void Построить()
        {
            Поля.Children.Clear();
            Поля.RowDefinitions.Clear();
            LinkedElements.Clear();
            Первое = null;
            Объект = DataContext;
            if (Объект == null)
            {
                return;
            }
            // Sorted by DispId ascending, with properties lacking it given int.MaxValue; OrderBy
            // is stable, so DispId 2, none, DispId 1 yields 1, 2, none.
            var описатели = TypeDescriptor.GetProperties(Объект).Cast<PropertyDescriptor>()
                .Where(i => i.IsBrowsable)
                .OrderBy(i => Атрибут<DispIdAttribute>(i) != null ? Атрибут<DispIdAttribute>(i).Value : int.MaxValue);
            foreach (var описатель in описатели)
            {
                var строка = Поля.RowDefinitions.Count;
                Поля.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var редактор = СоздатьРедактор(описатель);
                редактор.Margin = new Thickness(2);
                Grid.SetRow(редактор, строка);
                // A nested object's GroupBox spans both columns, gets no caption, and is never
                // added to LinkedElements or used as Первое.
                if (редактор is GroupBox)
                {
                    Grid.SetColumnSpan(редактор, 2);
                }
                else
                {
                    var подпись = Подпись(описатель);
                    Grid.SetRow(подпись, строка);
                    Поля.Children.Add(подпись);
                    Grid.SetColumn(редактор, 1);
                    LinkedElements[описатель] = редактор;
                    // Only the first non-group editor is kept.
                    Первое = Первое ?? редактор;
                }
                Поля.Children.Add(редактор);
            }
        }

        /// <summary>
        /// Подпись свойства: название и текст сноски
        /// </summary>
        static TextBlock Подпись(PropertyDescriptor описатель)
        {
            var подпись = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
            подпись.Inlines.Add(new Run(описатель.DisplayName));
            var сноска = Атрибут<СноскаAttribute>(описатель);
            // The footnote line is added only when its text is not blank.
            if (сноска != null && !string.IsNullOrEmpty(сноска.Текст.TrimIfNotNull()))
            {
                подпись.Inlines.Add(new LineBreak());
                подпись.Inlines.Add(new Run(сноска.Текст) { Foreground = Brushes.Gray, FontStyle = FontStyles.Italic });
            }
            return подпись;
        }

        /// <summary>
        /// Создаёт поле ввода свойства по его типу и атрибутам
        /// </summary>
        FrameworkElement СоздатьРедактор(PropertyDescriptor описатель)
        {
            // Nullable types are unwrapped, so int? gets the same editor as int; the enum branch
            // compares тип with PropertyType to detect the nullable case.
            var тип = Nullable.GetUnderlyingType(описатель.PropertyType) ?? описатель.PropertyType;
            if (тип == typeof(object))
            {
                // An object-typed property gets the editor for its current value's runtime type,
                // and a null value is treated as a string (text box).
                тип = (описатель.GetValue(Объект) ?? string.Empty).GetType();
            }
            // The order of checks matters: a classifier or file-name attribute wins over the type,
            // so a string with КлассификаторAttribute gets a combo box, not a text box.
            var классификатор = Атрибут<КлассификаторAttribute>(описатель);
            if (классификатор != null)
            {
                return Связать(new XmlClassifier { Items = Classifier.Load(классификатор.Имя, классификатор.Файл) }, ComboBox.TextProperty, описатель);
            }
            if (Атрибут<ИмяФайлаAttribute>(описатель) != null)
            {
                return Связать(new FileBrowserControl(), FileBrowserControl.FileNameProperty, описатель);
            }
            if (typeof(ИнтерфейсАдреса).IsAssignableFrom(тип))
            {
                return РедакторАдреса(описатель);
            }
            if (тип == typeof(bool))
            {
                return Связать(new CheckBox { VerticalAlignment = VerticalAlignment.Center }, ToggleButton.IsCheckedProperty, описатель);
            }
            if (тип.IsEnum)
            {
                var значения = Enum.GetValues(тип).Cast<Enum>().Select(i => new KeyValuePair<object, string>(i, i.GetDescription()));
                // For a nullable enum an entry with key null and empty text is put first, so the
                // value can be cleared.
                if (тип != описатель.PropertyType)
                {
                    значения = new[] { new KeyValuePair<object, string>(null, string.Empty) }.Concat(значения);
                }
                // The list shows each value's description (Value) while the binding carries the
                // enum value itself (Key).
                var список = new ComboBox { DisplayMemberPath = "Value", SelectedValuePath = "Key", ItemsSource = значения.ToList() };
                return Связать(список, Selector.SelectedValueProperty, описатель);
            }
            if (тип == typeof(DateTime))
            {
                return Связать(new DateTimePicker(), DateTimePicker.ValueProperty, описатель);
            }
            if (typeof(SerializableObject).IsAssignableFrom(тип))
            {
                var вложенный = new RuntimeObjectPresenter();
                // The one-way binding makes the nested presenter rebuild through
                // DataContextChanged when the property gets a new object.
                вложенный.SetBinding(DataContextProperty, new Binding { Path = new PropertyPath("(0)", описатель), Source = Объект, Mode = BindingMode.OneWay });
                return new GroupBox { Header = описатель.DisplayName, Content = вложенный };
            }
            // string is excluded because it is itself an IEnumerable of characters.
            if (тип != typeof(string) && typeof(IEnumerable).IsAssignableFrom(тип))
            {
                return РедакторСписка(описатель, тип);
            }
            // Fallback for every other type: the binding converts text with the current culture.
            var поле = new DataGridCellTextBox();
            var строки = Атрибут<MinLinesAttribute>(описатель);
            if (строки != null)
            {
                поле.MinLines = строки.MinLines;
                поле.AcceptsReturn = true;
                поле.TextWrapping = TextWrapping.Wrap;
                поле.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            return Связать(поле, TextBox.TextProperty, описатель);
        }

        /// <summary>
        /// Связывает свойство поля со свойством объекта через описатель (для изменяемых свойств — в обе стороны)
        /// </summary>
        FrameworkElement Связать(FrameworkElement поле, DependencyProperty свойство, PropertyDescriptor описатель, IValueConverter конвертер = null)
        {
            // PropertyChanged is the default trigger; UpdateSourceTriggerAttribute can set
            // another, such as LostFocus.
            var момент = Атрибут<UpdateSourceTriggerAttribute>(описатель);
            поле.SetBinding(свойство, new Binding
            {
                Path = new PropertyPath("(0)", описатель),
                Source = Объект,
                Mode = описатель.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                UpdateSourceTrigger = момент != null ? момент.UpdateSourceTrigger : UpdateSourceTrigger.PropertyChanged,
                Converter = конвертер,
                ConverterCulture = CultureInfo.CurrentCulture
            });
            // Read-only properties get a one-way binding and a disabled control.
            поле.IsEnabled = !описатель.IsReadOnly;
            return поле;
        }

        /// <summary>
        /// Адрес: поле КЛАДР (скрытые поля — из [NonBrowableCladrFields]); выбранный адрес становится адресом модели через конвертер программы
        /// </summary>
        FrameworkElement РедакторАдреса(PropertyDescriptor описатель)
        {
            var поле = new Cladr.CladrBrowser { Адреса = AddressList.GetAddresses() };
            var скрытые = Атрибут<NonBrowableCladrFieldsAttribute>(описатель);
            if (скрытые != null)
            {
                поле.СкрытыеПоля = скрытые.Поля;
            }
            // The owner window is set on Loaded, when the control is in a window's visual tree.
            поле.Loaded += (sender, args) => поле.Owner = System.Windows.Window.GetWindow(поле);
            // When the chosen address changes, the old one is removed from the shared address list
            // and the new one added if absent.
            поле.AddressChanged += (sender, args) =>
            {
                AddressList.RemoveAddress(args.СтарыйАдрес, false);
                AddressList.AddAddressIfNotExists(args.НовыйАдрес);
            };
            return Связать(поле, Cladr.CladrBrowser.АдресProperty, описатель, new ИнтерфейсАдреса2Регистрация());
        }

        /// <summary>
        /// Список: перечень элементов и кнопка, открывающая редактор списка с типами элементов из [ListItemType]
        /// </summary>
        FrameworkElement РедакторСписка(PropertyDescriptor описатель, Type тип)
        {
            // Captured so the handlers keep using the object this editor was built for, even after
            // Объект changes.
            var объект = Объект;
            // The element type is the T of the first IEnumerable<T> among the interfaces, then the
            // type itself, else object; List<Адрес> gives Адрес.
            var элемент = тип.GetInterfaces().Concat(new[] { тип })
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault() ?? typeof(object);
            var путь = элемент.GetCustomAttribute<DisplayMemberPathAttribute>(true);
            var текст = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap };
            // Items are joined with "; ", each shown by the DisplayMemberPath property value or
            // its own text; a null list gives an empty string, so two items named A and B give "A;
            // B".
            Func<string> перечень = () => string.Join("; ", ((IEnumerable)описатель.GetValue(объект) ?? new object[0]).Cast<object>()
                .Select(i => путь == null ? Convert.ToString(i) : Convert.ToString(TypeDescriptor.GetProperties(i)[путь.DisplayMemberPath].GetValue(i))));
            текст.Text = перечень();
            var кнопка = new Button { Content = "...", Padding = new Thickness(6, 0, 6, 0), ToolTip = "Изменить список" };
            кнопка.Click += (sender, args) =>
            {
                // The window edits an ObservableCollection of clones, so cancelling leaves the
                // original list untouched.
                var копия = (IList)Activator.CreateInstance(typeof(ObservableCollection<>).MakeGenericType(элемент));
                var список = (IEnumerable)описатель.GetValue(объект);
                foreach (var i in список ?? new object[0])
                {
                    копия.Add(SerializableObject.Clone(i));
                }
                var окно = new ArrayEditorWindow
                {
                    Owner = System.Windows.Window.GetWindow(this),
                    Title = описатель.DisplayName,
                    AvailableTypes = описатель.Attributes.OfType<ListItemTypeAttribute>().OrderBy(i => i.Order).ToArray(),
                    DisplayMemberPath = путь != null ? путь.DisplayMemberPath : null,
                    DataContext = копия
                };
                // Any result other than true discards the copy.
                if (окно.ShowDialog() != true)
                {
                    return;
                }
                // A read-only property's list is refilled in place through IList; a writable
                // property is assigned the copy itself.
                if (описатель.IsReadOnly)
                {
                    var изменяемый = (IList)список;
                    изменяемый.Clear();
                    foreach (var i in копия)
                    {
                        изменяемый.Add(i);
                    }
                }
                else
                {
                    описатель.SetValue(объект, копия);
                }
                Logger.DebugFormat("Список {0}: {1} элементов", описатель.Name, копия.Count);
                // The summary is refreshed by hand, since the text box is not bound.
                текст.Text = перечень();
            };
            DockPanel.SetDock(кнопка, Dock.Right);
            // The button is added first and docked right, so the text box fills the remaining
            // width.
            var панель = new DockPanel { Children = { кнопка, текст } };
            return панель;
        }

        /// <summary>
        /// Returns the first attribute of type T on the descriptor, or null.
        /// </summary>
        static T Атрибут<T>(PropertyDescriptor описатель) where T : Attribute
        {
            return описатель.Attributes.OfType<T>().FirstOrDefault();
        }

        #endregion

        #region Фон ячеек таблиц

        /// <summary>
        /// Привязка фона ячейки источников средств расхода: ячейка выделяется цветом неверного адреса, когда включён показ
        /// неклассифицированных адресов и адрес в источниках средств не найден в КЛАДР
        /// </summary>
        public static BindingBase SetBinding_Расход(Приобретение<Актив> расход)
        {
            // Default colours, and no check of the expense's own errors.
            return ПривязкаАдресов(расход.ИсточникиСредств, null, null);
        }

        /// <summary>
        /// Привязка фона ячейки вида собственности: выделяется так же по адресам иных лиц совместной собственности;
        /// цвета — [обычный, выделенный] (null — прозрачный и цвет неверного адреса); ошибкиОбъекта — выделять и при ошибках самого объекта
        /// </summary>
        public static BindingBase SetBinding_СубъектПрава(object собственность, object цвета = null, bool ошибкиОбъекта = false)
        {
            var совместная = собственность as СовместнаяСобственность;
            // Only joint ownership has other persons; for any other kind no addresses are
            // collected, leaving the ShowInvalidAddresses binding and, if requested, HasError.
            return ПривязкаАдресов(совместная != null ? совместная.ИныеЛица : null, цвета, ошибкиОбъекта ? собственность : null);
        }

        static BindingBase ПривязкаАдресов(IEnumerable объекты, object цвета, object проверяемый)
        {
            // The converter returns the brush of index 1 when highlighting and index 0 otherwise.
            var привязка = new MultiBinding
            {
                Converter = new ЛюбойНеверныйАдрес(),
                ConverterParameter = цвета ?? new[] { Colors.Transparent, Адрес.InvalidAddressColor }
            };
            // Must be the first binding: the converter reads values[0] as the on/off switch.
            привязка.Bindings.Add(new Binding(nameof(MainWindow.ShowInvalidAddresses)) { Source = MainWindow.Instance });
            if (проверяемый != null)
            {
                // HasError counts as one of the remaining values, so errors are highlighted only
                // while ShowInvalidAddresses is true.
                привязка.Bindings.Add(new Binding("HasError") { Source = проверяемый });
            }
            var адреса = new List<Адрес>();
            // Addresses are collected once, when the binding is built; addresses added later are
            // not bound.
            СобратьАдреса(объекты, адреса, new HashSet<object>());
            foreach (var адрес in адреса)
            {
                привязка.Bindings.Add(new Binding("Invalid") { Source = адрес });
            }
            return привязка;
        }

        /// <summary>
        /// Собирает адреса объекта, его вложенных объектов и элементов коллекций
        /// </summary>
        static void СобратьАдреса(object объект, ICollection<Адрес> адреса, HashSet<object> пройденные)
        {
            // The visited set stops cycles and repeated objects; strings are skipped because they
            // are enumerable.
            if (объект == null || объект is string || !пройденные.Add(объект))
            {
                return;
            }
            var адрес = объект as Адрес;
            var составной = объект as SerializableObject;
            if (адрес != null)
            {
                адреса.Add(адрес);
            }
            else if (составной != null)
            {
                // Properties marked XmlIgnore are skipped, and each value is read from the owner
                // GetPropertyOwner returns for that descriptor.
                foreach (var описатель in составной.GetProperties(null).Where(i => Атрибут<XmlIgnoreAttribute>(i) == null))
                {
                    СобратьАдреса(описатель.GetValue(SerializableObject.GetPropertyOwner(составной, описатель)), адреса, пройденные);
                }
            }
            else if (объект is IEnumerable)
            {
                foreach (var i in (IEnumerable)объект)
                {
                    СобратьАдреса(i, адреса, пройденные);
                }
            }
        }

        /// <summary>
        /// Выделение, когда первое значение (показ неверных адресов) истинно и истинно хотя бы одно из остальных
        /// </summary>
        class ЛюбойНеверныйАдрес : AllBoolToColorConv
        {
            protected override bool Выделить(object[] values)
            {
                // [true, false, true] highlights, [false, true] does not, and [true] alone does
                // not because Any over no values is false.
                return values[0] is bool && (bool)values[0] && values.Skip(1).Any(i => i is bool && (bool)i);
            }
        }

        #endregion
    }
}
