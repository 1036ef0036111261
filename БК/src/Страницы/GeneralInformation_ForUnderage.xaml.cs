/*
 * Code-behind for a WPF page that edits a Справка received as its DataContext and keeps it in the
 * Справка field. Each DataContext change rewires the Фамилия text handler and the model's
 * PropertyChanged subscription, then sets the identity-document and job radio buttons from the
 * model. Clicks on those radio buttons write back to the model, either by converting the identity
 * document or by toggling IsHasJob. Ctrl+F10 in several inputs forwards to the main window's
 * close-package command. Next and Prev buttons navigate to fixed section Uris, and the sex combo
 * sets the filter on the name fields.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.ObjectModel.DataProcessing;
using System.ObjectModel.DataProcessing.UI;
using CladrBrowser;
using log4net;

namespace БК.Страницы
{
	public partial class GeneralInformation_ForUnderage : Page, IProvideCustomContentState
	{
		#region static
		static readonly ILog Logger = LogManager.GetLogger("Страницы.ТитульныйЛист(Ребенок)");
		/// <summary>
		/// The Справка currently bound through DataContext, or null before one is assigned; most
		/// handlers check for null before using it.
		/// </summary>
		private Справка Справка;
		#endregion

		#region members
		/// <summary>
		/// Filled from Tag whenever Tag is set to a Раздел.
		/// </summary>
		public Раздел Раздел
		{
			get;
			private set;
		}

		/// <summary>
		/// One command and binding shared by every instance of the page; the constructor attaches
		/// the binding to chosen input controls.
		/// </summary>
		private static readonly RoutedCommand ClosePackageCommand = new RoutedCommand();
		private static readonly CommandBinding ClosePackageCommandBinding = new CommandBinding(
			ClosePackageCommand, OnExecuteClosePackage, OnCanExecuteClosePackage);
		private static void OnCanExecuteClosePackage(object sender, CanExecuteRoutedEventArgs e)
		{
			// Availability follows the main window's command, queried with a CancelEventArgs whose
			// Cancel is false.
			e.CanExecute = MainWindow.Instance.ClosePackageCommand.CanExecute(new System.ComponentModel.CancelEventArgs(false));
		}
		private static void OnExecuteClosePackage(object sender, ExecutedRoutedEventArgs e)
		{
		    MainWindow.Instance.ClosePackageCommand.Execute(new System.ComponentModel.CancelEventArgs(false));
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);

			if (e.Key == Key.F5)
			{
				// Marking F5 handled in the tunnelling preview stops it from reaching the focused
				// element and the bubbling KeyDown route.
				e.Handled = true;
			}
		}
		#endregion

		static GeneralInformation_ForUnderage()
		{
			// The static constructor runs once per type, so Ctrl+F10 is added to the shared
			// command only once.
			ClosePackageCommand.InputGestures.Add(new KeyGesture(Key.F10, ModifierKeys.Control));
		}

		#region Constructors
		public GeneralInformation_ForUnderage()
		{
			InitializeComponent();
			Имя.CommandBindings.Add(ClosePackageCommandBinding);
			cmbSex.CommandBindings.Add(ClosePackageCommandBinding);
			Отчество.CommandBindings.Add(ClosePackageCommandBinding);
		    Ввод_НазваниеОрганизации.CommandBindings.Add(ClosePackageCommandBinding);
            PART_UnderageRegistration.Owner = MainWindow.Instance;

			// The document is converted only when the current one is a birth certificate, so
			// clicking the already selected option changes nothing. The new Паспорт is built from
			// the old document.
			Паспорт.Click += (_, __) =>
			{
				if (Справка != null && Справка.ЛичныеДанные.ДокументУдостоверяющийЛичность is СвидетельствоОРождении)
				{
                    var doc = new Паспорт(Справка.ЛичныеДанные.ДокументУдостоверяющийЛичность);
                    Справка.ЛичныеДанные.ДокументУдостоверяющийЛичность = doc;
					Серия.Focus();
				}
			};
			СвидетельствоОРождении.Click += (_, __) =>
			{
				if (Справка != null && Справка.ЛичныеДанные.ДокументУдостоверяющийЛичность is Паспорт)
                {
                    var doc = new СвидетельствоОРождении(Справка.ЛичныеДанные.ДокументУдостоверяющийЛичность);
                    Справка.ЛичныеДанные.ДокументУдостоверяющийЛичность = doc;
					Серия.Focus();
				}
			};
			МестоРаботы.Click += (_, __) =>
			{
				if (Справка != null)
				{
					// The two job radio buttons only flip IsHasJob; the other fields of
					// МестоРаботы stay as they are.
					Справка.ЛичныеДанные.МестоРаботы.IsHasJob = true;
				}
			};
			РодЗанятий.Click += (_, __) =>
			{
				if (Справка != null)
				{
					Справка.ЛичныеДанные.МестоРаботы.IsHasJob = false;
				}
			};
		}
		#endregion

		#region event handlers
		/// <summary>
		/// Writes the converted surname into the model and back into the box. The caret index is
		/// saved and restored because assigning Text moves the caret.
		/// </summary>
		private void Фамилия_TextChanged(object sender, TextChangedEventArgs e)
		{
            if (Справка != null)
            {
                // Подстраховка для курсора
                int caretIndex = Фамилия.CaretIndex;
                Справка.ЛичныеДанные.ДокументУдостоверяющийЛичность.Фамилия = Фамилия.Text.ToUpLetrString();
                    // А это уже устанавливает на вывод...
                Фамилия.Text = Фамилия.Text.ToUpLetrString();
                // И возвращаем курсор
                Фамилия.CaretIndex = caretIndex;
            }
		}
        #endregion

        #region IProvideCustomContentState Members
        CustomContentState IProvideCustomContentState.GetContentState()
		{
			// Journals the data context and the section Tag so navigation history can restore
			// them.
			return new PageCustomContentState(DataContext, this.Tag as Раздел);
		}
		#endregion


	    #region overrides
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (ReferenceEquals(e.Property, FrameworkElement.DataContextProperty))
			{
				if (!ReferenceEquals(e.OldValue, e.NewValue))
				{
					// Detaching before base runs keeps text pushed in by bindings, while the new
					// context propagates, from being written into the previous Справка.
					Фамилия.TextChanged -= Фамилия_TextChanged;
				}
			}
			base.OnPropertyChanged(e);
			if (ReferenceEquals(e.Property, FrameworkElement.DataContextProperty))
			{
				if (!ReferenceEquals(e.OldValue, e.NewValue))
				{
					var справка = DataContext as Справка;
					// Unsubscribes from the old Справка only when it is being replaced by a
					// different object.
					if (!ReferenceEquals(справка, Справка) && Справка != null)
					{
						Справка.PropertyChanged -= OnPropertyChanged;
					}
					if (справка != null)
					{
						if (!ReferenceEquals(справка, Справка))
						{
							справка.PropertyChanged += OnPropertyChanged;
						}
						// Birth certificate selects its own button; any other document type
						// selects Паспорт.
						var checkedButton = (справка.ЛичныеДанные.ДокументУдостоверяющийЛичность.Тип == ТипДокументаУдостоверяющегоЛичность.СвидетельствоОРождении)
						                    	? СвидетельствоОРождении
						                    	: Паспорт;
						checkedButton.IsChecked = true;
					}

                    if (справка != null)
                    {
                        var checkedButton = (справка.ЛичныеДанные.МестоРаботы.IsHasJob) ? МестоРаботы : РодЗанятий;
                        checkedButton.IsChecked = true;
                    }

					// If the new DataContext is not a Справка, the field becomes null and the
					// handlers below do nothing.
					Справка = справка;
					// Reattached only after the field points at the new Справка, so later edits go
					// to it.
					Фамилия.TextChanged += Фамилия_TextChanged;
				}
			}
			else if (ReferenceEquals(e.Property, Page.TagProperty))
			{
				if (e.NewValue is Раздел)
					Раздел = (Раздел) e.NewValue;
			}
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            ReferenceEquals(sender, Справка.ЛичныеДанные);
        }

		// Выбор страницы назначения производится по постоянному для этой страницы Uri
		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			if (NavigationService != null)
			{
                // The target is found by a fixed page Uri within this Справка, and the Справка is
                // passed along as navigation state.
                var раздел = Справка.FindSectionByUri(new Uri(@"/БК;component/Страницы/Доходы.xaml", UriKind.Relative));
				NavigationService.Navigate(раздел.Uri, Справка);
			}
		}

		private void PrevButton_Click(object sender, RoutedEventArgs e)
		{
			if (NavigationService != null)
			{
                // Back leads to the applicant's information section, carrying the applicant's
                // Справка rather than this one.
                var раздел = Справка.СправкаЗаявителя.FindSectionByUri(new Uri(@"/БК;component/Страницы/ИнформацияОЗаявителе.xaml", UriKind.Relative));
                NavigationService.Navigate(раздел.Uri, Справка.СправкаЗаявителя);
			}
		}

		private void PART_JobGroup_Click(object sender, RoutedEventArgs e)
		{
			if (МестоРаботы.IsChecked == true)
				Ввод_НазваниеОрганизации.Focus();
		}

		private void PART_JobLineGroup_Click(object sender, RoutedEventArgs e)
		{
			if (РодЗанятий.IsChecked == true)
				Ввод_РодДеятельности.Focus();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// Repeats the radio sync from OnPropertyChanged on each load, so the buttons match the
			// model even when DataContext has not changed.
			if (Справка != null)
			{
			    {
                    var справка = Справка;
			        if (справка != null)
			        {
			            var checkedButton =
			                (справка.ЛичныеДанные.ДокументУдостоверяющийЛичность.Тип == ТипДокументаУдостоверяющегоЛичность.СвидетельствоОРождении)
			                    ? СвидетельствоОРождении
			                    : Паспорт;
			            checkedButton.IsChecked = true;
			        }
			    }
			    {
			        var справка = Справка;
                    if (справка != null)
                    {
                        var checkedButton = (справка.ЛичныеДанные.МестоРаботы.IsHasJob) ? МестоРаботы : РодЗанятий;
                        checkedButton.IsChecked = true;
                    }
                }
            }
		}

	    private void OnLostFocus(object sender, RoutedEventArgs e)
	    {
	        if (sender is DateTimePicker)
	        {
                var dp = sender as DateTimePicker;
                // A picker left at DateTime.MinValue is cleared on focus loss, so an unset date
                // shows as empty.
                if (dp.Value == DateTime.MinValue)
                    dp.Clear();
	        }
	    }

	    private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
		}
		#endregion

		private void PART_UnderageRegistration_OnAddressChanged(object sender, ChangeAddressArgs e)
		{
            // Replaces the old address in the shared AddressList with the new one, adding it only
            // if it is not already present.
            AddressList.RemoveAddress(e.СтарыйАдрес, false);
            AddressList.AddAddressIfNotExists(e.НовыйАдрес);
		}

		void cmbSex_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged can fire during InitializeComponent, before the name fields are
			// assigned.
			if (Имя == null || Отчество == null) { return; }
			// Both name fields get the same filter, which may be null when no sex is selected.
			Имя.MatchFilter = Отчество.MatchFilter = getFilter();
		}

        IFilter getFilter()
        {
            if (cmbSex == null) return null;
            var selectedItem = cmbSex.SelectedValue as ComboBoxItem;
            if (selectedItem == null) return null;
            var value = selectedItem.Content.ToString();
            if (String.IsNullOrEmpty(value))
            {
                // An empty item yields a filter built without a sex; any other text is parsed into
                // Пол by EnumConverter.
                return new SexMcFilter();
            }
            else
            {
                var enumValue = (Пол)EnumConverter.Convert(value, typeof(Пол), null);
                return new SexMcFilter(enumValue);
            }
        }
	}
}
