/*
 * Code-behind for a page whose own logic is limited to building its XAML content and logging a
 * debug message from its Page_Loaded handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace БК.Страницы
    {
    public partial class НачальнаяСтраница : Page
        {
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        public НачальнаяСтраница()
            {
            this.InitializeComponent();
            }

        private void Page_Loaded(Object sender, RoutedEventArgs e)
            {
            Logger.Debug("Page_Loaded");
            }
        }
    }
