/*
 * Window that pages through the images of the Пакет set as its DataContext, moving through them by
 * changing that object's ОбразТекущийИндекс with four lazily created commands.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using Shared.Command;


namespace БК
{
  /// <summary>
  /// Interaction logic for ImageViewer.xaml
  /// </summary>
  public partial class ImageViewer : Window
  {
    /// <summary>
    /// Shrinks the window to the primary screen's working area less 50 pixels when it is too large,
    /// then places it at the bottom-right of that area.
    /// </summary>
    public ImageViewer()
    {
      System.Drawing.Rectangle workingArea;
      InitializeComponent();
      workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
      
      if (workingArea.Height < Height)
        Height = workingArea.Height - 50;
      if (workingArea.Width < Width)
        Width = workingArea.Width - 50;
      Top = workingArea.Height - Height;
      Left = workingArea.Width - Width;

      // The DataContext must be a Пакет or null; any other type makes the cast throw.
      DataContextChanged += delegate
      {
        _пакет = (Пакет)this.DataContext;
      };
    }
    
    /// <summary>
    /// Set once the window has closed, so callers can tell it can no longer be shown.
    /// </summary>
    public bool IsClosed { get; private set; }
    
    private Пакет _пакет;
    private void Window_Closed(object sender, EventArgs e)
    {
      this.IsClosed = true;
    }

    public ICommand CmdFirstPage
    {
      get
      {
        // Each command is created on first access and cached. CanExecute keeps navigation disabled
        // while no Пакет is set or while the index is already at that end.
        return _cmdFirstPage ?? (_cmdFirstPage =
          new DelegateCommand(
            o => { _пакет.ОбразТекущийИндекс = 0; },
            o => _пакет != null && _пакет.ОбразТекущийИндекс > 0));
      }
    }

    private ICommand _cmdFirstPage;

    public ICommand CmdPrevPage
    {
      get
      {
        return _cmdPrevPage ?? (_cmdPrevPage =
          new DelegateCommand(
            o =>
            {
              if (_пакет.ОбразТекущийИндекс - 1 >= 0)
                _пакет.ОбразТекущийИндекс--;
            },
            o => _пакет != null && _пакет.ОбразТекущийИндекс > 0));
      }
    }

    private ICommand _cmdPrevPage;

    public ICommand CmdNextPage
    {
      get
      {
        return _cmdNextPage ?? (_cmdNextPage =
          new DelegateCommand(
            o =>
            {
              // Example: with three images at index 2, 2 < 3 - 1 is false, so Next is disabled and
              // the index stays at 2.
              if (_пакет.ОбразТекущийИндекс + 1 < _пакет.Образы.Count)
                _пакет.ОбразТекущийИндекс++;
            },
            o => _пакет != null && _пакет.ОбразТекущийИндекс < _пакет.Образы.Count - 1));
      }
    }

    private ICommand _cmdNextPage;

    public ICommand CmdLastPage
    {
      get
      {
        return _cmdLastPage ?? (_cmdLastPage =
          new DelegateCommand(
            o => { _пакет.ОбразТекущийИндекс = _пакет.Образы.Count - 1; },
            o => _пакет != null && _пакет.Образы != null && _пакет.ОбразТекущийИндекс < _пакет.Образы.Count - 1));
      }
    }

    private ICommand _cmdLastPage;
  }
}
