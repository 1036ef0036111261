/*
 * Wraps a property item of type T together with its ownership kind and acquisition basis, and
 * shows the item's own properties in the same property list. The item's descriptors are cached in
 * NestedProperties and rebuilt when the item is replaced or reports certain changes. Reads and
 * writes through those descriptors are routed to the item. The wrapper also forwards the item's
 * change notifications and merges the item's validation errors. It names the item in its
 * description, its status source and its string form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using log4net;
using БК.МодельДанных.Управление;

namespace БК.МодельДанных.Имущество
{
    using System.ObjectModel.DataProcessing;

    [XmlRoot("Собственность")]
    [Description("Собственность")]
    public class Собственность<T> : Собственность where T : Имущество
    {
        /// <summary>
        /// Static fields are per closed generic type, so each Собственность&lt;T&gt; has its own
        /// logger named after T.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(string.Format("Собственность<{0}>",typeof(T).Name));
        /// <summary>
        /// Like the logger, these dependency properties are registered once for each closed generic
        /// type.
        /// </summary>
        private static readonly DependencyProperty СвойствоОснованиеПриобретенияИИсточникСредств = DependencyProperty.Register("ОснованиеПриобретенияИИсточникСредств", typeof (string), typeof (Собственность<T>));
        private static readonly DependencyProperty СвойствоИмущество = DependencyProperty.Register("Имущество", typeof (T), typeof (Собственность<T>));

        /// <summary>
        /// Holds the descriptors of the current Имущество. It is null until Имущество is first set,
        /// and both OnPropertyChanged overloads refresh it.
        /// </summary>
        private IList<PropertyDescriptor> NestedProperties;

        #region	    СвойствоВидСобственности

        [DispId(100)]
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("Вид собственности")]
        public override ВидСобственности ВидСобственности
        {
            // Uses the inherited СвойствоВидСобственности; RefreshProperties.All makes the grid
            // re-query the properties after the kind changes.
            get { return (ВидСобственности) GetValue(СвойствоВидСобственности); }
            set { SetValue(СвойствоВидСобственности, value); }
        }

        #endregion

        #region СвойствоОснованиеПриобретенияИИсточникСредств

        [XmlElement("ОснованиеПриобретенияИИсточникСредств")]
        [DispId(2000000)]
        [DisplayName("Основание приобретения и источник средств")]
        public string ОснованиеПриобретенияИИсточникСредств
        {
            get { return (string) GetValue(СвойствоОснованиеПриобретенияИИсточникСредств); }
            set { SetValue(СвойствоОснованиеПриобретенияИИсточникСредств, value); }
        }

        #endregion

        #region СвойствоИмущество

        [Browsable(false)]
        [XmlIgnore]
        public T Имущество
        {
            get
            {
                return (T) GetValue(СвойствоИмущество);
            }
            set
            {
                SetValue(СвойствоИмущество, value);
            }
        }

        #endregion

        #region Переопределения, перекрытия

        public override IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
        {
            // Starts from the base descriptors and adds the item's descriptors after them.
            var pds = base.GetProperties(attributes);
            pds.AddRange(NestedProperties);

            if (!(Имущество is НедвижимоеИмущество))
            {
                // Any item that is not НедвижимоеИмущество, null included, loses the
                // acquisition-basis field. First throws InvalidOperationException if that field is
                // not in the list.
                pds.Remove(pds.First(i => i.Name == "ОснованиеПриобретенияИИсточникСредств"));
            } else
            {
                var имущество = Имущество as НедвижимоеИмущество;
                if (имущество.ВидНедвижимогоИмущества == ВидНедвижимогоИмущества.ЗемельныйУчасток)
                {
                    var свойство = pds.FirstOrDefault(i => i.Name == НедвижимоеИмущество.СвойствоНеПредусмотреноУказаниеПлощади.Name);

                    if(свойство!=null)
                    {
                        var индекс = pds.IndexOf(свойство);
                        // For a land plot, the НеПредусмотреноУказаниеПлощади descriptor is
                        // replaced at the same index by a copy without its BrowsableAttribute, so
                        // the grid treats it as browsable.
                        var attrs = свойство.Attributes.OfType<Attribute>().Where(i=>!(i is BrowsableAttribute)).ToList();
                        pds[индекс] = SerializableObject.CreateDescriptor(свойство, attrs);
                    }
                }

            }
            return pds;
        }

        protected override object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Nested descriptors are owned by Имущество, so the grid reads and writes the item
            // rather than this wrapper. IndexOf matches against the descriptor instances cached
            // here.
            return NestedProperties != null && NestedProperties.IndexOf(pd) != -1 ? Имущество : base.GetPropertyOwner(pd);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Runs only when the item is actually replaced. It rebuilds the nested descriptors and
            // moves the PropertyChanged subscription from the old item to the new one, so only the
            // current item is heard.
            if (ReferenceEquals(e.Property, СвойствоИмущество) && !ReferenceEquals(e.NewValue, e.OldValue))
            {
                NestedProperties = ResolveNestedProperties(e.NewValue);

                if (e.OldValue is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)e.OldValue).PropertyChanged -= OnPropertyChanged;
                }

                if (e.NewValue is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)e.NewValue).PropertyChanged += OnPropertyChanged;
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Nested descriptors are rebuilt only for events from the current item: on any change
            // of a real-estate item, and on a change of ВидТранспортногоСредства.
            if (ReferenceEquals(sender, Имущество))
            {
                if (sender is НедвижимоеИмущество)
                {
                    NestedProperties = ResolveNestedProperties(Имущество);
                }
                if (e.PropertyName == ТранспортноеСредство.СвойствоВидТранспортногоСредства.Name)
                {
                    NestedProperties = ResolveNestedProperties(Имущество);
                }
            }
            // The property name is re-raised on this object whatever the sender.
            OnPropertyChanged(e.PropertyName);
        }

        protected override PropertyDescriptor[] PrepareDescriptors(PropertyDescriptor[] descriptors, string propertyName)
        {
            if (propertyName == "РазмерДоли" || propertyName == "ИныеЛица")
            {
                return TypeDescriptor.GetProperties(this).Cast<PropertyDescriptor>().ToArray();
            }

            return base.PrepareDescriptors(descriptors, propertyName);
        }

        protected override IList<Attribute> FilterAttributes(IList<Attribute> attributes)
        {
            // The description becomes «Собственность: X» when the item's description is X, or
            // plain «Собственность» when it is empty. It replaces an existing DescriptionAttribute
            // in place, or is appended if there is none. With no item, the attributes go to the
            // base unchanged.
            int index = attributes.IndexOf(i => i is DescriptionAttribute);

            if (Имущество != null)
            {
                var description = GetDescriptionForObject(Имущество);

                var attribute = new DescriptionAttribute(string.IsNullOrEmpty(description) ?
                    string.Format("Собственность") :
                    string.Format("Собственность: {0}", description)
                    );

                if (index != -1)
                {
                    attributes[index] = attribute;
                }
                else
                {
                    attributes.Add(attribute);
                }
            }

            return base.FilterAttributes(attributes);
        }

        /// <summary>
        /// Takes a snapshot list, so it has to be run again whenever the item's descriptor set may
        /// have changed.
        /// </summary>
        private IList<PropertyDescriptor> ResolveNestedProperties(object source)
        {
            return TypeDescriptor.GetProperties(source).Cast<PropertyDescriptor>().ToList();
        }

        #endregion

        #region Представление

        public override string ToString()
        {
            return ToString(Падеж.Именительный);
        }

        /// <summary>
        /// With no item this returns a fixed word; otherwise it returns the item's own text in the
        /// requested grammatical case.
        /// </summary>
        internal virtual string ToString(Падеж падеж)
        {
            return Имущество == null ?
                "Cобственность" :
                Имущество.ToString(падеж);
        }

        #endregion

        /// <summary>
        /// The result lists the base errors first and then the item's, both checked with the same
        /// context.
        /// </summary>
        public override Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
        {
            var errors = new List<Tuple<DataErrorInfoState, string, string, object>>();
            errors.AddRange(base.Validate(context));

            if (Имущество != null)
            {
                errors.AddRange(Имущество.Validate(context));
            }

            return errors.ToArray();
        }

        [Browsable(false)]
        [XmlIgnore]
        public override СтатусПолей СтатусЗаполненностиОбязательныхПолей { 
            get
            {
                var статус = base.СтатусЗаполненностиОбязательныхПолей;
                if (статус != null)
                {
                    // The base status's source gets the item's name appended in quotes, e.g.
                    // source A and name B become A: "B". With no item the source is left as it is.
                    статус.Источник = 
                        Имущество == null ? 
                            статус.Источник :
                            string.Format("{0}: \"{1}\"", статус.Источник, Имущество.Наименование);
                }
                return статус;
            }
        }
    }
}
