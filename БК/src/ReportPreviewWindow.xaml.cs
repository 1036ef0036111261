/*
 * Shows a report preview. The XML passed in is loaded into the dc control when the window loads,
 * the paging commands keep CurrentPageNumber between 1 and dc.TotalPagesInSelectedDeclaration, and
 * the scale combo box sets dc.Scale. The Print command prints either to the saved printer or
 * through a dialog. If the dialog picks a different printer, the choice is saved to settings and
 * to the shared PrintState and the window closes, so a window later loaded with that PrintState
 * prints through it at once. CurrentChapterNumber reports the part that was shown when the window
 * was closed with Escape or CloseCommand.
 */
namespace БК
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml;
    using System.Printing;
    using Shared.Command;

    /// <summary>
    /// Interaction logic for ReportPreviewWindow.xaml
    /// </summary>
    public partial class ReportPreviewWindow : Window
    {
        /// <summary>
        /// Kept until Loaded, where its InnerXml is passed to dc.LoadFromXml.
        /// </summary>
        private XmlDocument _xml;
        private int _selectedDeclaration;
        /// <summary>
        /// The keys are the combo box values. Positive keys are zoom factors, while -2 (page width)
        /// and -3 (whole page) are markers that cbScale_SelectionChanged turns into a computed
        /// scale.
        /// </summary>
        private readonly Dictionary<double, string> _scales = new Dictionary<double, string>
            {
                { 1.5, "150 %" },
                { 1.25, "125 %" },
                { 1, "100 %" },
                { -2, "По ширине страницы" },
                { -3, "Целая страница" }
            };
        /// <summary>
        /// Passed in by the caller and changed here. Print stores the chosen queue, ticket and
        /// NeedRestart in it, and ReportPreviewWindow_Loaded reads them back.
        /// </summary>
        private PrintState _printState;

        public ReportPreviewWindow(PrintState printState, XmlDocument xml, int selectedDeclaration, bool allowPrint)
        {
            try
            {
                InitializeComponent();
                // Stays -1 unless the window is closed through Close(object).
                CurrentChapterNumber = -1;

                _xml = xml;
                _selectedDeclaration = selectedDeclaration;
                Loaded += ReportPreviewWindow_Loaded;

                CurrentPageNumber = 1;
                AllowPrint = allowPrint;
                // Selects the 100 % entry by its double key; an int 1 would not match the double
                // dictionary key.
                cbScale.SelectedValue = 1.0;
                _printState = printState;
            }
            catch (Exception ex)
            {
                // Rewraps any failure with the same message, keeping the original as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Bound page index, 1-based. The Move* commands only change it inside
        /// 1..dc.TotalPagesInSelectedDeclaration.
        /// </summary>
        public static DependencyProperty CurrentPageNumberProperty =
            DependencyProperty.Register("CurrentPageNumber", typeof(int), typeof(ReportPreviewWindow));

        public int CurrentPageNumber
        {

            get
            {
                return (int)GetValue(CurrentPageNumberProperty);
            }
            set
            {
                SetValue(CurrentPageNumberProperty, value);
            }
        }
        public Dictionary<double, string> Scales
        {
            get
            {
                return _scales;
            }
        }

        public static DependencyProperty AllowPrintProperty =
            DependencyProperty.Register("AllowPrint", typeof(bool), typeof(ReportPreviewWindow));
        public bool AllowPrint
        {
            get
            {
                return (bool)GetValue(AllowPrintProperty);
            }
            set
            {
                SetValue(AllowPrintProperty, value);
            }
        }

        /// <summary>
        /// The part number of dc.CurrentPage when the window was closed by Escape or CloseCommand.
        /// Closing through the printer-change path in Print leaves it at -1.
        /// </summary>
        public int CurrentChapterNumber
        {
            get;
            private set;
        }

        void ReportPreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The brushes and the address flag come from user settings and are applied before
                // the XML is loaded and the declaration is selected.
                dc.SignBrush = Properties.Settings.Default.SignBrush;
                dc.PageNumberBrush = Properties.Settings.Default.PageNumberBrush;
                dc.Ean13DigitsBrush = Properties.Settings.Default.Ean13DigitsBrush;
                dc.BoxBrush = Properties.Settings.Default.BoxBrush;
                dc.PrintAddress = Properties.Settings.Default.ПечатьДопРеквизитов;
                dc.LoadFromXml(_xml.InnerXml);
                dc.SelectedDeclarationIndex = _selectedDeclaration;
                // Appends the person's full name and the reporting period to the title, with both
                // dates in dd.MM.yyyy format.
                Title += string.Format(" ({0}, {1}-{2})", dc.ReportData.Talker.Name.FullName, dc.ReportData.ReportingPeriod.Begin.ToString("dd.MM.yyyy"), dc.ReportData.ReportingPeriod.End.ToString("dd.MM.yyyy"));
                // The tooltip shows the printer name saved in settings.
                btnPrint.ToolTip = string.Format(Properties.Resources.ПечатьСправкиНаПринтере, Properties.Settings.Default.ПринтерИмя);

                // The XAML bindings for Scales, the commands, CurrentPageNumber and AllowPrint
                // resolve against the window itself.
                DataContext = this;
                //Заново инициализировать окно печати в стиле "XPS Document Writer".
                //Нужно если залогиниться в online и обратно в offline
                if (_printState.NeedRestart)
                {
                    // The flag is cleared before printing, so later windows opened with the same
                    // PrintState do not print again. Print(0) then uses the queue and ticket that
                    // an earlier window stored in _printState.
                    _printState.NeedRestart = false;
                    Print(0);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        private DelegateCommand _moveToFirstPageCommand;
        public DelegateCommand MoveToFirstPageCommand
        {
            get
            {
                // Commands are created on first access and then reused. First and previous share
                // CanMoveToPreviousPage, and next and last share CanMoveToNextPage.
                return _moveToFirstPageCommand ?? (_moveToFirstPageCommand = new DelegateCommand(
                                                         MoveToFirstPage,
                                                         CanMoveToPreviousPage));
            }
        }

        private DelegateCommand _moveToPreviousPageCommand;
        public DelegateCommand MoveToPreviousPageCommand
        {
            get
            {
                return _moveToPreviousPageCommand ?? (_moveToPreviousPageCommand = new DelegateCommand(
                                                         MoveToPreviousPage,
                                                         CanMoveToPreviousPage));
            }
        }

        private DelegateCommand _moveToNextPageCommand;
        public DelegateCommand MoveToNextPageCommand
        {
            get
            {
                return _moveToNextPageCommand ?? (_moveToNextPageCommand = new DelegateCommand(
                                                         MoveToNextPage,
                                                         CanMoveToNextPage));
            }
        }

        private DelegateCommand _moveToLastPageCommand;
        public DelegateCommand MoveToLastPageCommand
        {
            get
            {
                return _moveToLastPageCommand ?? (_moveToLastPageCommand = new DelegateCommand(
                                                         MoveToLastPage,
                                                         CanMoveToNextPage));
            }
        }

        private DelegateCommand _printCommand;
        public DelegateCommand PrintCommand
        {
            get
            {
                return _printCommand ?? (_printCommand = new DelegateCommand(
                                                         Print,
                                                         CanPrint));
            }
        }

        private DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand
        {
            get
            {
                // Bound to Close(object), so the chapter number is recorded before the window
                // closes.
                return _closeCommand ?? (_closeCommand = new DelegateCommand(
                                                         Close));
            }
        }
        private void Close(object obj)
        {
            CurrentChapterNumber = dc.CurrentPage.PartNumber;
            Close();
        }
        /// <summary>
        /// Ties the print command's enabled state to AllowPrint.
        /// </summary>
        private bool CanPrint(object arg)
        {
            return AllowPrint;
        }
        /// <param name="parameter">0 - печать на принтере по умолчанию, 1 - печать с диалогом</param>
        private void Print(object parameter)
        {
            // A parameter of 0 or "0" prints to the saved printer. Convert.ToInt32(null) is 0, so
            // a null parameter does the same, and any other number shows the dialog.
            bool defaultPrint = Convert.ToInt32(parameter) == 0;

            if (defaultPrint)
            {
                try
                {
                    PrintQueue selectedPrintQueue;
                    PrintTicket printTicket;
                    PrintServer printServer = null;
                    // A queue and ticket stored in _printState are reused only when both are set.
                    // Otherwise the queue is looked up by the settings' printer name, on the local
                    // print server when no server name is saved.
                    if (_printState.Queue != null && _printState.Ticket != null)
                    {
                        selectedPrintQueue = _printState.Queue;
                        printTicket = _printState.Ticket;
                    }
                    else
                    {
                        printServer = string.IsNullOrEmpty(Properties.Settings.Default.ПринтерСервер) ? new LocalPrintServer() : new PrintServer(Properties.Settings.Default.ПринтерСервер);
                        selectedPrintQueue = printServer.GetPrintQueue(Properties.Settings.Default.ПринтерИмя);
                        printTicket = selectedPrintQueue.DefaultPrintTicket;
                    }
                    dc.Print(selectedPrintQueue, printTicket);
                    // Only the server and queue opened in this call are disposed; the ones held by
                    // _printState stay open for reuse.
                    if (printServer != null)
                    {
                        selectedPrintQueue.Dispose();
                        printServer.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Print errors are shown to the user and not rethrown.
                    MessageBox.Show(ex.Message, "Печать", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                var printDialog = new PrintDialog();
                // If the dialog is cancelled, nothing is printed and nothing is saved.
                if (printDialog.ShowDialog() == true)
                {
                    //сохранить новый принтер по умолчанию с параметрами печати по умолчанию
                    if (printDialog.PrintQueue.HostingPrintServer.Name != Properties.Settings.Default.ПринтерСервер ||
                        printDialog.PrintQueue.FullName != Properties.Settings.Default.ПринтерИмя)
                    {
                        // The server and queue names are saved so the default-print path and the
                        // button tooltip use them from now on.
                        Properties.Settings.Default.ПринтерСервер = printDialog.PrintQueue.HostingPrintServer.Name;
                        Properties.Settings.Default.ПринтерИмя = printDialog.PrintQueue.FullName;
                        Properties.Settings.Default.Save();
                        _printState.NeedRestart = true;
                        _printState.Queue = printDialog.PrintQueue;
                        _printState.Ticket = printDialog.PrintTicket;
                        // Closes without printing; the job runs when a window loaded with this
                        // PrintState reaches ReportPreviewWindow_Loaded.
                        Close();
                        return;
                    }
                    // The same printer was chosen again, so the job prints directly with the
                    // dialog's ticket.
                    dc.Print(printDialog.PrintQueue, printDialog.PrintTicket);
                }
            }
        }

        private void MoveToLastPage(object obj)
        {
            CurrentPageNumber = dc.TotalPagesInSelectedDeclaration;
        }
        private bool CanMoveToNextPage(object arg)
        {
            // With 3 pages, page 2 returns true and page 3 returns false, which disables both next
            // and last.
            return CurrentPageNumber < dc.TotalPagesInSelectedDeclaration;
        }
        private void MoveToNextPage(object obj)
        {
            CurrentPageNumber += 1;
        }

        private bool CanMoveToPreviousPage(object parameter)
        {
            // Page 1 disables both previous and first.
            return CurrentPageNumber > 1;
        }
        private void MoveToPreviousPage(object parameter)
        {
            CurrentPageNumber -= 1;
        }

        private void MoveToFirstPage(object parameter)
        {
            CurrentPageNumber = 1;
        }

        private void cbScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as while the list is being filled, leaves the scale
            // unchanged.
            if (cbScale.SelectedValue == null)
            {
                return;
            }
            if ((double)cbScale.SelectedValue != -2 && (double)cbScale.SelectedValue != -3)
            {
                dc.Scale = (double)cbScale.SelectedValue;
            }
            if ((double)cbScale.SelectedValue == -2)
            {
                // For page width: width = 1920 screen - 17 scrollbar - 10 = 1893. For an 800-wide
                // page the height is 1893 * PageHeight / 800, so the scale is 1893 / 800 ≈ 2.37,
                // which reduces to width / PageWidth.
                double width = SystemParameters.FullPrimaryScreenWidth - SystemParameters.ScrollWidth -  10;
                double height = width * (dc.PageHeight/dc.PageWidth);
                dc.Scale = height / dc.PageHeight;
            }
            if ((double)cbScale.SelectedValue == -3)
            {
                // For a whole page: (FullPrimaryScreenHeight - 50) / PageHeight. For example,
                // (1080 - 50) / 1123 ≈ 0.92.
                dc.Scale = (SystemParameters.FullPrimaryScreenHeight - 50) / dc.PageHeight;
            }

        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            
            // The notice about blocked printing is shown only once the window has loaded.
            if (!IsLoaded)
            {
                return;
            }

            if (!AllowPrint)
            {
                MessageBox.Show("Печать справки невозможна!\nПодтвердите полноту и достоверность данных (в конце раздела \"Приложение\").",
                                "Справки БК", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Escape)
            {
                // Uses Close(object), so Escape records CurrentChapterNumber just as CloseCommand
                // does.
                Close(null);
            }
            // The modifiers must equal Control exactly, so Ctrl+Shift+P does not open this dialog.
            if (e.Key == Key.P && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                var printDialog = new PrintDialog { UserPageRangeEnabled = true };
                if (printDialog.ShowDialog() == true)
                {
                    // Only the AllPages and UserPages selections print; any other selection
                    // returned by the dialog prints nothing.
                    if (printDialog.PageRangeSelection == PageRangeSelection.AllPages)
                    {
                        dc.PrintAll(printDialog.PrintQueue, printDialog.PrintTicket);
                    }
                    if (printDialog.PageRangeSelection == PageRangeSelection.UserPages)
                    {
                        dc.Print(printDialog.PrintQueue, printDialog.PageRange, printDialog.PrintTicket);
                    }
                }
            }
        }
    }
}
