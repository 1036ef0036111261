using System.Windows;
using System.Windows.Data;

namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Методы расширения для объектов WPF (отдельно от <see cref="Extensions"/>, чтобы те не зависели от PresentationFramework).
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Перечитывает привязанное значение свойства из источника.
        /// </summary>
        public static void UpdateTarget(this DependencyObject element, DependencyProperty property)
        {
            var expression = BindingOperations.GetBindingExpressionBase(element, property);
            if (expression != null)
            {
                expression.UpdateTarget();
            }
        }
    }
}
