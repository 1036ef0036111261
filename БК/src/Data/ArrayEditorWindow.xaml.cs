/*
 * Code-behind of a WPF window that edits the IList held in its DataContext: commands append new
 * objects (of the list's element type, of one configured type, or of one chosen from a context
 * menu built from AvailableTypes) and remove them after confirmation. The window subscribes to
 * PropertyChanged on every item it knows about, so adding, removing, or changing an item
 * recalculates the read-only CanSave property through UpdateCanSave. When DataContext changes, the
 * handlers move from the old list's items to the new list's items. Apply validates the items'
 * properties before closing with DialogResult true, and Cancel closes with false. Both then clear
 * DataContext, which detaches the handlers again. The window can also be dragged by a left click
 * and resized through a thumb grip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ObjectModel.DataProcessing;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Reflection;
using log4net;

using БК.МодельДанных.Управление;

namespace БК
{
	/// <summary>
    /// Окно с редактором коллекции объектов произвольного типа
	/// </summary>	
    public partial class ArrayEditorWindow : Window
    {
        /// <summary>
        /// The logger is named after this class's simple name, which comes from reflection on the
        /// static initializer's declaring type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);
        
        /// <summary>
        /// Resize state shared by the three thumb handlers: OnDragStarted fills it, OnDragDelta
        /// updates it, and OnDragCompleted resets it.
        /// </summary>
        bool IsDragging;
        double StoredWidth;
        double StoredHeight;
        double HDelta;
        double VDelta;
        public ArrayEditorWindow()
        {
            this.InitializeComponent();
            // The handlers are attached only when the grip exists in the loaded markup; without
            // it, the window cannot be resized this way.
            if (PART_WindowResizeGrip != null)
            {
                PART_WindowResizeGrip.DragStarted += new DragStartedEventHandler(this.OnDragStarted);
                PART_WindowResizeGrip.DragCompleted += OnDragCompleted;
                PART_WindowResizeGrip.DragDelta += OnDragDelta;
            }
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove works only while the left button is down, so the button state is checked
            // again before it is called.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        #region Resizing
        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Deltas that arrive outside a started drag are ignored.
            if (IsDragging == true)
            {               
                HDelta = e.HorizontalChange;
                VDelta = e.VerticalChange;
                // Each delta is added to the size kept from the previous event, and the result is
                // clamped to the minimums. For example, a stored width of 400, a delta of -500 and
                // MinWidth 200 give a width of 200.
                this.Width = Math.Max(this.MinWidth, StoredWidth + HDelta);
                this.Height = Math.Max(this.MinHeight, StoredHeight + VDelta);
                // The clamped size becomes the base for the next delta, so the changes accumulate
                // over the drag.
                StoredWidth = this.Width;
                StoredHeight = this.Height;
            }
        }

        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;
            StoredWidth = 0;
            StoredHeight = 0;
            HDelta = 0;
            VDelta = 0;
        }

        private void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            IsDragging = true;
            // The drag starts from the rendered size rather than Width, which may be unset or NaN
            // before any resize.
            StoredWidth = this.ActualWidth;
            StoredHeight = this.ActualHeight;
            HDelta = 0;
            VDelta = 0;
        }
        #endregion

        #region ЗависимыеСвойства
        /// <summary>
        /// String path exposed as a dependency property so that it can be bound; it defaults to
        /// null.
        /// </summary>
        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }
        static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register(
            "DisplayMemberPath",
            typeof(string),
            typeof(ArrayEditorWindow),
            new PropertyMetadata(null)
            );
        #endregion

        #region ДоступныеТипыЭлементов
        /// <summary>
        /// Types offered for new items. When this is null or empty, CmdAppend uses the list's
        /// generic argument; with one entry, it creates that type directly; with two or more, it
        /// shows a menu built from each entry's Path.
        /// </summary>
        public ListItemTypeAttribute[] AvailableTypes
        {
            get { return (ListItemTypeAttribute[])GetValue(AvailableTypesProperty); }
            set { SetValue(AvailableTypesProperty, value); }
        }
        static readonly DependencyProperty AvailableTypesProperty = DependencyProperty.Register(
            "AvailableTypes",
            typeof(ListItemTypeAttribute[]),
            typeof(ArrayEditorWindow),
            new PropertyMetadata(null)
            );
        #endregion

        #region Удаление
        /// <summary>
        /// Created once on the first read of CmdDel and reused afterwards.
        /// </summary>
        ICommand _cmdDel;
        /// <summary>
        /// Удаляет указанный элемент из массива с подтверждением
        /// </summary>
        public ICommand CmdDel
        {
            get
            {
                if (_cmdDel == null)
                {
                    _cmdDel = new Shared.Command.DelegateCommand(
                        (o) =>
                        {
                            // Any answer other than Yes leaves the list unchanged.
                            if (MessageBox.Show("Удалить запись?", "", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

                            var list = (IList)DataContext;
                            // The position is taken before removal so that the selection can stay
                            // at the same place afterwards.
                            var idx = list.IndexOf(o);
                            if (o is INotifyPropertyChanged)
                                (o as INotifyPropertyChanged).PropertyChanged -= this.OnPropertyChanged;
                            list.Remove(o);
                            if (list.Count == 0)
                            {
                                PART_ListBox.SelectedItem = null;
                            }
                            else
                            {
                                // After removal, the item that moved into the old position is
                                // selected, or the previous one if the last item was removed. For
                                // example, removing index 2 from three items leaves a count of 2,
                                // so idx becomes 1.
                                if (idx >= list.Count) idx--;
                                PART_ListBox.SelectedItem = list[idx];
                            }
                            UpdateCanSave();
                        }
                        );
                }
                return _cmdDel;
            }
        }
        #endregion

        #region Сохранение

        #region ЗависимыеСвойства
        #region CanSave
        /// <summary>
        /// Показывает, что все объекты из текущего массива допустимы для сохранения
        /// </summary>
        public bool CanSave
        {
            get { return (bool)GetValue(CanSaveProperty); }
            private set { SetValue(CanSavePropertyKey, value); }
        }
        /// <summary>
        /// CanSave is read-only from outside: only the private setter, through this key, can change
        /// it. The default false holds until UpdateCanSave first runs.
        /// </summary>
        static readonly DependencyPropertyKey CanSavePropertyKey = DependencyProperty.RegisterReadOnly(
            "CanSave",
            typeof(bool),
            typeof(ArrayEditorWindow),
            new PropertyMetadata(false)
            );
        /// <summary>
        /// Public-facing identifier of the read-only property, used by GetValue and by bindings.
        /// </summary>
        static readonly DependencyProperty CanSaveProperty = CanSavePropertyKey.DependencyProperty;
        #endregion
        #endregion

        #region Команды
        #region RoutedUICommand
        /// <summary>
        /// Применять изменения
        /// </summary>
		public static readonly RoutedUICommand ApplyCommand = new RoutedUICommand("OK", "Apply", typeof(ArrayEditorWindow));
        /// <summary>
        /// Отменить редактирование и закрыть окно редактора
        /// </summary>
		public static readonly RoutedUICommand CancelCommand = new RoutedUICommand("Cancel", "Cancel", typeof(ArrayEditorWindow));
        static ArrayEditorWindow()
        {
            // Registered once for the class, so Escape raises CancelCommand in every instance of
            // this window without per-instance bindings.
            CommandManager.RegisterClassInputBinding(
                typeof(ArrayEditorWindow),
                new InputBinding(
                    ArrayEditorWindow.CancelCommand,
                    new KeyGesture(Key.Escape)
                )
            );
        }
        /// <summary>
        /// Поиск пункта меню по его заголовку
        /// </summary>
        /// <returns>первый найденный пункт меню, отвечающий критериям или NULL</returns>
        MenuItem FindMenuItemByName(ItemsControl source, string name)
        {
            // Only direct MenuItem children whose Header is a string equal to name can match;
            // headers created in BuildContextMenu are always strings.
            return source.Items.OfType<MenuItem>().FirstOrDefault((item) => { return (string)item.Header == name; });
        }
        /// <summary>
        /// Builds a menu tree from the slash-separated Path of each entry. Entries that share
        /// leading segments share menu items: "A/B" and "A/C" give one "A" item with two children.
        /// Only the item for the last segment gets a click handler.
        /// </summary>
        ContextMenu BuildContextMenu(IEnumerable<ListItemTypeAttribute> source)
        {
            var menu = new ContextMenu();
            foreach (var i in source)
            {
                // Empty segments are dropped, so "A//B/" yields "A" and "B". A Path that consists
                // only of slashes adds nothing to the menu.
                var pathParts = i.Path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                var n = 0;
                ItemsControl parent = menu;
                while (n < pathParts.Length)
                {
                    var item = FindMenuItemByName(parent, pathParts[n]);
                    if (item == null)
                    {
                        item = new MenuItem { Header = pathParts[n] };
                        // Missing levels are created on demand, and existing ones are reused
                        // through FindMenuItemByName.
                        parent.Items.Add(item);
                    }
                    parent = item;
                    // The click handler goes only on the last segment's item. Two entries with the
                    // same path attach two handlers to one item, and both run on a click.
                    if (n == pathParts.Length - 1)
                    {
                        // The entry's values are read while the menu is built and captured by the
                        // click handler below.
                        var outerType = i.Type;
                        var outerArgs = i.Arguments;
                        var creationFlags = i.Flags;
                        Logger.DebugFormat("Установлен обработчик:{0}",pathParts[n]);
                        item.Click += (o, e) =>
                            {
                                // With the cascade flag set, the constructor of the outer type
                                // receives a creation handler as its first argument, followed by
                                // the entry's own arguments.
                                if ((creationFlags & ListItemTypeCreationFlag.КаскадноеСоздание) == ListItemTypeCreationFlag.КаскадноеСоздание)
                                {
                                    // This is set by the handler when any nested object is
                                    // confirmed, and it decides whether the outer object is kept.
                                    var objectCreated = false;
                                    var args = new LinkedList<object>();
                                    var cascadeHandler = new ОбработчикКаскадногоСоздания(
                                        (type, arguments) =>
                                        {
                                            var nestedItem = Activator.CreateInstance(type, arguments);
                                            var wnd = new EditWindow(nestedItem);
                                            var res = wnd.ShowDialog();
                                            if (res == true)
                                            {
                                                objectCreated = true;
                                                return nestedItem;
                                            }
                                            else
                                            {
                                                return null;
                                            }
                                        }
                                    );
                                    args.AddLast(cascadeHandler);
                                    args.AddRange(outerArgs);
                                    // The outer constructor is expected to call the handler while
                                    // it runs; objectCreated is only read after the constructor
                                    // returns.
                                    var newItem = Activator.CreateInstance(outerType, args.ToArray());
                                    // If no nested object was confirmed during construction, the
                                    // new outer object is discarded and the list is left
                                    // unchanged.
                                    if (objectCreated)
                                    {
                                        var list = (IList)DataContext;
                                        list.Add(newItem);
                                        UpdateCanSave();
                                        // The new item is subscribed so that later edits to it
                                        // keep CanSave current.
                                        if (newItem is INotifyPropertyChanged)
                                        {
                                            (newItem as INotifyPropertyChanged).PropertyChanged += this.OnPropertyChanged;
                                        }
                                        // Selecting the new item shows it for editing and, through
                                        // OnSelectionChanged, focuses its first property.
                                        PART_ListBox.SelectedItem = newItem;
                                    }
                                }
                                else
                                {
                                    // Without the cascade flag, the entry's arguments are passed
                                    // straight to the constructor of its type.
                                    var newItem = Activator.CreateInstance(outerType, outerArgs);
                                    var list = (IList)DataContext;
                                    list.Add(newItem);
                                    UpdateCanSave();
                                    if (newItem is INotifyPropertyChanged)
                                    {
                                        (newItem as INotifyPropertyChanged).PropertyChanged += this.OnPropertyChanged;
                                    }
                                    PART_ListBox.SelectedItem = newItem;
                                }
                            };
                    }
                    n++;
                }
            }
            return menu;
        }
        ICommand _cmdAppend;
        /// <summary>
        /// Создает новый объект и добавляет его к массиву
        /// </summary>
        public ICommand CmdAppend
        {
            get
            {
                if (_cmdAppend == null)
                {
                    _cmdAppend = new Shared.Command.DelegateCommand(
                        (o) =>
                        {
                            // With no configured types, the element type is the first generic
                            // argument of the list's type. For example, a List<T> DataContext
                            // creates a T through its parameterless constructor.
                            if (AvailableTypes == null || AvailableTypes.Length == 0)
                            {
                                var newItem = Activator.CreateInstance(DataContext.GetType().GetGenericArguments()[0]);
                                var list = (IList)DataContext;
                                list.Add(newItem);
                                Logger.DebugFormat("Экземпляр:\"{0}\"", newItem.GetType().Name);
                                UpdateCanSave();
                                if (newItem is INotifyPropertyChanged)
                                {
                                    (newItem as INotifyPropertyChanged).PropertyChanged += this.OnPropertyChanged;
                                }
                                PART_ListBox.SelectedItem = newItem;
                            }
                            else if (AvailableTypes.Length == 1)
                            {
                                // A single configured type is created with its parameterless
                                // constructor, without showing a menu.
                                var newItem = Activator.CreateInstance(AvailableTypes[0].Type);
                                var list = (IList)DataContext;
                                list.Add(newItem);
                                UpdateCanSave();
                                if (newItem is INotifyPropertyChanged)
                                {
                                    (newItem as INotifyPropertyChanged).PropertyChanged += this.OnPropertyChanged;
                                }
                                PART_ListBox.SelectedItem = newItem;
                            }
                            else
                            {
                                // With several types, a new menu is built on every execution and
                                // opened below the add button; the item is created later by the
                                // chosen menu item's click handler.
                                var menu = this.BuildContextMenu(this.AvailableTypes);
                                menu.PlacementTarget = this.PART_AddButton;
                                menu.Placement = PlacementMode.Bottom;
                                menu.IsOpen = true;
                            }
                        }
                        );
                }
                return _cmdAppend;
            }
        }
        /// <summary>
        /// Recalculates CanSave: false when DataContext is not an IList, true for an empty list,
        /// and otherwise true only if every item that implements ICanSaveProvider reports CanSave
        /// as true.
        /// </summary>
        private void UpdateCanSave()
        {
            var list = DataContext as System.Collections.IList;
            if (list != null)
            {
                if (list.Count == 0)
                {
                    this.CanSave = true;
                }
                else
                {
                    // A null CanSave counts as false, so items reporting true and null give false.
                    // Items without ICanSaveProvider are skipped, so a list that contains none of
                    // them gives true.
                    this.CanSave = list.Cast<Object>()
                        .OfType<ICanSaveProvider>()
                        .All((i) => { var canSave = i.CanSave; return canSave.HasValue && canSave.Value; });
                }
            }
            else
            {
                this.CanSave = false;
            }
            Logger.DebugFormat("CanSave:{0}", this.CanSave);
        }
        /// <summary>
        /// Runs for any property change on a subscribed item and recalculates CanSave.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Logger.DebugFormat("OnPropertyChanged:{0}", e.PropertyName);
            UpdateCanSave();
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (ReferenceEquals(e.Property, Window.DataContextProperty))
            {
                // Handlers move from the old list's items to the new list's items, so each item of
                // the current list is subscribed once.
                if (!ReferenceEquals(e.OldValue, e.NewValue))
                {
                    if (e.OldValue != null && e.OldValue is IList)
                    {
                        var oldList = (IList)e.OldValue;
                        foreach (var o in oldList)
                        {
                            if (o is INotifyPropertyChanged)
                                (o as INotifyPropertyChanged).PropertyChanged -= this.OnPropertyChanged;
                        }
                    }
                    if (e.NewValue != null && e.NewValue is IList)
                    {
                        var newList = (IList)e.NewValue;
                        foreach (var o in newList)
                        {
                            if (o is INotifyPropertyChanged)
                                (o as INotifyPropertyChanged).PropertyChanged += this.OnPropertyChanged;
                        }
                    }
                    var list = e.NewValue as IList;
                    if (list != null && list.Count > 0)
                    {
                        // A newly set non-empty list opens with its first item selected.
                        this.PART_ListBox.SelectedIndex = 0;
                    }
                }
                // CanSave is recalculated on every DataContext change; setting it to null gives
                // false.
                this.UpdateCanSave();
            }
            if (e.Property.Name == "IsActive")
            {
                // Each time the window becomes active with an owner, its FontSize is bound again
                // to the owner's FontSize.
                if ((bool)e.NewValue && Owner != null)
                {
                    this.SetBinding(FontSizeProperty, new System.Windows.Data.Binding("FontSize") { Source = Owner });
                }
            }
        }
        ICommand _cmdRemove;
        /// <summary>
        /// Удаляет выделенный объект из массива
        /// </summary>
        public ICommand CmdRemove
        {
            get
            {
                // Like CmdDel, but it acts on the selected item instead of the command parameter
                // and does nothing when nothing is selected.
                if (_cmdRemove == null)
                    _cmdRemove = new Shared.Command.DelegateCommand(
                        (o) =>
                        {
                            if (this.PART_ListBox.SelectedItem != null)
                            {
                                if (MessageBox.Show("Вы действительно хотите удалить запись?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                                {
                                    var list = (IList)DataContext;
                                    int idx = list.IndexOf(PART_ListBox.SelectedItem);
                                    if (PART_ListBox.SelectedItem is INotifyPropertyChanged)
                                        (PART_ListBox.SelectedItem as INotifyPropertyChanged).PropertyChanged -= this.OnPropertyChanged;
                                    list.Remove(PART_ListBox.SelectedItem);
                                    if (list.Count == 0)
                                    {
                                        PART_ListBox.SelectedItem = null;
                                    }
                                    else
                                    {
                                        // The item that moved into the removed item's position is
                                        // selected, or the previous one if the removed item was
                                        // last.
                                        if (idx >= list.Count) idx--;
                                        PART_ListBox.SelectedItem = list[idx];
                                    }
                                    UpdateCanSave();
                                }
                            }
                        }
                        );
                return _cmdRemove;
            }
        }

        private void OnCanExecuteApplyCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Apply is enabled only for a non-empty list; the CanSave property is not consulted
            // here.
            e.CanExecute = DataContext != null && ((IList)DataContext).Count > 0;
            e.Handled = true;
        }

        private void OnExecuteApplyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var list = DataContext as IList;
            if (list != null)
            {
                // Once the user accepts the warning about blank fields, the blank-field check is
                // skipped for the remaining items.
                var незаполненныеПодтверждены = false;
                foreach (var item in list)
                {
                    // Only browsable, writable, non-Boolean properties are checked.
                    var props = TypeDescriptor.GetProperties(item)
                        .OfType<System.ComponentModel.PropertyDescriptor>()
                        .Where((i) => i.IsBrowsable && !i.IsReadOnly && i.PropertyType != typeof(Boolean))
                        .ToArray();
                    if (!незаполненныеПодтверждены && props.Any((i) =>
                        {
                            var attr = i.Attributes.OfType<СноскаAttribute>().FirstOrDefault();

                            // A property counts as missing when it has no СноскаAttribute with
                            // non-blank text and SerializableObject.IsNullOrEmpty reports its
                            // value as null or empty.
                            return (attr == null || String.IsNullOrEmpty(attr.Текст.TrimIfNotNull()))
                                && SerializableObject.IsNullOrEmpty(item, i);
                        }
                    ))
                    {
                        // Cancel aborts Apply and keeps the window open; OK continues with the
                        // other checks.
                        if (MessageBox.Show(БК.Properties.Resources.ИмеютсяНезаполненныеОбязательныеПоля, БК.Properties.Resources.Внимание, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        else
                        {
                            незаполненныеПодтверждены = true;
                        }
                    }
                    // The first checked property marked with DefaultValueIsInvalidAttribute that
                    // still holds its default value blocks saving.
                    var badProp = props.FirstOrDefault((i) =>
                        {
                            var attr = i.Attributes.OfType<DefaultValueIsInvalidAttribute>().FirstOrDefault();
                            return SerializableObject.IsDefaultValue(item, i)
                                && attr != null;
                        });
                    if (badProp != null)
                    {
                        MessageBox.Show(
                            String.Format("Недопустимое значение \"{0}\" в поле \"{1}\".\nСохранение невозможно.", badProp.GetValue(SerializableObject.GetPropertyOwner(item, badProp)), badProp.DisplayName),
                            БК.Properties.Resources.Ошибка,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error
                        );
                        // Items are checked in list order, and the first invalid default stops the
                        // whole Apply without closing the window.
                        return;
                    }
                }
            }
            // This point is reached only after every item has passed the checks, or when
            // DataContext is not a list.
            this.DialogResult = true;
            this.Close();
            e.Handled = true;
            // Clearing DataContext after closing runs the DataContext branch of the
            // OnPropertyChanged override, which detaches the handlers from every item of the list.
            this.DataContext = null;
        }
        private void OnCanExecuteCancelCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cancel is always available, including through the Escape binding registered in the
            // static constructor.
            e.CanExecute = true;
            e.Handled = true;
        }
        private void OnExecuteCancelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
            e.Handled = true;
            // As with Apply, clearing DataContext detaches the item handlers, even though the
            // changes already made to the list remain.
            this.DataContext = null;
        }
        #endregion
        #endregion
        #endregion

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            // After each selection change, focus moves to the first property editor that the
            // presenter finds; when it finds none, focus is left where it is.
            var element = this.PART_RuntimeObjectPresenter.FindFirstProperty();
            if (element != null)
            {
                if (element is System.ObjectModel.DataProcessing.UI.DataGridCellTextBox)
                {
                    // An editor of this type is focused through its static Focus helper instead of
                    // its own Focus method.
                    System.ObjectModel.DataProcessing.UI.DataGridCellTextBox.Focus(element as System.ObjectModel.DataProcessing.UI.DataGridCellTextBox);
                }
                else
                {
                    element.Focus();
                }
            }
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {            
            var viewer = sender as IScrollInfo;
            // Horizontal scrolling is turned off, so the content is laid out to the viewer's width
            // and only vertical scrolling is possible.
            viewer.CanVerticallyScroll = true;
            viewer.CanHorizontallyScroll = false;            
        }
	}
}
