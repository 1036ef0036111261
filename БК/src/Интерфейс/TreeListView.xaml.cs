using System.Windows.Controls;

namespace БК
{
    /// <summary>
    /// Дерево состояния полей (СтатусПолей из DataContext): по строке на узел — источник, статус и значение
    /// </summary>
    public partial class TreeListView : TreeView
    {
        public TreeListView()
        {
            // Loads the element tree declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
