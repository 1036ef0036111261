/*
 * Describes an expense spent on acquiring an asset of type T. The asset's property descriptors are
 * collected into NestedProperties, appended to the expense's descriptors and resolved back to the
 * asset as owner, so the asset's fields appear as fields of the expense. Replacing the asset
 * rebuilds that list and moves the change subscription. Changes inside the asset rebuild it again
 * and are re-raised under the same property name. The asset also shapes the expense's description,
 * the label of its required-fields status and its address validation.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;
using System.Collections.Generic;
using БК.МодельДанных.ЦенныеБумаги;

namespace БК.МодельДанных.Расходы
{
		using System.ObjectModel.DataProcessing;

		[XmlRoot("Расход")]
		[Description("Приобретение")]
		[Код("расход")]
		public class Приобретение<T> : Расход
				where T : Актив
		{
				/// <summary>
				/// Свойство Актив.
				/// </summary>
				private static readonly DependencyProperty СвойствоАктив = DependencyProperty.Register
				(
						"Актив"
						, typeof(T)
						, typeof(Приобретение<T>)
						, new PropertyMetadata()
				);
				[DisplayName("Основание приобретения")]
				[DispId(100002)]
				[Код("основание")]
				public string ОснованиеПриобретения { get; set; }

				[Browsable(false)]
				[XmlIgnore]
				public T Актив
				{
						get { return (T)GetValue(СвойствоАктив); }
						set { SetValue(СвойствоАктив, value); }
				}

				[Browsable(false)]
				[Хранение(false)]
				public string Наименование
				{
						get
						{
								// Vehicles get their kind's description as a prefix, as in
								// "<kind>: <name>"; other assets return their own name, and a
								// missing asset gives null.
								return
										Актив == null
												? null
												: Актив is ТранспортноеСредство
														? string.Format("{0}: {1}", (Актив as ТранспортноеСредство).ВидТранспортногоСредства.GetDescription(), Актив.Наименование)
														: Актив.Наименование;
						}
				}

				/// <summary>
				/// Asset descriptors shown as expense fields; null until Актив is set.
				/// </summary>
				IList<PropertyDescriptor> NestedProperties;

				public override System.Collections.Generic.IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
				{
						var descriptors = base.GetProperties(attributes);
						// The nested asset descriptors follow the expense's own descriptors in the
						// returned list.
						descriptors.AddRange(NestedProperties);
						return descriptors;
				}

				protected override object GetPropertyOwner(PropertyDescriptor pd)
				{
						// Asset descriptors are read from Актив, not from this expense.
						if (NestedProperties != null && NestedProperties.IndexOf(pd) != -1)
						{
								return GetPropertyOwner(Актив, pd);
						}

						return base.GetPropertyOwner(pd);
				}

				protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
				{
						base.OnPropertyChanged(e);
						
						if (ReferenceEquals(e.Property, СвойствоАктив))
						{
							// Rebuilt from the new asset before the subscription is moved.
							NestedProperties = ResolveNestedProperties(e.NewValue);


								if (e.OldValue is System.ComponentModel.INotifyPropertyChanged)
								{
										((System.ComponentModel.INotifyPropertyChanged)e.OldValue).PropertyChanged -= OnPropertyChanged;
								}

								if (e.NewValue is System.ComponentModel.INotifyPropertyChanged)
								{
										((System.ComponentModel.INotifyPropertyChanged)e.NewValue).PropertyChanged += OnPropertyChanged;
								}
						}
				}

				private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
				{
						// Набор свойств актива может зависеть от изменённого значения (например, от вида транспортного средства)
						NestedProperties = ResolveNestedProperties(Актив);
						// Re-raised on this instance under the asset property's name, so the
						// nested field shown on the expense refreshes.
						OnPropertyChanged(e.PropertyName);
				}


				protected override IList<Attribute> FilterAttributes(IList<Attribute> attributes)
				{
						// An existing Description attribute is replaced in place, otherwise one is
						// appended; with no asset the list passes through unchanged. The text
						// names the asset's description, or falls back to a generic expense
						// caption when that description is empty.
						var attributeDescriptionIndex = attributes.IndexOf(i => i is DescriptionAttribute);
						if (Актив != null)
						{
							var text = GetDescriptionForObject(Актив);
							var attributeDescription =
								new DescriptionAttribute(
										string.IsNullOrEmpty(text)
												? string.Format("Сведение о расходе")
												: string.Format("Вид приобретённого имущества: {0}", text));
							if (attributeDescriptionIndex != -1)
							{
									attributes[attributeDescriptionIndex] = attributeDescription;
							}
							else
							{
									attributes.Add(attributeDescription);
							}
						}
						
						return base.FilterAttributes(attributes);
				}

				private IList<PropertyDescriptor> ResolveNestedProperties(object source)
				{
						// One descriptor is dropped by name: the participation basis for
						// participation assets, and ОбщаяСтоимость for every other asset.
						var descriptors = TypeDescriptor.GetProperties(source).Cast<PropertyDescriptor>()
								.Where(i => i.Name != (source is УчастиеВКоммерческихОрганизацияхИФондах ? УчастиеВКоммерческихОрганизацияхИФондах.СвойствоОснованиеУчастия.Name : "ОбщаяСтоимость"))
								.ToList();
						// The asset's Наименование is also removed from the nested list.
						RemoveDescriptor(descriptors, "Наименование");
						if (source is ТранспортноеСредство)
						{
								var местоРегистрации =
										descriptors.FirstOrDefault(i => i.Name == ТранспортноеСредство.СвойствоМестоРегистрации.Name);
								if (местоРегистрации != null)
								{
										var index = descriptors.IndexOf(местоРегистрации);
										if (index != -1)
										{
												// The vehicle's registration-place descriptor is
												// swapped for a copy carrying a Сноска that marks it
												// as recommended to fill in.
												descriptors[index] = UpdateDescriptor(местоРегистрации, new System.Attribute[] { new СноскаAttribute("Поле, рекомендуемое для заполнения") });
										}
								}
						}

						return descriptors;
				}

				[XmlIgnore]
				[Browsable(false)]
				public override СтатусПолей СтатусЗаполненностиОбязательныхПолей
				{
						get
						{
								// The base status is labelled with the asset, as in Расход (<asset
								// kind>: "<name>"), or just Расход when there is none; a status
								// with no entries is reported as null.
								var статус = base.СтатусЗаполненностиОбязательныхПолей;
								if (статус != null)
								{
										статус.Источник = Актив == null
												? "Расход"
												: string.Format("Расход ({0}: \"{1}\")", Актив.ВидАктива.GetDescription(), Актив.Наименование);
								}
								return статус != null && статус.Count > 0 ? статус : null;
						}
				}

				public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
				{
						var result = new List<Tuple<DataErrorInfoState, string, string, object>>();
						// Base results come first, followed by the results for every nested
						// property of type Адрес; when NestedProperties is null, none are added.
						result.AddRange(base.Validate(context));
						(NestedProperties ?? Enumerable.Empty<PropertyDescriptor>())
								.Where(p => p.PropertyType == typeof(Адрес))
								.Aggregate(result, (errors, p) =>
								{
										// For participation assets the organization's legal
										// address is validated instead of the descriptor's value;
										// a null address adds nothing.
										var участие = Актив as УчастиеВКоммерческихОрганизацияхИФондах;
										var адрес = участие != null ? участие.КоммерческаяОрганизация.ЮридическийАдрес : p.GetValue(Актив) as Адрес;
										if (адрес != null)
										{
												errors.AddRange(адрес.Validate(context));
										}
										return errors;
								});
						return result.ToArray();
				}
		}
}
