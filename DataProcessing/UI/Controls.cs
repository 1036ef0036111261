using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace System.ObjectModel.DataProcessing.UI
{
    /// <summary>
    /// Поле ввода текста ячейки и форм.
    /// </summary>
    public class DataGridCellTextBox : TextBox
    {
        /// <summary>
        /// Переводит фокус в поле, когда оно готово к вводу, и ставит курсор в конец текста.
        /// </summary>
        public static void Focus(DataGridCellTextBox textBox)
        {
            textBox.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                textBox.Focus();
                textBox.CaretIndex = textBox.Text.Length;
            }));
        }
    }

    /// <summary>
    /// Поле ввода с подсказкой.
    /// </summary>
    public class WatermarkedTextBox : TextBox
    {
    }

    /// <summary>
    /// Выбор даты; пустая дата — <see cref="DateTime.MinValue"/>.
    /// </summary>
    public class DateTimePicker : DatePicker
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime), typeof(DateTimePicker),
                new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// Выбранная дата.
        /// </summary>
        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Очищает поле даты.
        /// </summary>
        public void Clear()
        {
            SelectedDate = null;
            Text = string.Empty;
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            var value = SelectedDate ?? DateTime.MinValue;
            if (Value != value)
            {
                SetCurrentValue(ValueProperty, value);
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)d;
            var value = (DateTime)e.NewValue;
            var date = value == DateTime.MinValue ? (DateTime?)null : value;
            if (picker.SelectedDate != date)
            {
                picker.SelectedDate = date;
            }
        }
    }

    /// <summary>
    /// Кнопка, открывающая под собой своё контекстное меню.
    /// </summary>
    public class DropDownButton : Button
    {
        protected override void OnClick()
        {
            if (ContextMenu != null)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
            base.OnClick();
        }
    }

    /// <summary>
    /// Окно программы.
    /// </summary>
    public class Window : System.Windows.Window
    {
    }
}
