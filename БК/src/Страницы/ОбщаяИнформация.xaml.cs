/*
 * Code-behind for a general-information page with almost no logic of its own. It blocks F5, and
 * through IProvideCustomContentState it hands the navigation journal the DataContext and the
 * Раздел tag. It also carries the same template-chain and visual-tree ancestor search helpers as
 * the spouse page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using System.ObjectModel.DataProcessing;
using System.ObjectModel.DataProcessing.UI;
using System.Windows.Input;
using System.Windows.Media;

namespace БК.Страницы
{
	public partial class ОбщаяИнформация : Page, IProvideCustomContentState
	{
		public ОбщаяИнформация()
		{
			InitializeComponent();
		}
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			// Handling F5 in the preview pass stops it from reaching child controls or an F5
			// gesture such as the navigation Refresh command.
			if (e.Key == Key.F5)
			{
				e.Handled = true;
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		internal static T FindParent<T>(FrameworkElement e) where T: FrameworkElement
		{
			// The search begins above e and returns the first ancestor of type T along
			// TemplatedParent links, or null.
			FrameworkElement parent = e.TemplatedParent as FrameworkElement;
			while (parent != null)
			{
				T tParent = parent as T;
				if (tParent != null)
				{
					return tParent;
				}
				parent = parent.TemplatedParent as FrameworkElement;
			}
			return null;
		}
		internal static T FindVisualParent<T>(FrameworkElement e)
			where T: FrameworkElement
		{
			// The search walks VisualTreeHelper parents from e upward, excluding e, until a T is
			// found or the root is passed.
			DependencyObject parent = VisualTreeHelper.GetParent(e);
			while (parent != null)
			{
				T tParent = parent as T;
				if (tParent != null)
				{
					return tParent;
				}
				parent = VisualTreeHelper.GetParent(parent);
			}
			return null;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void Page_SourceUpdated(object sender, DataTransferEventArgs e)
		{
		}

		CustomContentState IProvideCustomContentState.GetContentState()
		{
			// A Tag that is not a Раздел is stored as null.
			return new PageCustomContentState(DataContext, Tag as Раздел);
		}

		private static System.ObjectModel.DataProcessing.Lazy<Classifier> NamesClassifier = new System.ObjectModel.DataProcessing.Lazy<Classifier>(() => Classifier.Load("C50", null));
	}
}
