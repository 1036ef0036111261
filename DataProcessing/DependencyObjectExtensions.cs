using System.Windows;
using System.Windows.Data;

namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Методы расширения для элементов WPF (отдельно от <see cref="Extensions"/>, чтобы те не зависели от PresentationFramework).
    /// </summary>
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Перечитывает привязанное значение свойства из источника.
        /// </summary>
        public static void UpdateTarget(this FrameworkElement element, DependencyProperty property)
        {
            var expression = BindingOperations.GetBindingExpressionBase(element, property);
            if (expression != null)
            {
                expression.UpdateTarget();
            }
        }
    }
}
