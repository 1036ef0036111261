/*
 * Represents one grid cell as a dependency object that owns and drives its own WPF visual tree,
 * which the owning grid places on screen through Presenter. Every property setter stores the value
 * and rebuilds the visuals through Update, so the object's fields are the single source of what is
 * shown. Editing runs through one text box: focusing it loads the raw value, and Enter, a focus
 * move or a click elsewhere commits the text back into Value. Mouse and focus handlers on the
 * outer border report selection to the owning grid and raise the cell's Click, DoubleClick,
 * EllipsisClick and PlusClick events.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.ObjectModel.DataProcessing.UI
{
    /// <summary>
    /// Ячейка таблицы <see cref="DataGrid"/>: значение и оформление; на экране её показывает <see cref="Presenter"/>.
    /// Изменяемая ячейка правит значение на месте (привязка TwoWay записывает его в модель).
    /// </summary>
    public class DataGridCell : DependencyObject
    {
        /// <summary>
        /// The change callback runs Update on every new Value. The property is registered with
        /// plain PropertyMetadata, so a binding in BindingMode.Default resolves to OneWay;
        /// write-back needs an explicit TwoWay.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(DataGridCell), new PropertyMetadata(null, (d, e) => ((DataGridCell)d).Update()));

        /// <summary>
        /// Has no change callback; it reaches the screen only through the binding made in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(DataGridCell));

        private readonly DataGrid owner;
        private readonly Border presenter;
        /// <summary>
        /// The transparent 1-pixel border reserves room for the selection highlight, so selecting a
        /// cell does not shift its content.
        /// </summary>
        private readonly Border frame = new Border { BorderThickness = new Thickness(1) };
        private readonly TextBlock text = new TextBlock { Margin = new Thickness(2) };
        /// <summary>
        /// A transparent background lets the cell's Background show through the editor.
        /// </summary>
        private readonly DataGridCellTextBox editor = new DataGridCellTextBox { BorderThickness = new Thickness(0), Background = Brushes.Transparent };
        private readonly ContentPresenter view = new ContentPresenter { Margin = new Thickness(2) };
        private readonly ContentPresenter left = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };
        private readonly ContentPresenter bottom = new ContentPresenter();
        private readonly Button ellipsis;
        private readonly Button plus;
        /// <summary>
        /// Set on a mouse-down over the cell body and cleared when Click or DoubleClick is raised,
        /// so Click needs both press and release on this cell.
        /// </summary>
        private bool pressed;
        private bool isReadOnly;
        private bool isFocusable = true;
        private bool isSelected;
        private TextWrapping textWrapping;
        private TextAlignment horizontalTextAlignment;
        private VerticalAlignment verticalTextAlignment;
        private string stringFormat;
        private int columnSpan = 1;
        private int rowSpan = 1;
        private object leftIcon;
        private UIElement bottomElement;
        private ContextMenu contextMenu;
        private Visibility ellipsisVisibility = Visibility.Collapsed;
        private object ellipsisToolTip;
        private Visibility plusVisibility = Visibility.Collapsed;
        private object plusToolTip;
        private Brush foreground;
        private FontWeight fontWeight = FontWeights.Normal;
        private TextDecorationCollection textDecorations;

        /// <summary>
        /// Builds the visual tree and wires its handlers. A final Update call gives the cell its
        /// starting look, an editable text box, before any property is set.
        /// </summary>
        internal DataGridCell(DataGrid owner, int row, int column)
        {
            this.owner = owner;
            RowIndex = row;
            ColumnIndex = column;
            // The Func reads the event's delegate at click time. The delegate captured here would
            // still be null, because no handler has subscribed yet.
            ellipsis = CreateButton("…", () => EllipsisClick);
            plus = CreateButton("+", () => PlusClick);
            var content = new Grid();
            content.Children.Add(text);
            content.Children.Add(editor);
            content.Children.Add(view);
            var dock = new DockPanel();
            // DockPanel docks children in the order they are added. The bottom element takes the
            // full width, then the icon sits on the left, plus on the far right with ellipsis to
            // its left, and the content grid fills the rest.
            DockPanel.SetDock(bottom, Dock.Bottom);
            DockPanel.SetDock(left, Dock.Left);
            DockPanel.SetDock(plus, Dock.Right);
            DockPanel.SetDock(ellipsis, Dock.Right);
            dock.Children.Add(bottom);
            dock.Children.Add(left);
            dock.Children.Add(plus);
            dock.Children.Add(ellipsis);
            dock.Children.Add(content);
            frame.Child = dock;
            // Only the right and bottom edges are drawn, so neighbouring cells form single grid
            // lines instead of doubled ones.
            presenter = new Border { BorderBrush = SystemColors.ControlDarkBrush, BorderThickness = new Thickness(0, 0, 1, 1), Child = frame, FocusVisualStyle = null };
            // A null Background becomes Transparent, which keeps the empty area hit-testable so
            // mouse clicks on it still reach the handlers.
            BindingOperations.SetBinding(presenter, Border.BackgroundProperty, new Binding { Source = this, Path = new PropertyPath(BackgroundProperty), TargetNullValue = Brushes.Transparent });
            presenter.PreviewMouseLeftButtonDown += OnMouseDown;
            presenter.PreviewMouseLeftButtonUp += OnMouseUp;
            // Focus landing on the border or on the editor inside it selects the cell, so keyboard
            // navigation updates the selection too.
            presenter.IsKeyboardFocusWithinChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    owner.SetSelected(this);
                }
            };
            // The editor switches to the unformatted value on entry. With StringFormat "N2",
            // 1234.5 shows formatted but is edited as "1234.5".
            editor.GotKeyboardFocus += (s, e) =>
            {
                editor.Text = Raw();
                editor.SelectAll();
            };
            // Leaving the editor by Enter, Tab or a click elsewhere writes the text back.
            editor.LostKeyboardFocus += (s, e) => Commit();
            editor.PreviewKeyDown += OnEditorKeyDown;
            Update();
        }

        /// <summary>
        /// Элемент, показывающий ячейку на экране.
        /// </summary>
        public FrameworkElement Presenter
        {
            get { return presenter; }
        }

        /// <summary>
        /// Номер строки ячейки.
        /// </summary>
        public int RowIndex { get; private set; }

        internal int ColumnIndex { get; private set; }

        internal DataGridRowDefinition Row { get; set; }

        /// <summary>
        /// Значение ячейки.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Связанные с ячейкой данные.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Like the other Set-based properties, a change redraws the whole cell at once.
        /// </summary>
        public bool IsReadOnly { get { return isReadOnly; } set { Set(ref isReadOnly, value); } }

        /// <summary>
        /// Может ли ячейка получать фокус ввода.
        /// </summary>
        public bool IsFocusable { get { return isFocusable; } set { Set(ref isFocusable, value); } }

        public TextWrapping TextWrapping { get { return textWrapping; } set { Set(ref textWrapping, value); } }

        public TextAlignment HorizontalTextAlignment { get { return horizontalTextAlignment; } set { Set(ref horizontalTextAlignment, value); } }

        public VerticalAlignment VerticalTextAlignment { get { return verticalTextAlignment; } set { Set(ref verticalTextAlignment, value); } }

        /// <summary>
        /// Формат показа значения (как в <see cref="string.Format(string, object)"/> после двоеточия).
        /// </summary>
        public string StringFormat { get { return stringFormat; } set { Set(ref stringFormat, value); } }

        /// <summary>
        /// Spans change layout across cells, so the owner recomputes them instead of the cell
        /// calling Update.
        /// </summary>
        public int ColumnSpan
        {
            get { return columnSpan; }
            set
            {
                columnSpan = value;
                owner.UpdateSpans();
            }
        }

        public int RowSpan
        {
            get { return rowSpan; }
            set
            {
                rowSpan = value;
                owner.UpdateSpans();
            }
        }

        /// <summary>
        /// Значок слева от текста.
        /// </summary>
        public object LeftIcon { get { return leftIcon; } set { Set(ref leftIcon, value); } }

        /// <summary>
        /// Элемент под текстом ячейки.
        /// </summary>
        public UIElement Bottom { get { return bottomElement; } set { Set(ref bottomElement, value); } }

        /// <summary>
        /// Контекстное меню ячейки; без него действует меню строки.
        /// </summary>
        public ContextMenu ContextMenu { get { return contextMenu; } set { Set(ref contextMenu, value); } }

        public Visibility EllipsisVisibility { get { return ellipsisVisibility; } set { Set(ref ellipsisVisibility, value); } }

        public object EllipsisToolTip { get { return ellipsisToolTip; } set { Set(ref ellipsisToolTip, value); } }

        public Visibility PlusVisibility { get { return plusVisibility; } set { Set(ref plusVisibility, value); } }

        public object PlusToolTip { get { return plusToolTip; } set { Set(ref plusToolTip, value); } }

        public Brush Foreground { get { return foreground; } set { Set(ref foreground, value); } }

        public FontWeight FontWeight { get { return fontWeight; } set { Set(ref fontWeight, value); } }

        public TextDecorationCollection TextDecorations { get { return textDecorations; } set { Set(ref textDecorations, value); } }

        internal bool IsSelected { get { return isSelected; } set { Set(ref isSelected, value); } }

        public event DataGridCellEventHandler Click;

        public event DataGridCellEventHandler DoubleClick;

        public event DataGridCellEventHandler EllipsisClick;

        public event DataGridCellEventHandler PlusClick;

        /// <summary>
        /// Handlers attach to the presenter border, so the sender they receive is that border, not
        /// the cell.
        /// </summary>
        public event MouseEventHandler MouseEnter
        {
            add { presenter.MouseEnter += value; }
            remove { presenter.MouseEnter -= value; }
        }

        public event MouseEventHandler MouseLeave
        {
            add { presenter.MouseLeave += value; }
            remove { presenter.MouseLeave -= value; }
        }

        /// <summary>
        /// Привязывает свойство ячейки к свойству <paramref name="path"/> объекта <paramref name="source"/>.
        /// </summary>
        public BindingBase SetBinding(DependencyProperty property, object source, string path)
        {
            return SetBinding(property, source, path, BindingMode.Default);
        }

        /// <summary>
        /// Привязывает свойство ячейки к свойству <paramref name="path"/> объекта <paramref name="source"/> в заданном режиме.
        /// </summary>
        public BindingBase SetBinding(DependencyProperty property, object source, string path, BindingMode mode)
        {
            // ConverterCulture matches the CurrentCulture used by Raw and Update, so text typed as
            // it is displayed converts back the same way.
            var binding = new Binding(path) { Source = source, Mode = mode, ConverterCulture = CultureInfo.CurrentCulture };
            SetBinding(property, binding);
            return binding;
        }

        public BindingExpressionBase SetBinding(DependencyProperty property, BindingBase binding)
        {
            return BindingOperations.SetBinding(this, property, binding);
        }

        /// <summary>
        /// Привязывает свойство ячейки к нескольким источникам через преобразователь.
        /// </summary>
        public void SetMultiBinding(DependencyProperty property, BindingMode mode, IMultiValueConverter converter, object parameter, params BindingBase[] bindings)
        {
            var binding = new MultiBinding { Mode = mode, Converter = converter, ConverterParameter = parameter };
            binding.Bindings.AddRange(bindings);
            SetBinding(property, binding);
        }

        public void ClearBinding(DependencyProperty property)
        {
            BindingOperations.ClearBinding(this, property);
        }

        /// <summary>
        /// Editable cells send focus to the text box, because their border is kept non-focusable by
        /// Update.
        /// </summary>
        internal void Focus()
        {
            if (IsReadOnly)
            {
                presenter.Focus();
            }
            else
            {
                editor.Focus();
            }
        }

        /// <summary>
        /// Переносит свойства ячейки на её изображение.
        /// </summary>
        internal void Update()
        {
            // A null Value shows as empty text. Without StringFormat the raw culture text is
            // shown. Otherwise the format is wrapped as "{0:N2}", giving "1,234.50" for 1234.5
            // under an English culture, and the result is trimmed.
            var display = Value == null ? string.Empty : string.IsNullOrEmpty(StringFormat) ? Raw() : string.Format(CultureInfo.CurrentCulture, "{0:" + StringFormat + "}", Value).Trim();
            text.Text = display;
            // Leaves the text untouched while the user is typing, so a Value change from the
            // source does not overwrite the edit.
            if (!editor.IsKeyboardFocused)
            {
                editor.Text = display;
            }
            // Значение-элемент (например, TextBlock модели «…ДляОтображения») показывается как есть
            var element = Value as UIElement;
            view.Content = element;
            // Text shows only for read-only non-element values, and the editor only for editable
            // ones. A UIElement value hides both and shows through view alone.
            text.Visibility = IsReadOnly && element == null ? Visibility.Visible : Visibility.Collapsed;
            editor.Visibility = IsReadOnly || element != null ? Visibility.Collapsed : Visibility.Visible;
            text.TextWrapping = editor.TextWrapping = TextWrapping;
            text.TextAlignment = editor.TextAlignment = HorizontalTextAlignment;
            text.VerticalAlignment = editor.VerticalAlignment = view.VerticalAlignment = VerticalTextAlignment;
            text.FontWeight = editor.FontWeight = FontWeight;
            text.TextDecorations = TextDecorations;
            // Clearing instead of assigning null restores the inherited foreground.
            if (Foreground == null)
            {
                text.ClearValue(TextBlock.ForegroundProperty);
                editor.ClearValue(Control.ForegroundProperty);
            }
            else
            {
                text.Foreground = editor.Foreground = Foreground;
            }
            left.Content = LeftIcon;
            bottom.Content = Bottom;
            ellipsis.Visibility = EllipsisVisibility;
            ellipsis.ToolTip = EllipsisToolTip;
            plus.Visibility = PlusVisibility;
            plus.ToolTip = PlusToolTip;
            // Row's menu is read only here, so assigning Row takes effect at the next Update.
            presenter.ContextMenu = ContextMenu ?? (Row != null ? Row.ContextMenu : null);
            // The border takes focus only when there is no editor to focus.
            presenter.Focusable = IsFocusable && IsReadOnly;
            editor.Focusable = IsFocusable;
            frame.BorderBrush = IsSelected ? SystemColors.HighlightBrush : Brushes.Transparent;
        }

        /// <summary>
        /// No equality check is made, so assigning the same value still redraws the cell.
        /// </summary>
        private void Set<T>(ref T field, T value)
        {
            field = value;
            Update();
        }

        /// <summary>
        /// Formats with the current culture. Convert.ToString turns null into an empty string.
        /// </summary>
        private string Raw()
        {
            return Convert.ToString(Value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Записывает исправленный текст в значение; при неверном вводе возвращается значение из источника.
        /// </summary>
        private void Commit()
        {
            // Unchanged text writes nothing, which avoids pushing a string where the source holds
            // a typed value.
            if (editor.Text != Raw())
            {
                // SetCurrentValue leaves any binding on Value in place, so a TwoWay binding can
                // still carry the text to its source.
                SetCurrentValue(ValueProperty, editor.Text);
                this.UpdateTarget(ValueProperty);
            }
            // Called even when nothing was written, because the editor still holds the raw text
            // loaded on focus and must return to the formatted display.
            Update();
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Moving focus away triggers LostKeyboardFocus, which makes Enter commit. Marking
                // the key handled keeps the text box from acting on it.
                editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape drops the edit by reloading the raw value. Focus stays, so nothing is
                // committed.
                editor.Text = Raw();
                editor.SelectAll();
                e.Handled = true;
            }
        }

        private bool IsOverParts()
        {
            // Clicks on the buttons, the icon or the bottom element belong to those parts and do
            // not count as cell clicks.
            return ellipsis.IsMouseOver || plus.IsMouseOver || left.IsMouseOver || bottom.IsMouseOver;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsOverParts())
            {
                return;
            }
            pressed = true;
            // Selected explicitly, because a cell that cannot take focus never raises the
            // focus-within event.
            owner.SetSelected(this);
            Focus();
            // The first click of a double-click has already raised Click on its release. Clearing
            // pressed stops the second release from raising it again.
            if (e.ClickCount == 2)
            {
                pressed = false;
                Raise(DoubleClick);
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (pressed && !IsOverParts())
            {
                pressed = false;
                Raise(Click);
            }
        }

        private Button CreateButton(string content, Func<DataGridCellEventHandler> handler)
        {
            var button = new Button { Content = content, Focusable = false, Padding = new Thickness(3, 0, 3, 0), Margin = new Thickness(1), VerticalAlignment = VerticalAlignment.Center };
            // The buttons are non-focusable, so clicking them does not pull focus out of the
            // editor or commit an edit.
            button.Click += (s, e) => Raise(handler());
            return button;
        }

        private void Raise(DataGridCellEventHandler handler)
        {
            // An event with no subscribers holds null. Each raise passes fresh arguments that
            // carry this cell.
            if (handler != null)
            {
                handler(this, new DataGridCellEventArgs(this));
            }
        }
    }
}
