/*
 * Modal window that edits any object set as its DataContext, titled from that object's
 * description. It moves when dragged with the left mouse button and grows or shrinks through a
 * resize grip, never below MinWidth or MinHeight. Its height is fixed to the content grid's
 * height. CmdOk checks the object's editable properties before closing with DialogResult true, and
 * CmdCancel simply closes the window. On every activation the window's font size is bound to its
 * owner's.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.ObjectModel.DataProcessing.UI;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Shared.Command;
using БК.МодельДанных.Управление;
using БК.Properties;

namespace БК
{
    /// <summary>
    /// Окно, предназначенное для модального отображения данных.
    /// </summary>
    public partial class EditWindow : System.Windows.Window
    {
        private bool IsDragging = false; // Flag to determine if the mouse has been clicked on the resize grip
        private double StoredWidth = 0; // Store the starting Width for the resize
        private double StoredHeight = 0; // Store the starting Height for the resize
        private double HDelta = 0; // The horizontal change 
        private double VDelta = 0; // The vertical change

        /// <summary>
        /// Логгер событий класса.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Инициализирует новый экземпляр класса EditWindow.
        /// </summary>
        /// <param name="context">Контекст.</param>
        public EditWindow(object context)
        {
            this.InitializeComponent();
            this.DataContext = context;
            // A null description gives an empty title rather than a null one.
            this.Title = SerializableObject.GetDescriptionForObject(context) ?? string.Empty;
            // The grip is optional in the XAML, so without it the window is only moved, not
            // resized.
            if (this.PART_WindowResizeGrip != null)
            {
                this.PART_WindowResizeGrip.DragStarted += OnDragStarted;
                this.PART_WindowResizeGrip.DragCompleted += OnDragCompleted;
                this.PART_WindowResizeGrip.DragDelta += OnDragDelta;
            }
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Lets the user drag the whole window by any spot not handled by a child element.
                this.DragMove();
            }
        }
        void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Deltas arriving outside a drag started on the grip are ignored.
            if (this.IsDragging)
            {
                this.HDelta = e.HorizontalChange; // Store the value for chage to Width
                this.VDelta = e.VerticalChange; // Store the value for chage to Height
                // Each delta is added to the size saved by the previous delta and clamped below:
                // with StoredWidth 400 and a change of 15 the width becomes 415; with MinWidth 300
                // and a change of -200 it becomes 300.
                this.Width = Math.Max(this.MinWidth, this.StoredWidth + this.HDelta); // Change the Width
                this.Height = Math.Max(this.MinHeight, this.StoredHeight + this.VDelta); // Change the Height
                this.StoredWidth = this.Width; // Save the starting Width for the next resize
                this.StoredHeight = this.Height; // Save the starting Height for the next resize
            }
        }
        void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.IsDragging = false; // We are no longer dragging
            this.StoredWidth = 0; // Reset our starting width
            this.StoredHeight = 0; // Reset our starting Height
            this.HDelta = 0; //Reset our delta
            this.VDelta = 0; //Reset our delta
        }

        void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            this.IsDragging = true;
            // The drag starts from the rendered size, not from Width, which may be unset.
            this.StoredWidth = this.ActualWidth;
            this.StoredHeight = this.ActualHeight;
            this.HDelta = 0;
            this.VDelta = 0;
        }

        #region CmdOk, CmdCancel
        public ICommand CmdOk
        {
            get
            {
                // Created on first access and cached, so bindings always get the same command
                // instance.
                return _cmdOk ?? (_cmdOk =
                    new DelegateCommand(o =>
                    {
                        // The checks run only when ObjPres is set; otherwise OK closes without
                        // validation.
                        if (ObjPres != null)
                        {
                            // Only properties that are browsable, writable and not bool are
                            // checked, since a bool always has a value.
                            var properties = TypeDescriptor.GetProperties(this.DataContext).OfType<PropertyDescriptor>().Where(i => i.IsBrowsable && !i.IsReadOnly && i.PropertyType != typeof(bool))
                                .ToArray();
                            // A property warns when it is null or empty, unless it has a
                            // СноскаAttribute whose Текст is not blank; such properties are
                            // exempt.
                            bool hasWarns = properties.Any(i =>
                                                           (!(i.Attributes.OfType<СноскаAttribute>().FirstOrDefault() is СноскаAttribute att) || string.IsNullOrEmpty(att.Текст.TrimIfNotNull()))
                                                           && SerializableObject.IsNullOrEmpty(this.DataContext, i)
                                );

                            if (hasWarns)
                            {
                                var result = MessageBox.Show(БК.Properties.Resources.ИмеютсяНезаполненныеОбязательныеПоля, БК.Properties.Resources.Внимание, MessageBoxButton.OKCancel, MessageBoxImage.Question);
                                // Cancel in the warning box aborts the save and keeps the window
                                // open, while OK goes on to the next check.
                                if (result == MessageBoxResult.Cancel) return;
                            }

                            // Unlike empty fields, a default value on a property marked
                            // DefaultValueIsInvalidAttribute blocks the save outright; only the
                            // first such property is reported.
                            var invalid = properties.FirstOrDefault(i => SerializableObject.IsDefaultValue(this.DataContext, i) && i.Attributes.OfType<DefaultValueIsInvalidAttribute>().FirstOrDefault() != null);
                            if (invalid != null)
                            {
                                IInputElement element;
                                ObjPres.LinkedElements.TryGetValue(invalid, out element);
                                object invalidValue = invalid.GetValue(SerializableObject.GetPropertyOwner(this.DataContext, invalid));
                                // When the property is edited through a grid cell text box, the
                                // message shows the text the user typed rather than the stored
                                // value.
                                if (element is DataGridCellTextBox) invalidValue = ((DataGridCellTextBox)element).Text.TrimIfNotNull();
                                MessageBox.Show(string.Format("Недопустимое значение \"{0}\" в поле \"{1}\".\nСохранение невозможно.", invalidValue, invalid.DisplayName), БК.Properties.Resources.Ошибка, MessageBoxButton.OK, MessageBoxImage.Hand);
                                return;
                            }
                        }
                        // Guards against a second close, for example a repeated OK, and against
                        // setting DialogResult before the window is loaded.
                        if (!this.IsLoaded || _closed) return;
                        _closed = true;
                        // Setting DialogResult to true reports acceptance to the ShowDialog
                        // caller.
                        this.DialogResult = true;
                        Close();
                    }));
            }
        }

        public ICommand CmdCancel
        {
            get
            {
                return _cmdCancel ?? (_cmdCancel =
                    new DelegateCommand(o => { this.Close(); }));
            }
        }
        #endregion
        #region Разные события

        private bool _closed;
        private ICommand _cmdOk;
        private ICommand _cmdCancel;

        private void EditWindow_OnClosed(object sender, EventArgs e)
        {
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window is 40 units taller than the grid: a grid of 500 gives MinHeight and
            // MaxHeight of 540, which fixes the height, so the grip can in effect change only the
            // width.
            double height = e.NewSize.Height + 40;
            this.MinHeight = this.MaxHeight = height;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Runs each time the window becomes active; setting the binding again replaces the
            // earlier one.
            if (e.Property.Name == nameof(System.Windows.Window.IsActive) && (bool)e.NewValue)
            {
                // A window without an owner keeps its own font size.
                if (Owner != null)
                {
                    BindingOperations.SetBinding(this, System.Windows.Controls.Control.FontSizeProperty
                        , new Binding(nameof(System.Windows.Controls.Control.FontSize)) { Source = Owner });
                }
            }
        }
        #endregion
    }
}
