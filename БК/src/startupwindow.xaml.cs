/*
 * Shows a startup dialog that records the user's choice in Command and closes by setting
 * DialogResult to true. The caller then reads Command, and for a recent file it also reads the
 * path left in Tag. On load, the dialog fills the recent-files list from saved settings. It keeps
 * at most eight paths that still exist on disk, each paired with its file name and last write
 * time. It hides the panel when the setting is null or empty.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace БК
{
    /// <summary>
    /// Логика взаимодействия для StartupWindow.xaml
    /// </summary>
    public partial class StartupWindow : System.ObjectModel.DataProcessing.UI.Window
    {
        internal StartupWindowCommand Command { get; set; }

        public StartupWindow()
        {

            InitializeComponent();

            New.Click += (_, __) =>
            {
                Command = StartupWindowCommand.New;

                DialogResult = true;
            };

            Open.Click += (_, __) =>
            {
                Command = StartupWindowCommand.Open;

                DialogResult = true;
            };
        }
		
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
		
            StringCollection recentFiles = БК.Properties.Settings.Default.ПоследниеФайлы;
			
            if ((recentFiles != null) && (recentFiles.Count > 0))
            {
                PART_RecentFilesPanel.Visibility = Visibility.Visible;
                // Filtering comes before Take. A list whose first entries were deleted still shows
                // up to eight existing files. Being lazy, File.Exists runs when the list control
                // enumerates the query.
                PART_RecentFiles.ItemsSource = recentFiles
                    .Cast<String>()
                    .Where(File.Exists)
                    .Select(i => System.ObjectModel.DataProcessing.Tuple.Create(i, Path.GetFileName(i), File.GetLastWriteTime(i)))
                    .Take(8);
            }
            else
            {
                PART_RecentFilesPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {

            if (sender is System.Windows.Documents.Hyperlink)
            {

                object tag = ((System.Windows.Documents.Hyperlink)sender).Tag;


                if (tag is string)
                {

                    // Only string tags are accepted. The path is copied into the window's own Tag
                    // so the caller can read it after the dialog has closed.
                    Tag = tag;

                    Command = StartupWindowCommand.OpenRecent;

                    DialogResult = true;
                }
            }
        }
    }
}
