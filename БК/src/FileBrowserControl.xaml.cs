/*
 * Pairs a text box with a browse button. The button opens a Windows Forms OpenFileDialog and
 * stores the chosen path in the FileName dependency property, which XAML can bind to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace БК
{
	/// <summary>
	/// Interaction logic for FileBrowserControl.xaml
	/// </summary>
	public partial class FileBrowserControl : System.Windows.Controls.UserControl
	{
		public FileBrowserControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Moves focus to the inner text box. This hides UIElement.Focus rather than overriding it,
		/// so calls made through a UIElement reference do not reach it.
		/// </summary>
		public void Focus()
		{
			TextBoxCtrl.Focus();
		}

		public static readonly DependencyProperty FileNameProperty =
			DependencyProperty.Register("FileName", typeof (string), typeof (FileBrowserControl), new PropertyMetadata(null));

		public static readonly DependencyProperty HelpKeyProperty =
			DependencyProperty.Register("HelpKey", typeof (object), typeof (FileBrowserControl), new PropertyMetadata(null));

		public string FileName
		{
			get { return (string) GetValue(FileNameProperty); }
			set { SetValue(FileNameProperty, value); }
		}

		public object HelpKey
		{
			get { return GetValue(HelpKeyProperty); }
			set { SetValue(HelpKeyProperty, value); }
		}

		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog();

			// Cancel or an empty selection leaves the current FileName unchanged.
			if (dialog.ShowDialog() != DialogResult.OK || String.IsNullOrEmpty(dialog.FileName)) return;

			FileName = dialog.FileName;
		}
	}
}
