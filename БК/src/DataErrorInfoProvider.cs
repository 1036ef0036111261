using System.Windows;
using System.Windows.Controls;

namespace БК
{
    /// <summary>
    /// Предоставляет доступ к дополнительной информации об ошибках (из проверки данных ),<br/>
    /// чтобы представить ее в виде всплывающей подсказки (ToolTip) 
    /// </summary>
    public class DataErrorInfoProvider : DependencyObject
    {
        #region ToolTip
        /// <summary>
        /// Присоединяемое свойство, используемое для доступа к всплывающей подсказке в объектах DataErrorInfoProvider.
        /// </summary>
        public static readonly DependencyProperty ToolTipProperty =
            DependencyProperty.RegisterAttached("ToolTip", typeof(string),
                                         typeof(DataErrorInfoProvider), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Устанавливает значение свойства ToolTipProperty, используемое для доступа к всплывающей подсказке в объектах DataErrorInfoProvider.
        /// </summary>
        /// <param name="element">
        /// Элемент.
        /// </param>
        /// <param name="value">
        /// Значение.
        /// </param>
        public static void SetToolTip(UIElement element, string value)
        {
            // The property binds two-way by default, so a binding on it sends a value set here
            // back to its source. A null element throws.
            element.SetValue(ToolTipProperty, value);
        }

        /// <summary>
        /// Получает значение свойства ToolTipProperty, используемое для доступа к всплывающей подсказке в объектах DataErrorInfoProvider.
        /// </summary>
        /// <param name="element">
        /// Элемент.
        /// </param>
        public static string GetToolTip(UIElement element)
        {
            // Returns null when the property was never set, because its registered default is
            // null.
            return (string)element.GetValue(ToolTipProperty);
        }
        #endregion
    }
}
