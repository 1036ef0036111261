/*
 * Attaches help text to WPF elements by key, shows it as a tooltip, and on left click shows it in
 * one shared help window. The static constructor reads two XML files next to the assembly into
 * dictionaries keyed by Id, and each value holds the element name, text, watermark and title.
 * Setting the HelpKey or PageHelpKey attached property looks the key up in the matching
 * dictionary. When the key is found, MakeHelpKey builds the tooltip, stores the key and entry in
 * Tag, and hooks the mouse handlers. CreateHelpToolTip and the CreateHelpByKey properties style a
 * ContentControl as a help icon and then set one of those keys. Each click opens a new help window
 * in place of the previous one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;

namespace БК.Help
{
  using System.ObjectModel.DataProcessing;

  public class HelpInvoker
  {
    /// <summary>
    /// Template applied to help icons; the as-cast leaves it null when the resource is missing or
    /// is of another type.
    /// </summary>
    private static readonly ControlTemplate HelpImageControlTemplate = Application.Current.Resources["HelpImage"] as ControlTemplate;

    /// <summary>
    /// Element help from Reference.xml, keyed by Id; the tuple holds element name, text, watermark
    /// and title, in that order.
    /// </summary>
    private static readonly Dictionary<string, Tuple<string, string, string, string>> _references = new Dictionary<string, Tuple<string, string, string, string>>();
    /// <summary>
    /// Page help from PageReference.xml, with the same tuple layout; GetWatermark looks here before
    /// it looks in _references.
    /// </summary>
    private static readonly Dictionary<string, Tuple<string, string, string, string>> _pageReferences = new Dictionary<string, Tuple<string, string, string, string>>();
    private static readonly string _curDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    /// <summary>
    /// Read once from appSettings; when true, holding Left Ctrl on click shows the entry as an XML
    /// element instead of plain text.
    /// </summary>
    private static bool UseXmlTagsInHelp;
    /// <summary>
    /// The help window currently open; MakeHelpForm replaces it, and the mouse-up handler brings it
    /// back to focus.
    /// </summary>
    private static EditWindow _helpForm;
    private static object _helpFormSync = new object();

    /// <summary>
    /// Optional per-key window titles, checked first when the help window title is chosen.
    /// </summary>
    private static readonly Classifier _helpFormTitles = Classifier.Load("HelpFormTitles", null);

    static HelpInvoker()
    {
      // Loads one file: every node matched by xpath becomes an entry, and a duplicate Id makes Add
      // throw, which fails the type initializer.
      var loadHelpRecources = new Action<string, string, Dictionary<string, Tuple<string, string, string, string>>>((file, xpath, dict) =>
      {
        var document = new XmlDocument();
        // With no resolver, external DTDs or entities referenced by the file are not fetched.
        document.XmlResolver = null;
        document.Load(file);
        var items = document.SelectNodes(xpath);
        if (items == null)
          throw new FileNotFoundException("Файл ресурсов подсказок не найден.", "Reference.xml");

        foreach (XmlNode node in items)
        {
          // Id is required, and a node without it throws here; Watermark and Title are optional
          // and stay null when absent. Text loses all trailing whitespace but only leading CR/LF,
          // so leading spaces or tabs on the first line are kept.
          string key = node.Attributes["Id"].Value,
            watermark = node.Attributes["Watermark"] != null ? node.Attributes["Watermark"].Value : null,
            text = node.InnerText.TrimEnd().TrimStart("\r\n".ToCharArray()),
            title = node.Attributes["Title"] != null ? node.Attributes["Title"].Value.TrimIfNotNull() : null;

          // Item1 is the last xpath step, e.g. "/Reference/PageItem" gives "PageItem", which later
          // serves as the tag name in the XML view.
          dict.Add(key, Tuple.Create(xpath.Substring(xpath.LastIndexOf("/") + 1), text, watermark, title));
        }
      });

      loadHelpRecources(Path.Combine(_curDir, "Properties/Reference.xml"), "/Reference/Item", _references);
      loadHelpRecources(Path.Combine(_curDir, "Properties/PageReference.xml"), "/Reference/PageItem", _pageReferences);

      var appSettings = new AppSettingsReader();
      // The setting must exist and convert to bool; otherwise GetValue throws and the type
      // initializer fails.
      UseXmlTagsInHelp = (bool)appSettings.GetValue("UseXmlTagsInHelp", typeof(bool));
    }

    private static void MakeHelpForm(UIElement content, string title, Window owner)
    {
      // Serializes the replacement of _helpForm between callers.
      lock (_helpFormSync)
      {
        // Row 0 spans both columns for the help content; row 1 puts the OK button in the
        // auto-sized right column.
        var grid = new Grid
        {
          ColumnDefinitions = {new ColumnDefinition(), new ColumnDefinition {Width = new GridLength(0, GridUnitType.Auto)}},
          RowDefinitions = { new RowDefinition(), new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) } },
          Margin = new Thickness(20)
        };

        var btn = new Button
        {
          Content = "ОК",
          IsDefault = true,
          ContentStringFormat = "     {0}     ",
          Margin = new Thickness(0, 10, 0, 0),
        };
        grid.Children.Add(btn);
        Grid.SetColumn(btn, 1);
        Grid.SetRow(btn, 1);

        grid.Children.Add(content);
        Grid.SetColumnSpan(content, 2);

        var oldForm = _helpForm;
        // Width is capped at half the main window so long text wraps; the font size follows the
        // owner, or the application-wide FontSize property when there is no owner.
        _helpForm = new EditWindow(null)
        {
          FontSize = owner != null ? owner.FontSize : (double)Application.Current.Properties["FontSize"],
          MaxWidth = MainWindow.Instance.ActualWidth /2,
          MaxHeight = MainWindow.Instance.ActualHeight,
          Title = title,
          Content = grid,
          WindowStartupLocation = WindowStartupLocation.CenterScreen,
          SizeToContent = SizeToContent.WidthAndHeight,
          ResizeMode = ResizeMode.CanResize,
          Owner = owner,
        };
        // A replaced window passes its position to the new one, so repeated clicks keep the help
        // in the same place.
        if (oldForm != null)
        {
          // Working area of the monitor holding the old window's top-left corner, used to keep the
          // new window fully on that screen.
          var screenSize = System.Windows.Forms.Screen.FromPoint(
            new System.Drawing.Point((int)oldForm.Left, (int)oldForm.Top)).WorkingArea;
          var left = oldForm.Left;
          var top = oldForm.Top;
          // The clamping runs in Loaded because DesiredSize is only known after layout. Example:
          // with a working area 1920 wide starting at 0, an old Left of 1800 and a desired width
          // of 400, Left becomes 1520.
          _helpForm.Loaded += delegate
          {
            var desiredSize = _helpForm.DesiredSize;

            if (left < 0) left = 0;
            if (top < 0) top = 0;

            if (left + desiredSize.Width > screenSize.Left + screenSize.Width)
              left = screenSize.Left + screenSize.Width - desiredSize.Width;
            if (top + desiredSize.Height > screenSize.Top + screenSize.Height)
              top = screenSize.Top + screenSize.Height - desiredSize.Height;

            _helpForm.WindowStartupLocation = WindowStartupLocation.Manual;
            _helpForm.Left = left;
            _helpForm.Top = top;
          };
        }

        // As the cancel button it also answers Esc; the window is hidden, not closed, so _helpForm
        // still refers to it.
        btn.IsCancel = true;
        btn.Click += delegate(object sender, RoutedEventArgs eventArgs)
        {
          _helpForm.Visibility = Visibility.Hidden;
        };

        // The new window is shown before the old one is closed, so a help window stays on screen
        // during the swap.
        _helpForm.Show();

        if (oldForm != null)
          oldForm.Close();
        // Focus is queued on the dispatcher so that it runs after Show and the old window's close
        // have been processed.
        _helpForm.Dispatcher.BeginInvoke(new Action(() =>
        {
          _helpForm.Focus();
        }));
      }
    }

    /// <summary>
    /// Setting this key looks it up in page help; a null or unknown key leaves the element
    /// untouched.
    /// </summary>
    public static readonly DependencyProperty PageHelpKeyProperty =
     DependencyProperty.RegisterAttached("PageHelpKey", typeof(string), typeof(HelpInvoker),
                                         new PropertyMetadata(delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
                                         {
                                           var key = (string)e.NewValue;

                                           Tuple<string, string, string, string> triple;
                                           if (key != null && _pageReferences.TryGetValue(key, out triple))
                                             if (triple != null)
                                               MakeHelpKey(key, (FrameworkElement)o, triple);
                                         }));

    /// <summary>
    /// Same as PageHelpKey, but reads element help from _references.
    /// </summary>
    public static readonly DependencyProperty HelpKeyProperty =
     DependencyProperty.RegisterAttached("HelpKey", typeof(string), typeof(HelpInvoker),
                                         new PropertyMetadata(delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
                                         {
                                           var key = (string)e.NewValue;

                                           Tuple<string, string, string, string> triple;
                                           if (key != null && _references.TryGetValue(key, out triple))
                                            if (triple != null)
                                               MakeHelpKey(key, (FrameworkElement)o, triple);
                                         }));

    /// <summary>
    /// Создает <see cref="Image"/> с подсказкой, вызываемой по ключу (для страницы).
    /// </summary>
    public static readonly DependencyProperty CreatePageHelpByKeyProperty =
      DependencyProperty.RegisterAttached("CreatePageHelpByKey", typeof(object), typeof(HelpInvoker), new PropertyMetadata((o, a)
      =>
      {
        // A null value does nothing; a non-null value must be a string key and the target a
        // ContentControl, or the casts throw.
        if (a.NewValue == null)
          return;
        
        var element = (ContentControl)o;
        CreateHelpToolTip((string)a.NewValue, element, true);
      }));

    /// <summary>
    /// Создает <see cref="Image"/> с подсказкой, вызываемой по ключу (не для страницы).
    /// </summary>
    public static readonly DependencyProperty CreateHelpByKeyProperty =
      DependencyProperty.RegisterAttached("CreateHelpByKey", typeof(object), typeof(HelpInvoker), new PropertyMetadata((o, a)
      =>
      {
        if (a.NewValue == null)
          return;

        var element = (ContentControl)o;
        CreateHelpToolTip((string)a.NewValue, element);
      }));

    /// <summary>
    /// Wires one element to one help entry. The tooltip is made only when the entry has text, and
    /// it stays open for 12000 ms.
    /// </summary>
    private static void MakeHelpKey(string key, FrameworkElement fe, Tuple<string, string, string, string> triple)
    {
      if (!string.IsNullOrEmpty(triple.Item2))
      {
        var toolTipGrid = new Grid();
        toolTipGrid.Children.Add(MakeScrollViewer(key, triple));
        fe.ToolTip = toolTipGrid;
        ToolTipService.SetShowDuration(fe, 12000);
      }

      // Tag carries the key and entry to FeOnMouseLeftButtonDown, which casts them back;
      // overwriting Tag elsewhere breaks that cast.
      fe.Tag = new KeyValuePair<string, Tuple<string, string, string, string>>(key, triple);

      // Removing each handler before adding it keeps a single subscription when the key is set
      // again on the same element.
      fe.MouseLeftButtonDown -= FeOnMouseLeftButtonDown;
      fe.MouseLeftButtonDown += FeOnMouseLeftButtonDown;

      fe.PreviewMouseLeftButtonUp -= FeOnPreviewMouseLeftButtonUp;
      fe.PreviewMouseLeftButtonUp += FeOnPreviewMouseLeftButtonUp;

    }

    /// <summary>
    /// Marking the release handled keeps it from the element's own mouse-up handling, and the help
    /// window opened on press gets focus back.
    /// </summary>
    private static void FeOnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
    {
      mouseButtonEventArgs.Handled = true;
      if (_helpForm != null)
        _helpForm.Focus();
    }

    private static void FeOnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
    {
      var fe = (FrameworkElement)sender;

      // Walks up the visual tree to the containing Window, which owns the help window; if none is
      // found, the main window is used.
      var owner = fe;
      while (owner != null && !(owner is Window))
        owner = (FrameworkElement)VisualTreeHelper.GetParent(owner);

      var pair = (KeyValuePair<string, Tuple<string, string, string, string>>)fe.Tag;
      var key = pair.Key;
      var triple = pair.Value;

      // Entries without text open only while Left Ctrl is held, which shows an empty or XML view
      // of the entry.
      if (string.IsNullOrEmpty(triple.Item2) &&
        !Keyboard.IsKeyDown(Key.LeftCtrl))
        return;

      var scrollViewer = MakeScrollViewer(key, triple, true);

      string title = null;
      // The title comes first from a classifier item whose Id matches the key ignoring case, then
      // from the entry's Title, then from the key itself. More than one matching Id makes
      // SingleOrDefault throw.
      if (_helpFormTitles.Items != null)
      {
        var item = _helpFormTitles.Items.SingleOrDefault(a => a.Id.ToLower() == key.ToLower());
        if (item != null)
          title = item.Value;
      }

      if (string.IsNullOrEmpty(title))
      {
        title = triple.Item4;
        if (string.IsNullOrEmpty(title))
        {
          // Derives a title from the key: from the second character on, each capital becomes
          // lowercase with a space before it, and a space is added after each colon. Example:
          // "SomeKey:Name" becomes "Some key: name".
          title = key;
          for (int i = 1; i < title.Length; i++)
          {
            if (title[i] == ':')
            {
              // ++i moves onto the inserted space; the loop's own i++ then moves past it to the
              // next original character.
              title = title.Insert(++i, " ");
              continue;
            }
            if (!char.IsUpper(title[i]))
              continue;

            var c = char.ToLower(title[i]);
            title = title.Remove(i, 1);
            title = title.Insert(i, c.ToString());
            // The space goes in at i and pushes the lowered letter to i+1; the next pass checks
            // that letter, which is no longer upper case.
            title = title.Insert(i, " ");
          }
        }
      }

      MakeHelpForm(scrollViewer, title, owner as Window ?? MainWindow.Instance);
    }

    /// <summary>
    /// selectable builds the click view, a read-only TextBox so the text can be copied; otherwise
    /// it builds a wrapping TextBlock capped at 600 wide for the tooltip.
    /// </summary>
    private static ScrollViewer MakeScrollViewer(string key, Tuple<string, string, string, string> triple, bool selectable = false)
    {
      // With UseXmlTagsInHelp on and Left Ctrl held, the text shows the entry in source form, e.g.
      // <Item Id="key" Watermark="w">text</Item>; a null watermark formats as empty.
      return new ScrollViewer
      {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                     Content = selectable
                               ? new TextBox
                                 {
                                   Text = UseXmlTagsInHelp && Keyboard.IsKeyDown(Key.LeftCtrl)
                                     ? string.Format("<{0} Id=\"{1}\" Watermark=\"{3}\">{2}</{0}>", 
                                        // tag
                                        triple.Item1, 
                                        // key
                                        key, 
                                        // item2
                                        triple.Item2,
                                        // item 3
                                        triple.Item3)
                                     : triple.Item2,
                                   TextWrapping = TextWrapping.Wrap,
                                   IsReadOnly = true
                                 }
                               : (UIElement) new TextBlock
                               {
                                 Text = triple.Item2,
                                 TextWrapping = TextWrapping.Wrap
                               },
                     MaxWidth = selectable? double.PositiveInfinity : 600
                   };
    }

    public static string GetPageHelpKey(DependencyObject obj)
    {
      return (string) obj.GetValue(PageHelpKeyProperty);
    }

    public static void SetPageHelpKey(DependencyObject obj, string value)
    {
      obj.SetValue(PageHelpKeyProperty, value);
    }

    public static string GetHelpKey(DependencyObject obj)
    {
      return (string)obj.GetValue(HelpKeyProperty);
    }

    public static void SetHelpKey(DependencyObject obj, string value)
    {
      obj.SetValue(HelpKeyProperty, value);
    }


    /// <summary>
    /// Styles the given control, or a new one, as a help icon and sets its key, which runs the
    /// property callback and MakeHelpKey. Returns the control only when a tooltip was attached,
    /// that is, when the key was found with non-empty text. Otherwise it returns null, though a
    /// passed-in control stays styled.
    /// </summary>
    public static ContentControl CreateHelpToolTip(string key, ContentControl control = null, bool pageHelp = false)
    {
      if (control != null)
      {
        control.Template = HelpImageControlTemplate;
        control.Margin = new Thickness(4);
        control.Cursor = Cursors.Hand;
        control.Focusable = false;
      }
      else
        control = new ContentControl(){ Template = HelpImageControlTemplate, Margin = new Thickness(4), Cursor = Cursors.Hand, Focusable = false};

      (pageHelp ? (Action<DependencyObject, string>)SetPageHelpKey : SetHelpKey)(control, key);

      return control.ToolTip != null ? control : null;
    }

    public static object GetCreatePageHelpByKey(ContentControl element)
    {
      return element.GetValue(CreatePageHelpByKeyProperty);
    }

    public static void SetCreatePageHelpByKey(ContentControl element, object value)
    {
      element.SetValue(CreatePageHelpByKeyProperty, value);
    }

    public static object GetCreateHelpByKey(ContentControl element)
    {
      return element.GetValue(CreateHelpByKeyProperty);
    }

    public static void SetCreateHelpByKey(ContentControl element, object value)
    {
      element.SetValue(CreateHelpByKeyProperty, value);
    }

    /// <summary>
    /// Возвращает Watermark для элемента Reference
    /// </summary>
    public static string GetWatermark(string key)
    {
      Tuple<string, string, string, string> result;
      // Page help wins when a key is in both files. An unknown key gives an empty string, while a
      // known key with no Watermark attribute gives null.
      if (!_pageReferences.TryGetValue(key, out result) &&
          !_references.TryGetValue(key, out result))
        return string.Empty;

      return result.Item3;
    }
  }
}
