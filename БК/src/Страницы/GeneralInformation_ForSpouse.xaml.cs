/*
 * Code-behind for a WPF page that edits the spouse's data, held in a Справка object supplied as
 * the page's DataContext. When DataContext changes, the page subscribes to the new Справка and
 * sets the МестоРаботы or РодЗанятий radio button from IsHasJob. The radio clicks, the Фамилия box
 * and the address browser write back into the model or into AddressList. Ctrl+F10 on four input
 * controls is forwarded to the main window's close-package command, and F5 is swallowed. The Next
 * and Prev buttons navigate to other sections and pass a Справка as navigation state.
 */
using System;
using System.Text;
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
	public partial class GeneralInformation_ForSpouse: Page, IProvideCustomContentState
	{
		static readonly RoutedCommand ClosePackageCommand = new RoutedCommand();
		/// <summary>
		/// The binding is attached only to Имя, cmbSex, Отчество and Ввод_НазваниеОрганизации in
		/// the constructor, so Ctrl+F10 works only while focus is inside one of them.
		/// </summary>
		static readonly CommandBinding ClosePackageCommandBinding = new CommandBinding(ClosePackageCommand, OnExecuteClosePackage, OnCanExecuteClosePackage);

		public Раздел Раздел { get; private set;}

		static void OnCanExecuteClosePackage(object sender, CanExecuteRoutedEventArgs e)
		{
			// Both handlers defer to the main window's command with a non-cancelled
			// CancelEventArgs, so availability and behaviour match the main window's own
			// close-package action.
			e.CanExecute = MainWindow.Instance.ClosePackageCommand.CanExecute(new System.ComponentModel.CancelEventArgs(false));
		}
		static void OnExecuteClosePackage(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindow.Instance.ClosePackageCommand.Execute(new System.ComponentModel.CancelEventArgs(false));
		}
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			// Marking F5 handled in the preview pass keeps it from reaching the page's controls
			// and any F5 key gesture, such as the navigation Refresh command.
			if(e.Key == Key.F5)
			{
				e.Handled = true;
			}
		}

		static GeneralInformation_ForSpouse()
		{
			ClosePackageCommand.InputGestures.Add(new KeyGesture(Key.F10, ModifierKeys.Control));
		}

		public GeneralInformation_ForSpouse()
		{
			InitializeComponent();
			Имя.CommandBindings.Add(ClosePackageCommandBinding);
			cmbSex.CommandBindings.Add(ClosePackageCommandBinding);
			Отчество.CommandBindings.Add(ClosePackageCommandBinding);
			Ввод_НазваниеОрганизации.CommandBindings.Add(ClosePackageCommandBinding);
			PART_SpouseRegistration.Owner = MainWindow.Instance;

			МестоРаботы.Click += (sender, e) =>
			{
				if (Справка != null)
					Справка.ЛичныеДанные.МестоРаботы.IsHasJob = true;
			};
			РодЗанятий.Click += (sender, e) =>
			{
				if (Справка != null)
					Справка.ЛичныеДанные.МестоРаботы.IsHasJob = false;
			};
			// Both the model and the box get the converted text. Setting Text moves the caret, so
			// the saved index is put back and typing continues where it was.
			Фамилия.TextChanged += (sender, e) => 
			{
				if (Справка != null)
				{
					int caretIndex = Фамилия.CaretIndex;

					this.Справка.ЛичныеДанные.ДокументУдостоверяющийЛичность.Фамилия = Фамилия.Text.ToUpLetrString();
					Фамилия.Text = Фамилия.Text.ToUpLetrString();

					Фамилия.CaretIndex = caretIndex;
				}
			};
		}

		internal static T FindParent<T>(FrameworkElement e) where T: FrameworkElement
		{
			// The search starts at e's templated parent, so e itself is never returned; it yields
			// null when no ancestor in the TemplatedParent chain is a T.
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
		internal static T FindVisualParent<T>(FrameworkElement e) where T: FrameworkElement
		{
			// This walks the visual tree rather than the template chain, again excluding e, and
			// returns the nearest T ancestor or null.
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

		private void Page_SourceUpdated(object sender, DataTransferEventArgs e)
		{

		}

		CustomContentState IProvideCustomContentState.GetContentState()
		{
			// The journal entry keeps the DataContext and the Раздел tag (null when Tag is
			// something else) so they can be restored when the user goes back or forward.
			return new PageCustomContentState(DataContext, Tag as Раздел);
		}

		Справка Справка;

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (ReferenceEquals(e.Property, DataContextProperty))
			{
				Справка value = DataContext as Справка;
				// The old Справка is detached only when a different object arrives, and the new
				// one is attached only when it differs. Reassigning the same instance therefore
				// never subscribes twice, yet still re-syncs the radio buttons.
				if (!ReferenceEquals(value, Справка) && Справка != null)
				{
					Справка.PropertyChanged -= OnPropertyChanged;
				}
				if (value != null)
				{
					if (!ReferenceEquals(value, Справка))
					{
						value.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
					}
					RadioButton rb = value.ЛичныеДанные.МестоРаботы.IsHasJob ? МестоРаботы : РодЗанятий;
					rb.IsChecked = true;
				}
				// A DataContext that is not a Справка leaves the field null, which turns the click
				// and TextChanged handlers into no-ops.
				Справка = value;
			}
			else if (ReferenceEquals(e.Property, TagProperty))
			{
				// Tag values of any other type leave the previous Раздел in place.
				if (e.NewValue is Раздел)
					Раздел = (Раздел)e.NewValue;
			}
		}
		
		void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (ReferenceEquals(sender, Справка.ЛичныеДанные))
			{
			}
		}
		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			if (NavigationService != null)
			{
				Раздел раздел = Справка.FindSectionByUri(new Uri("/БК;component/Страницы/Доходы.xaml", UriKind.Relative));
				// Справка travels as navigation extra data, so the target page receives the same
				// object.
				NavigationService.Navigate(раздел.Uri, Справка);
			}
		}

		private void PrevButton_Click(object sender, RoutedEventArgs e)
		{
			if (NavigationService != null)
			{
				// Going back uses the applicant's Справка (СправкаЗаявителя) for both the section
				// lookup and the navigation state.
				Раздел раздел = Справка.СправкаЗаявителя.FindSectionByUri(new Uri("/БК;component/Страницы/ИнформацияОЗаявителе.xaml", UriKind.Relative));
				NavigationService.Navigate(раздел.Uri, Справка.СправкаЗаявителя);
			}
		}
		private void PART_JobGroup_Click(object sender, RoutedEventArgs e)
		{
			if (МестоРаботы.IsChecked == true)
			{
				Ввод_НазваниеОрганизации.Focus();
			}
		}
		private void PART_JobLineGroup_Click(object sender, RoutedEventArgs e)
		{
			if (РодЗанятий.IsChecked == true)
			{
				Ввод_РодДеятельности.Focus();
			}
		}
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			if (Справка != null)
			{
				Справка справка = Справка;
				if (справка != null)
				{
					RadioButton rb = справка.ЛичныеДанные.МестоРаботы.IsHasJob ? МестоРаботы : РодЗанятий;
					rb.IsChecked = true;
				}
			}
		}

		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			if (sender is DateTimePicker)
			{
				DateTimePicker dtp = (DateTimePicker)sender;
				//если дата 1 янв 0001
				if (dtp.Value == DateTime.MinValue)
				{
					//убрать
					dtp.Clear();
				}
			}
		}

		private void PART_SpouseRegistration_OnAddressChanged(object sender, CladrBrowser.ChangeAddressArgs e)
		{
			// The old address is removed before the new one is added; if both are the same, the
			// address ends up present once.
			AddressList.RemoveAddress(e.СтарыйАдрес, false);
			AddressList.AddAddressIfNotExists(e.НовыйАдрес);
		}

		private void cmbSex_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged can fire during InitializeComponent, before the later named fields
			// are assigned, so it waits until both boxes exist.
			if (Имя == null || Отчество == null)
				return;

			Имя.MatchFilter = Отчество.MatchFilter = getFilter();
		}

		private IFilter getFilter()
		{
			if (cmbSex == null)
				return null;
			// With no SelectedValuePath, SelectedValue is the selected ComboBoxItem itself. No
			// selection yields a null filter.
			ComboBoxItem item = cmbSex.SelectedValue as ComboBoxItem;
			if (item == null)
				return null;

			string sex = item.Content.ToString();

			// Empty item text gives a filter with no Пол; otherwise the text is converted to the
			// Пол enum.
			if (string.IsNullOrEmpty(sex))
				return new SexMcFilter();
			else
			{
				Пол value = (Пол)EnumConverter.Convert(sex, typeof(Пол), null);
				return new SexMcFilter(value);
			}
		}
	}
}
