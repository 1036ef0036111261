/*
 * Describes a source of funds for an expense: an arbitrary source object plus an optional sum,
 * both kept as dependency properties. The two values are combined into one printable text, which
 * ToString and DisplayName return. When the source object is replaced, the class rereads that
 * object's property descriptors so they can be resolved to the source as their owner. It also
 * moves its change subscription from the old object to the new one. Whenever the source or the sum
 * changes, it raises change notices for the printable text and DisplayName.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using log4net;

namespace БК.МодельДанных.Расходы
{
		using System.ObjectModel.DataProcessing;

		/// <summary>
		/// Источник средств
		/// </summary>
		[Description("Источник средств")]
		[XmlRoot("ИсточникСредств")]
		[DisplayMemberPath("DisplayName")]
		public class ИсточникСредств : SerializableObject, IProvideDisplayName
		{
				//////////////////////////////////////////////
				//////////////////////////////////////////////
				/// СВОЙСТВА

				private IList<PropertyDescriptor> NestedProperties;

				/// <summary>
				/// Свойство СуммаСредств
				/// </summary>
				public static readonly DependencyProperty СвойствоСуммаСредств = DependencyProperty.Register
				(
						"СуммаСредств"
						, typeof(decimal?)
						, typeof(ИсточникСредств)
						, new FrameworkPropertyMetadata()
				);

				/// <summary>
				/// Свойство Источник
				/// </summary>
				public static readonly DependencyProperty СвойствоИсточник = DependencyProperty.Register
				(
						"Источник"
						, typeof(object)
						, typeof(ИсточникСредств)
						, new FrameworkPropertyMetadata()
				);

				/// <summary>
				/// Свойство СуммаСредств
				/// </summary>
				[DisplayName("Может быть указана сумма средств, привлечённая из указанного источника (опубликованию не подлежит)")]
				[Сноска("Поле, рекомендуемое для заполнения")]
				[XmlElement("СуммаСредств")]
				public decimal? СуммаСредств
				{
						get { return (decimal?) GetValue(СвойствоСуммаСредств); }
						set { SetValue(СвойствоСуммаСредств, value); }
				}

				/// <summary>
				/// Свойство Источник
				/// </summary>
				[DisplayName("Источник средств")]
				[XmlPriority(0)]
				[MinLines(5)]
				public object Источник
				{
						get { return GetValue(СвойствоИсточник); }
						set { SetValue(СвойствоИсточник, value); }
				}

				private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);

				private string СуммаСредствДляПечати
				{
						get
						{
								if (СуммаСредств == null)
								{
										return string.Empty;
								}

								// Null is handled above, so the cast always has a value; the
								// formatted amount ends with the literal currency suffix and is
								// trimmed.
								return ((decimal)СуммаСредств).ToString("### ### ###\u00A0##0.00 'руб.'").TrimIfNotNull();
						}
				}

				/// <summary>
				/// Возвращает конечное представление источника получения средств вне контекста класса Расход.
				/// Вызывается из Расход.
				/// </summary>
				private string ИсточникСредствДляПечати
				{
						get
						{
								// A source whose text is empty after trimming counts as absent.
								// Example: source "кредит" with a sum gives "кредит (<sum> руб.)",
								// no source gives only the sum text, and neither gives an empty
								// string.
								if (Источник != null && !string.IsNullOrEmpty(Источник.ToString().TrimIfNotNull()))
								{
										if (!string.IsNullOrEmpty(СуммаСредствДляПечати))
										{
												// The placeholders are swapped in the pattern so the
												// source comes first and the sum follows in
												// brackets.
												return string.Format("{1} ({0})", СуммаСредствДляПечати, Источник).Trim();
										}

										return string.Format("{0}", Источник).Trim();
								}

								return string.Format("{0}", СуммаСредствДляПечати).Trim();
						}
				}

				/// <summary>
				/// Returns only the base descriptors; the source's nested descriptors are not added
				/// to the list here.
				/// </summary>
				public override System.Collections.Generic.IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
				{
						return base.GetProperties(attributes);
				}

				protected override object GetPropertyOwner(PropertyDescriptor pd)
				{
						// Descriptors that came from the source object belong to it, so their
						// owner is looked up on Источник rather than on this instance.
						if (NestedProperties != null && NestedProperties.IndexOf(pd) != -1)
						{
								return GetPropertyOwner(Источник, pd);
						}

						return base.GetPropertyOwner(pd);
				}

				protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
				{
						base.OnPropertyChanged(e);

						if (ReferenceEquals(e.Property, СвойствоИсточник))
						{
								// Reread from the new source each time it is replaced, so owner
								// lookup matches the current object.
								NestedProperties = TypeDescriptor.GetProperties(e.NewValue).Cast<PropertyDescriptor>().ToList();

								// Unsubscribing from the old source before subscribing to the new
								// one keeps a replaced source from still pushing its changes into
								// this instance.
								if (e.OldValue is System.ComponentModel.INotifyPropertyChanged)
								{
										((System.ComponentModel.INotifyPropertyChanged)e.OldValue).PropertyChanged -= OnPropertyChanged;
								}

								if (e.NewValue is System.ComponentModel.INotifyPropertyChanged)
								{
										((System.ComponentModel.INotifyPropertyChanged)e.NewValue).PropertyChanged += OnPropertyChanged;
								}
						}

						// Both the printable text and DisplayName are derived from the source and
						// the sum, so a change to either must announce both.
						if (ReferenceEquals(e.Property, СвойствоИсточник) || ReferenceEquals(e.Property, СвойствоСуммаСредств))
						{
								OnPropertyChanged("ИсточникСредствДляПечати");
								OnPropertyChanged("DisplayName");
						}
				}

				private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
				{
						// Forwards a change made inside the source object, keeping the original
						// sender and property name.
						OnPropertyChanged(sender, e.PropertyName);
				}

				public override string ToString()
				{
						// Reuses the printable text, so the result is empty when neither source
						// nor sum is set.
						return ИсточникСредствДляПечати.Trim();
				}

				public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
				{
						// Adds no checks of its own; the base results are copied into a new array.
						var result = new List<Tuple<DataErrorInfoState, string, string, object>>();
						result.AddRange(base.Validate(context));
						return result.ToArray();
				}

				[XmlIgnore]
				[Browsable(false)]
				public string DisplayName
				{
						get { return ИсточникСредствДляПечати; }
				}
		}
}
