/*
 * Once the window has loaded, shows the help XPS document that sits next to the executing assembly
 * in the DocumentViewer.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Xps.Packaging;

namespace БК
{
	/// <summary>
	/// Interaction logic for HelpWindow.xaml
	/// </summary>
	public partial class HelpWindow : Window
	{
		public HelpWindow()
		{
			InitializeComponent();
			this.Loaded += (sender, args) =>
				{
					var assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					var helpFilePath = Path.Combine(assemblyDirectory, "Назначение Программы.xps");
					try
					{
						var doc = new XpsDocument(helpFilePath, FileAccess.Read);
						DocumentViewer.Document = doc.GetFixedDocumentSequence();
						// The document stays open while it is shown and is closed together with
						// the window.
						Closed += (o, a) => doc.Close();
					}
					catch (Exception)
					{
						// Any exception while opening or reading the file ends here with a message
						// naming the path.
						MessageBox.Show(string.Format("Файл помощи {0} не найден.", helpFilePath), "Ошибка");
					}
				};
		}
	}
}
