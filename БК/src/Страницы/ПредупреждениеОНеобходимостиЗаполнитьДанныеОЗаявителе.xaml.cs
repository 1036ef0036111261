/*
 * Code-behind for a warning page that only loads its XAML and marks F5 handled, so the key cannot
 * refresh the page.
 */
#region

using System.Windows.Input;

#endregion

namespace БК.Страницы
{
  /// <summary>
  /// Interaction logic for ПредупреждениеОНеобходимостиЗаполнитьДанныеОЗаявителе.xaml
  /// </summary>
  public partial class ПредупреждениеОНеобходимостиЗаполнитьДанныеОЗаявителе
  {
    public ПредупреждениеОНеобходимостиЗаполнитьДанныеОЗаявителе ()
    {
      InitializeComponent ();
    }

    protected override void OnPreviewKeyDown (KeyEventArgs e)
    {
      base.OnPreviewKeyDown (e);
      if (e.Key == Key.F5)
        e.Handled = true;
    }
  }
}
