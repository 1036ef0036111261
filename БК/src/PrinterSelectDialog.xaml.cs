/*
 * Dialog for choosing a print server and a printer on it. Typing a server name only marks the list
 * as stale. When the box loses focus, the trimmed name goes through ServerName, which clears the
 * printer and reloads the list from that server, or from the local server when the name is empty.
 * Choosing a printer updates PrinterName, and Select closes the dialog with a true result.
 */
using System.Printing;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace БК
{
  /// <summary>
  /// Логика взаимодействия для PrinterSelectDialog.xaml
  /// </summary>
  public partial class PrinterSelectDialog : Window
  {
    /// <summary>
    /// Set by typing and cleared by each reload, so leaving the box without changes does not query
    /// the server again.
    /// </summary>
    private bool _newServerNeedsRefresh = false;
    /// <summary>
    /// Nesting count for the wait cursor; only the outermost Begin/End pair changes the cursor.
    /// </summary>
    private int refc = 0;
    private string _serverName;
    private string _printerName;

    public PrinterSelectDialog()
    {
      InitializeComponent();
    }

    private void BoxServer_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      _newServerNeedsRefresh = true;
    }

    private void BoxServer_OnLostFocus(object sender, RoutedEventArgs e)
    {
      if (!_newServerNeedsRefresh)
        return;
      ServerName = boxServer.Text.Trim();
    }

    private PrintServer GetPrintServer()
    {
      return string.IsNullOrEmpty(ServerName) ? new LocalPrintServer() : new PrintServer(ServerName);
    }

    private void RefreshPrintersList()
    {
      try
      {
        BeginWaitCursor();
        // Cleared after ServerName has written the trimmed text back into the box, since that
        // write can raise TextChanged and set the flag again.
        _newServerNeedsRefresh = false;
        boxPrinters.Items.Clear();
        boxPrinters.IsEnabled = false;
        PrintServer server = null;
        try
        {
          server = GetPrintServer();
        }
        catch (PrintServerException e)
        {
          // An unreachable or invalid server shows its message and leaves the list empty and
          // disabled; finally still restores the cursor.
          MessageBox.Show(e.Message);
          return;
        }
        using (server)
        using (var printQueues = server.GetPrintQueues())
        {
          // Each queue is disposed right after its FullName is read; the server and the collection
          // are disposed when the block ends.
          foreach (var printQueue in printQueues)
            using (printQueue)
              boxPrinters.Items.Add(printQueue.FullName);
        }
        boxPrinters.IsEnabled = true;
      }
      finally
      {
        EndWaitCursor();
      }
    }

    private void BeginWaitCursor()
    {
      if (refc == 0)
        Mouse.OverrideCursor = Cursors.Wait;
      refc++;
    }

    private void EndWaitCursor()
    {
      refc--;
      // Clamps at zero so an unmatched End cannot leave the count negative.
      refc = System.Math.Max(refc, 0);
      if (refc == 0)
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void BoxPrinters_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (boxPrinters.SelectedValue != null)
        PrinterName = boxPrinters.SelectedValue.ToString();
    }

    //Свойства
    public string ServerName
    {
      get { return _serverName; }
      set
      {
        _serverName = value;
        boxServer.Text = _serverName;
        // A new server clears any earlier printer choice.
        PrinterName = null;
        RefreshPrintersList();
      }
    }
    public string PrinterName
    {
      get { return _printerName; }
      set
      {
        _printerName = value;
        // Unhooked while selecting so that the programmatic change does not re-enter PrinterName
        // through the selection handler.
        boxPrinters.SelectionChanged -= BoxPrinters_OnSelectionChanged;
        boxPrinters.SelectedValue = PrinterName;
        boxPrinters.SelectionChanged += BoxPrinters_OnSelectionChanged;
      }
    }

    private void BtnSelect_OnClick(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes a window shown with ShowDialog.
      DialogResult = true;
    }
  }

  public class PrintState
  {
    public bool NeedRestart; //дескрипторы печати в мемфрейме
    public PrintQueue Queue;
    public PrintTicket Ticket;
  }
}
