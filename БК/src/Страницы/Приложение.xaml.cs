/*
 * Shows and edits the attachments (Приложение entries) of the bound Справка as a grid, and keeps
 * their files in a work folder next to the package file. When DataContext changes, the page works
 * out that folder, restores saved column widths and rebuilds the grid with UpdateView. Every add,
 * edit, delete, cut or paste changes Справка.Приложения and then rebuilds or updates the rows.
 * Rows and cells carry their item in Tag tuples, which the click handlers read back to find the
 * item. Column widths go back to settings when navigation takes the page state.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using БК;

#endregion

namespace БК.Страницы
{
  using System.ObjectModel.DataProcessing;
  using System.ObjectModel.DataProcessing.UI;

  public partial class Приложение : IProvideCustomContentState
  {
    /// <summary>
    /// Set only from DataContext in OnPropertyChanged; it is null until a Справка is bound, and
    /// UpdateView then builds no rows.
    /// </summary>
    private Справка Справка;
    /// <summary>
    /// Folder holding copied attachment files, made from the package file path without its
    /// extension, e.g. package D:\x\p.dat gives D:\x\p. Stored ИмяФайла values are resolved against
    /// it.
    /// </summary>
    private string _workDirectory = string.Empty;

    public Приложение ()
    {
      InitializeComponent ();
    }

    protected override void OnPreviewKeyDown (KeyEventArgs e)
    {
      base.OnPreviewKeyDown (e);
      // Marking F5 handled during preview stops it from reaching the navigation host, where it
      // would refresh the page.
      if (e.Key == Key.F5)
        e.Handled = true;
    }

    /// <summary>
    /// Rebuilds the grid with one row per item, in list order. Column 0 holds a 1-based number,
    /// column 1 the name with an ellipsis that opens the editor, column 2 the sheet count edited in
    /// place through a two-way binding, and column 3 the file name shown as a link. For three
    /// items, rows 0..2 get numbers 1..3.
    /// </summary>
    private void UpdateView ()
    {
      if (Справка != null) {
        Int32 row = 0;
        Int32 index = 1;
        PART_View.ClearContent ();
        foreach (МодельДанных.Прочее.Приложение item in Справка.Приложения) {
          var dataContext = new Tuple <Object> (item);
          PART_View [row, 0].Value = index;
          PART_View [row, 0].HorizontalTextAlignment = TextAlignment.Center;
          PART_View [row, 0].IsReadOnly = true;

          PART_View [row, 1].SetBinding (DataGridCell.ValueProperty, item, "Наименование", BindingMode.OneWay);
          PART_View [row, 1].TextWrapping = TextWrapping.Wrap;
          PART_View [row, 1].EllipsisVisibility = Visibility.Visible;
          PART_View [row, 1].EllipsisClick += OnEllipsisClick;
          PART_View [row, 1].DoubleClick += OnEllipsisClick;
          // The name cell's Tag pairs the item with an empty string. OnEllipsisClick and
          // FindObjectRow read this Tuple<ICloneable, String> back, so its shape must stay the
          // same.
          PART_View [row, 1].Tag = Tuple.Create <ICloneable, String> (item, String.Empty);
          PART_View [row, 1].VerticalTextAlignment = VerticalAlignment.Center;

          PART_View [row, 2].SetBinding (DataGridCell.ValueProperty, item, "КоличествоЛистов", BindingMode.TwoWay);
          PART_View [row, 2].HorizontalTextAlignment = TextAlignment.Right;
          PART_View [row, 2].VerticalTextAlignment = VerticalAlignment.Center;

          PART_View [row, 3].SetBinding (DataGridCell.ValueProperty, item, "ИмяФайла", BindingMode.OneWay);
          PART_View [row, 3].HorizontalTextAlignment = TextAlignment.Right;
          PART_View [row, 3].VerticalTextAlignment = VerticalAlignment.Center;
          PART_View [row, 3].IsReadOnly = true;
          PART_View [row, 3].Foreground = Brushes.Blue;
          PART_View [row, 3].TextDecorations = new TextDecorationCollection ();
          PART_View [row, 3].TextDecorations.Add (new TextDecoration (TextDecorationLocation.Underline, null, 0.0, TextDecorationUnit.Pixel, TextDecorationUnit.Pixel));
          // Opens the attachment. The cell value is a name relative to _workDirectory; a missing
          // file gives a message, otherwise explorer is started with the quoted path so names with
          // spaces stay one argument.
          PART_View [row, 3].Click += (sender, args) => {
            var path = args.Cell.Value as String;
            if (path == null)
              return;
            var fileName = Path.Combine (_workDirectory, path);
            if (!File.Exists (fileName)) {
              MessageBox.Show (String.Format ("Файл не найден.\n{0}", fileName));
              return;
            }
            Process.Start (new ProcessStartInfo ("explorer", "\"" + fileName + "\""));
          };
          PART_View [row, 3].MouseEnter += (sender, args) => Cursor = Cursors.Hand;
          PART_View [row, 3].MouseLeave += (sender, args) => Cursor = null;

          // The row Tag, the remove button and the context menu share one Tuple<Object> holding
          // the item, and the remove, copy and cut handlers read the item from the sender's Tag in
          // this form.
          PART_View.RowDefinitions [row].Tag = dataContext;
          PART_View.RowDefinitions [row].Content = CreateRemoveButton (dataContext);
          PART_View.RowDefinitions [row].ContextMenu = CreateContextMenu (dataContext);

          index++;
          row++;
        }
      }
      // Set even when no Справка is bound, so pasting into an empty list can start from the panel.
      PART_Panel.ContextMenu = ContextMenuTools.CreateContextMenu (new ContextMenuTools.TMenuItem ("Вставить запись", PasteButton_Click));
    }

    /// <summary>
    /// Updates one row in place after an edit. It rebinds columns 1-3 to the edited copy, puts the
    /// copy at old's index in Справка.Приложения, and gives the row a new tuple, button and menu
    /// built around the copy. old must still be in the list, because its index is where the copy
    /// goes.
    /// </summary>
    private void ОбновитьИнформацию (Int32 row, МодельДанных.Прочее.Приложение @new, МодельДанных.Прочее.Приложение old)
    {
      PART_View [row, 1].SetBinding (DataGridCell.ValueProperty, @new, "Наименование", BindingMode.OneWay);
      PART_View [row, 1].TextWrapping = TextWrapping.Wrap;
      PART_View [row, 1].EllipsisVisibility = Visibility.Visible;
      PART_View [row, 1].Tag = Tuple.Create <ICloneable, String> (@new, String.Empty);
      PART_View [row, 1].IsReadOnly = true;
      PART_View [row, 1].VerticalTextAlignment = VerticalAlignment.Center;

      PART_View [row, 2].SetBinding (DataGridCell.ValueProperty, @new, "КоличествоЛистов", BindingMode.TwoWay);
      PART_View [row, 2].HorizontalTextAlignment = TextAlignment.Right;
      PART_View [row, 2].VerticalTextAlignment = VerticalAlignment.Center;

      PART_View [row, 3].SetBinding (DataGridCell.ValueProperty, @new, "ИмяФайла", BindingMode.TwoWay);
      PART_View [row, 3].HorizontalTextAlignment = TextAlignment.Right;
      PART_View [row, 3].VerticalTextAlignment = VerticalAlignment.Center;

      Int32 index = Справка.Приложения.IndexOf (old);
      Справка.Приложения [index] = @new;

      var dataContext = new Tuple <Object> (@new);
      PART_View.RowDefinitions [row].Tag = dataContext;
      PART_View.RowDefinitions [row].Content = CreateRemoveButton (dataContext);
      PART_View.RowDefinitions [row].ContextMenu = CreateContextMenu (dataContext);
    }

    private ContextMenu CreateContextMenu (Tuple <Object> tag)
    {
      return ContextMenuTools.CreateContextMenu (tag, new List <ContextMenuTools.TMenuItem> {
        new ContextMenuTools.TMenuItem ("Удалить запись", RemoveButton_Click, "MinusImage"),
        new ContextMenuTools.TMenuSeparator (),
        new ContextMenuTools.TMenuItem ("Копировать запись", CopyButton_Click), 
        new ContextMenuTools.TMenuItem ("Вырезать запись", CutButton_Click), 
        new ContextMenuTools.TMenuItem ("Вставить запись", PasteButton_Click), 
      });
    }

    /// <summary>
    /// Edits a clone of the row's item, so cancelling the dialog leaves the original unchanged; the
    /// clone replaces it only on OK.
    /// </summary>
    private void OnEllipsisClick (Object sender, DataGridCellEventArgs e)
    {
      if (e.Cell == null)
        return;

      ICloneable вещь = ((Tuple <ICloneable, String>)e.Cell.Tag).Item1;
      var old = (МодельДанных.Прочее.Приложение)вещь;
      var @new = (МодельДанных.Прочее.Приложение)вещь.Clone ();
      var dialog = new EditWindow (@new) {Owner = MainWindow.Instance};
      if (dialog.ShowDialog () ?? false) {
        // The file is copied into the work folder only when its source differs from the old
        // item's, so confirming the dialog without changing the file copies nothing.
        if (!String.IsNullOrEmpty (@new.ИмяФайла)) {
          if (!МодельДанных.Прочее.Приложение.FileSourceEquals (@new, old))
            CopyFile (@new.ИмяФайла);
          @new.UpdateFileName ();
        }
        // The row comes from the clicked cell, which is the row that holds old.
        ОбновитьИнформацию (e.Cell.RowIndex, @new, old);
      }
    }

    private void DescriptorFilter (Object sender, DescriptorFilterEventArgs e)
    {
      var list = e.Descriptors;
      // The count is read again on every pass, so the loop follows the list's current size while
      // each name is passed to UpdateСноскаName with an empty string.
      for (var i = 0; i < list.Count; i += 1) {
        SerializableObject.UpdateСноскаName (list, list [i].Name, "");
      }
    }

    protected override void OnPropertyChanged (DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged (e);
      // Runs only when DataContext changes. The new Справка decides the work folder, and then the
      // widths and rows are refreshed for it.
      if (ReferenceEquals (e.Property, DataContextProperty)) {
        Справка = DataContext as Справка;
        _workDirectory = Справка == null ? String.Empty : Path.Combine (Path.GetDirectoryName (Справка.Пакет.ИмяФайла), Path.GetFileNameWithoutExtension (Справка.Пакет.ИмяФайла));

        // These keys must match the ones written in GetContentState, so that widths carry over
        // between visits to the page.
        Update (НомерПоПорядку, "Приложение:НомерПоПорядку");
        Update (Наименование, "Приложение:Наименование");
        Update (КоличествоЛистов, "Приложение:КоличествоЛистов");
        Update (ИмяФайла, "Приложение:ИмяФайла");

        UpdateView ();
      }
    }

    #region IProvideCustomContentState Members

    /// <summary>
    /// Called when navigation leaves the page. It saves the current column widths to settings, then
    /// returns a state carrying DataContext and the page's Раздел Tag.
    /// </summary>
    CustomContentState IProvideCustomContentState.GetContentState ()
    {
      Настройки.ТекущиеНастройки ["Приложение:НомерПоПорядку"] = НомерПоПорядку.Width;
      Настройки.ТекущиеНастройки ["Приложение:Наименование"] = Наименование.Width;
      Настройки.ТекущиеНастройки ["Приложение:КоличествоЛистов"] = КоличествоЛистов.Width;
      Настройки.ТекущиеНастройки ["Приложение:ИмяФайла"] = ИмяФайла.Width;

      Настройки.ТекущиеНастройки.Save ();
      return new PageCustomContentState (
        DataContext,
        Tag as Раздел
        );
    }

    #endregion

    /// <summary>
    /// Builds the minus button for a row. Its Tag is the row tuple, which RemoveButton_Click reads
    /// to find the item.
    /// </summary>
    private Button CreateRemoveButton (Object tag)
    {
      var button = new Button {
        Focusable = false,
        VerticalContentAlignment = VerticalAlignment.Center, 
        HorizontalContentAlignment = HorizontalAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Left, 
        Style = (Style)Application.Current.Resources ["Button:Minus"],
        Content = new Image { Source = (ImageSource) Application.Current.Resources ["MinusImage"] },
        Tag = tag,
        ToolTip = "Удалить запись"
      };
      button.Click += RemoveButton_Click;
      return button;
    }

    /// <summary>
    /// Applies the stored width only when the settings value is a GridLength; a null or other value
    /// leaves the column width unchanged.
    /// </summary>
    private void Update (DataGridColumnDefinition target, String key)
    {
      Object value = Настройки.ТекущиеНастройки [key];
      if (value != null && value is GridLength)
        target.Width = (GridLength)value;
    }

    /// <summary>
    /// After a Yes answer, removes the row's item and then deletes its file from the work folder,
    /// but only if no attachment in any Справка of the package still names that file. The check
    /// runs after the removal, so the removed item itself does not count.
    /// </summary>
    private void RemoveButton_Click (Object sender, RoutedEventArgs e)
    {
      var button = sender as FrameworkElement;
      if (button == null)
        return;
      
      var tag = button.Tag as Tuple <Object>;
      if (tag == null)
        return;
      
      if (MessageBox.Show ("Вы действительно хотите удалить запись?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
        return;

      var item = tag.Item1 as МодельДанных.Прочее.Приложение;
      if (item == null)
        return;

      Int32 index = Справка.Приложения.IndexOf (item);
      Справка.Приложения.RemoveAt (index);
      if (!String.IsNullOrEmpty (item.ИмяФайла)) {
        Boolean exists = Справка.Пакет.Справки.Any (c => c.Приложения.Any (p => p.ИмяФайла == item.ИмяФайла));
        String fileName = Path.Combine (_workDirectory, item.ИмяФайла);
        if (!exists && File.Exists (fileName)) {
          try {
            // A failed delete is reported, but the entry stays removed from the list.
            File.Delete (fileName);
          } catch (Exception) {
            MessageBox.Show (String.Format ("При удалении файла возникла ошибка.\n{0}", fileName));
          }
        }
      }
      UpdateView ();
    }

    private void CopyButton_Click (Object sender, RoutedEventArgs e)
    {
      var button = sender as FrameworkElement;
      if (button == null)
        return;

      var tag = button.Tag as Tuple <Object>;
      if (tag == null || !(tag.Item1 is МодельДанных.Прочее.Приложение))
        return;

      // Stores the item itself and leaves the list unchanged.
      ContextMenuTools.SetData (tag.Item1);
    }

    private void CutButton_Click (Object sender, RoutedEventArgs e)
    {
      var button = sender as FrameworkElement;
      if (button == null)
        return;

      var tag = button.Tag as Tuple <Object>;
      if (tag == null || !(tag.Item1 is МодельДанных.Прочее.Приложение))
        return;

      // Stores the item, then removes it from the list. Its file is left in the work folder, so a
      // later paste still finds it.
      ContextMenuTools.SetData (tag.Item1);
      var index = Справка.Приложения.IndexOf (tag.Item1 as МодельДанных.Прочее.Приложение);
      Справка.Приложения.RemoveAt (index);
      UpdateView ();
    }

    private void PasteButton_Click (Object sender, RoutedEventArgs e)
    {
      // Returns when the store holds no Приложение; otherwise the stored object is appended to the
      // end of the list.
      var приложение = ContextMenuTools.GetData <МодельДанных.Прочее.Приложение> ();
      if (приложение == null)
        return;

      Справка.Приложения.Add (приложение);
      UpdateView ();
    }

    /// <summary>
    /// Returns the first row whose cell Tag is a Tuple&lt;T, String&gt; holding this exact
    /// instance, compared by reference. It returns 0 when nothing matches, so a failed search
    /// selects the first row.
    /// </summary>
    private Int32 FindObjectRow <T> (T value)
    {
      for (var row = 0; row < PART_View.RowCount; row++) {
        for (var column = 0; column < PART_View.ColumnCount; column++) {
          if (PART_View [row, column].Tag != null) {
            var tag = PART_View [row, column].Tag as Tuple <T, String>;
            if (tag != null && ReferenceEquals (tag.Item1, value))
              return row;
          }
        }
      }
      return 0;
    }

    /// <summary>
    /// Copies a chosen file into the work folder and creates the folder if needed; a file already
    /// in that folder is left alone. If the target name exists, Yes replaces it, No keeps the
    /// existing file and Cancel stops. Any error is shown in a message and not thrown further.
    /// </summary>
    private void CopyFile (String filePath)
    {
      if (Path.GetDirectoryName (filePath) == _workDirectory)
        return;

      try {
        if (!Directory.Exists (_workDirectory))
          Directory.CreateDirectory (_workDirectory);
        var targetFile = Path.Combine (_workDirectory, Path.GetFileName (filePath));
        if (File.Exists (targetFile)) {
          MessageBoxResult dr = MessageBox.Show (String.Format ("Файл в целевой папке уже существует.\n{0}\nЗаменить файл?", targetFile), "Копирование файла", MessageBoxButton.YesNoCancel);
          if (dr == MessageBoxResult.Cancel)
            return;
          if (dr == MessageBoxResult.Yes) {
            File.Delete (targetFile);
            File.Copy (filePath, targetFile);
          }
        } else {
          File.Copy (filePath, targetFile);
        }
      } catch (Exception error) {
        MessageBox.Show (String.Format ("При работе с файлом произошла ошибка: {0}", error.Message));
      }
    }

    /// <summary>
    /// Adds a new attachment through the editor. On OK the file is copied into the work folder and
    /// ИмяФайла is cut to the bare name, which the link column later joins with _workDirectory.
    /// </summary>
    private void AddButton_Click (Object sender, RoutedEventArgs e)
    {
      var приложение = new МодельДанных.Прочее.Приложение ();
      var dialog = new EditWindow (приложение) {Owner = MainWindow.Instance};
      if (dialog.ShowDialog () ?? false) {
        if (!String.IsNullOrEmpty (приложение.ИмяФайла)) {
          CopyFile (приложение.ИмяФайла);
          приложение.ИмяФайла = Path.GetFileName (приложение.ИмяФайла);
        }
        Справка.Приложения.Add (приложение);
        UpdateView ();
        PART_View.Focus ();
        // Selecting cell (0,0) first and then the new item's name cell in column 1 moves the
        // selection to the added row.
        PART_View.Select (0, 0);
        PART_View.Select (FindObjectRow <ICloneable> (приложение), 1);
      }
    }

    private void PrevButton_Click (Object sender, RoutedEventArgs e)
    {
      // Does nothing when the page is not hosted by a navigation service; otherwise it goes to the
      // previous section and passes Справка as the navigation data.
      if (NavigationService == null)
        return;
      var раздел = Справка.FindSectionByUri (new Uri ("/БК;component/Страницы/СрочныеОбязательстваФинансовогоХарактера.xaml", UriKind.Relative));
      NavigationService.Navigate (раздел.Uri, Справка);
    }

    private void PrintButton_Click (Object sender, RoutedEventArgs e)
    {
      ((MainWindow)Application.Current.MainWindow).OnExecutePrint (null);
    }

    /// <summary>
    /// Builds a drop-down of three MainWindow commands for starting a new form and opens it below
    /// the clicked button, using a placement rectangle the size of the button.
    /// </summary>
    private void NewButton_Click (Object sender, RoutedEventArgs e)
    {
      var menu = new ContextMenu ();
      var item = new MenuItem {
        CommandTarget = MainWindow.Instance, 
        Header = Properties.Resources.НаСупругуИлиСупруга
      };
      MainWindow.SetMenuCommand (item, MainWindow.NewInquiryFormFillingForSpouseCommand);
      menu.Items.Add (item);
      item = new MenuItem {
        CommandTarget = MainWindow.Instance,
        Header = Properties.Resources.НаНесовершеннолетнегоРебенкаСын
      };
      MainWindow.SetMenuCommand (item, MainWindow.Instance.NewInquiryFormFillingForUnderageMaleCommand);
      menu.Items.Add (item);
      item = new MenuItem {
        CommandTarget = MainWindow.Instance,
        Header = Properties.Resources.НаНесовершеннолетнегоРебенкаДочь
      };
      MainWindow.SetMenuCommand (item, MainWindow.Instance.NewInquiryFormFillingForUnderageFemaleCommand);
      menu.Items.Add (item);
      menu.PlacementTarget = sender as UIElement;
      menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
      menu.PlacementRectangle = new Rect (0, 0, ((FrameworkElement)sender).ActualWidth, ((FrameworkElement)sender).ActualHeight);
      menu.IsOpen = true;
    }
  }
}
