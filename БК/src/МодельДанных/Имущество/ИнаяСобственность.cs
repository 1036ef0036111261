/*
 * Holds the form of ownership of a property item and, for joint ownership, the co-owners; the
 * object itself also acts as the list of those co-owners. The ownership kind is a dependency
 * property that is snapped to a matching classifier entry when it is written. Its value decides
 * which extra field appears: a share size for «Долевая» or the co-owner list for «Совместная».
 * Changes to the kind, to the co-owner collection, or to its replacement raise a notification for
 * ВидСобственностиДляПечати. That keeps the printed text, built from the kind plus the share or
 * the co-owner names, up to date.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using БК.МодельДанных.Счета;
using БК.МодельДанных.Управление;
using System.Reflection;
using System.ObjectModel.DataProcessing;

namespace БК.МодельДанных.Имущество
{
    /// <summary>
    /// Share size and co-owners are implemented explicitly, so they are reachable only through
    /// ДолеваяСобственность and СовместнаяСобственность references.
    /// </summary>
    [Description("Собственность")]
    public class ИнаяСобственность : SerializableObject, ИндивидуальнаяСобственность, ДолеваяСобственность, СовместнаяСобственность, IList<СубъектПрава>, ИнтерфейсСобственность
    {

        /// <summary>
        /// Backs the explicitly implemented share size, with an empty string as default;
        /// PrepareDescriptors compares against its registered name.
        /// </summary>
        private static readonly DependencyProperty СвойствоРазмерДоли = DependencyProperty.Register("РазмерДоли", typeof (string), typeof (ИнаяСобственность), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Every IList&lt;СубъектПрава&gt; member delegates to this collection. OnCollectionChanged
        /// has to stay subscribed to whichever instance is current.
        /// </summary>
        private ObservableCollection<СубъектПрава> ИныеЛица = new ObservableCollection<СубъектПрава>();


        [Browsable(false)]
        [Хранение(false)]
        [XmlElement("ВидСобственностиДляПечати")]
        public string ВидСобственностиДляПечати
        {
            // The kind is upper-cased and tested for substrings. A kind containing «ДОЛЕВАЯ» gets
            // the share appended, e.g. «Долевая» with share «1/2» gives «Долевая (1/2)». A blank
            // or whitespace-only kind is returned as it is.
            get
            {
                if (!string.IsNullOrEmpty(this.ВидСобственности.TrimIfNotNull()))
                {
                    var вид = this.ВидСобственности.ToUpper();
                    if (вид.Contains("ДОЛЕВАЯ"))
                    {
                        return string.Format("{0} ({1})", this.ВидСобственности, ((ДолеваяСобственность)this).РазмерДоли);
                    }
                    else if (вид.Contains("СОВМЕСТНАЯ"))
                    {
                        // A joint kind lists the co-owners' display names separated by ", ", and
                        // stays bare when there are none.
                        if (((СовместнаяСобственность)this).ИныеЛица != null && ((СовместнаяСобственность)this).ИныеЛица.Count > 0)
                        {
                            return string.Format("{0} ({1})", this.ВидСобственности, string.Join(", ", ((СовместнаяСобственность)this).ИныеЛица.Select(i => i.DisplayName).ToArray()));
                        }
                        else
                        {
                            return this.ВидСобственности;
                        }
                    }
                }
                return this.ВидСобственности;
            }
        }

        [Хранение(false)]
        [Browsable(false)]
        [XmlIgnore]
        public string ВидСобственностиДляПечати2
        {
            get
            {
                // Same rules as ВидСобственностиДляПечати, except that a blank or whitespace-only
                // kind yields an empty string instead of the raw value.
                if (!string.IsNullOrEmpty(this.ВидСобственности.TrimIfNotNull()))
                {
                    var вид = this.ВидСобственности.ToUpper();
                    if (вид.Contains("ДОЛЕВАЯ"))
                    {
                        return string.Format("{0} ({1})", this.ВидСобственности, ((ДолеваяСобственность)this).РазмерДоли);
                    } else if (вид.Contains("СОВМЕСТНАЯ"))
                    {
                        if (((СовместнаяСобственность)this).ИныеЛица != null && ((СовместнаяСобственность)this).ИныеЛица.Count > 0)
                        {
                            return string.Format("{0} ({1})", this.ВидСобственности, string.Join(", ", ((СовместнаяСобственность)this).ИныеЛица.Select(i => i.DisplayName).ToArray()));
                        } else
                        {
                            return this.ВидСобственности;
                        }
                    }
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// Visible only through a ДолеваяСобственность reference; GetProperties reaches it by
        /// reflecting on that interface type.
        /// </summary>
        string ДолеваяСобственность.РазмерДоли
        {
            get
            {
                return (string)this.GetValue(СвойствоРазмерДоли);
            }
            set
            {
                this.SetValue(СвойствоРазмерДоли, value);
            }
        }

        #region Свойства

        #region Свойство ВидСобственности

        /// <summary>
        /// Default is «Индивидуальная». The coerce callback replaces a non-empty value with the
        /// first classifier entry whose text contains it, ignoring case, so a fragment of an
        /// entry's text is stored as the whole entry. With no match, an empty value, or any
        /// exception in the search, the value is kept as given.
        /// </summary>
        public static readonly DependencyProperty СвойствоВидСобственности =
            DependencyProperty.Register("ВидСобственности", typeof (string), typeof (ИнаяСобственность), new PropertyMetadata("Индивидуальная", null, (d,baseValue) =>
                {
                    try
                    {
                        var first = string.IsNullOrEmpty((string)baseValue) ? null : КлассификаторВидСобственности
.FirstOrDefault(i=>i.Value.ToUpper().Contains(baseValue.ToString().ToUpper()));
                        return first != null ? first.Value : baseValue;
                    } catch (Exception)
                    {
                        return baseValue;
                    }
                }));
        /// <summary>
        /// Loaded once during type initialization; the coerce callback above searches it on each
        /// write.
        /// </summary>
        public static readonly Classifier КлассификаторВидСобственности = Classifier.Load("ВидСобственности", null);

        /// <summary>
        /// RefreshProperties.All makes the property grid re-read the property list after a change.
        /// GetProperties adds the share or co-owner field depending on this value.
        /// </summary>
        [Сноска("Поле, рекомендуемое для заполнения")]
        [XmlElement("ВидСобственности")]
        [DispId(100)]
        [DisplayName("Вид собственности")]
        [RefreshProperties(RefreshProperties.All)]
        [Классификатор("ВидСобственности")]
        public string ВидСобственности
        {
            get
            {
                return (string)GetValue(СвойствоВидСобственности);
            }
            set
            {
                SetValue(СвойствоВидСобственности, value);
            }
        }

        #endregion

        #endregion

        #region Интерфейсы

        #region IList<СубъектПрава>

        int IList<СубъектПрава>.IndexOf(СубъектПрава item)
        {
            return ИныеЛица.IndexOf(item);
        }

        void IList<СубъектПрава>.Insert(int index, СубъектПрава item)
        {
            ИныеЛица.Insert(index, item);
        }

        void IList<СубъектПрава>.RemoveAt(int index)
        {
            ИныеЛица.RemoveAt(index);
        }

        СубъектПрава IList<СубъектПрава>.this[int index]
        {
            get { return ИныеЛица[index]; }
            set { ИныеЛица[index] = value; }
        }

        void ICollection<СубъектПрава>.Add(СубъектПрава item)
        {
            ИныеЛица.Add(item);
        }

        void ICollection<СубъектПрава>.Clear()
        {
            ИныеЛица.Clear();
        }

        void ICollection<СубъектПрава>.CopyTo(СубъектПрава[] array, int arrayIndex)
        {
            ИныеЛица.CopyTo(array, arrayIndex);
        }

        int ICollection<СубъектПрава>.Count
        {
            get { return ИныеЛица.Count; }
        }

        bool ICollection<СубъектПрава>.Contains(СубъектПрава item)
        {
            return ИныеЛица.Contains(item);
        }

        bool ICollection<СубъектПрава>.IsReadOnly
        {
            // Reports the ObservableCollection's own flag through the interface cast.
            get { return ((ICollection<СубъектПрава>) ИныеЛица).IsReadOnly; }
        }

        bool ICollection<СубъектПрава>.Remove(СубъектПрава item)
        {
            return ИныеЛица.Remove(item);
        }

        IEnumerator<СубъектПрава> IEnumerable<СубъектПрава>.GetEnumerator()
        {
            return ИныеЛица.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ИныеЛица.GetEnumerator();
        }

        #endregion

        #region СовместнаяСобственность

        IList<СубъектПрава> СовместнаяСобственность.ИныеЛица
        {
            get
            {
                return ИныеЛица;
            }
            set
            {
                // Assigning the same instance does nothing.
                if (ИныеЛица != value)
                {
                    ИныеЛица.CollectionChanged -= OnCollectionChanged;
                    // The handler moves to a new ObservableCollection that copies the given items,
                    // so later changes to the caller's list are not seen here. A null value gives
                    // an empty collection.
                    ИныеЛица = value != null ? new ObservableCollection<СубъектПрава>(value) : new ObservableCollection<СубъектПрава>();
                    ИныеЛица.CollectionChanged += OnCollectionChanged;

                    OnPropertyChanged("ИныеЛица");
                    OnPropertyChanged("ВидСобственностиДляПечати");
                }
            }
        }

        /// <summary>
        /// Items are added one at a time, so each raises its own collection change and
        /// notifications; null input is ignored.
        /// </summary>
        void СовместнаяСобственность.AddRange(IEnumerable<СубъектПрава> values)
        {
            if (values != null)
            {
                foreach (var значение in values)
                {
                    ИныеЛица.Add(значение);
                }
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events from a collection that has since been replaced fail this reference check and
            // are ignored.
            if (ReferenceEquals(sender, ИныеЛица))
            {
                this.OnPropertyChanged("ИныеЛица");
                this.OnPropertyChanged("ВидСобственностиДляПечати");
            }
        }

        #endregion

        #endregion
    
        public ИнаяСобственность()
        {
            // Subscribes the initial collection; the ИныеЛица setter keeps the subscription on any
            // later replacement.
            this.ИныеЛица.CollectionChanged += OnCollectionChanged;
        }

        #region ToString

        public override string ToString()
        {
            // Returns the same text as ВидСобственностиДляПечати, including its behaviour for a
            // blank kind.
            return this.ВидСобственностиДляПечати;
        }

        #endregion

        #region Переопределения, перекрытия

        protected override PropertyDescriptor[] PrepareDescriptors(PropertyDescriptor[] descriptors, string propertyName)
        {
            // When the share size or the co-owners change, this returns the object's full current
            // descriptor set from TypeDescriptor instead of the base result.
            if (propertyName == СвойствоРазмерДоли.Name || propertyName == "ИныеЛица")
            {
                return TypeDescriptor.GetProperties(this).Cast<PropertyDescriptor>().ToArray();
            }

            return base.PrepareDescriptors(descriptors, propertyName);
        }

        public override IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
        {
            var pds = base.GetProperties(attributes);

            // Unlike the substring test of the print text, the kind is compared for exact,
            // case-sensitive equality. Only «Долевая» adds the share field and only «Совместная»
            // adds the co-owner list, each found by reflection on its interface type.
            if (this.ВидСобственности=="Долевая")
            {
                var td = typeof(ДолеваяСобственность);
                var pi = td.GetProperty("РазмерДоли");
                if (pi != null)
                {
                    pds.Add(new ObjectPropertyDescriptor(pi));
                }
            }
            else if (this.ВидСобственности == "Совместная")
            {
                var td = typeof(СовместнаяСобственность);
                var pi = td.GetProperty("ИныеЛица");
                if (pi != null)
                {
                    // The co-owner descriptor is tagged with a КодAttribute of «иныелица».
                    pds.Add(new ObjectPropertyDescriptor(pi, new Attribute[] { new КодAttribute("иныелица") }));
                }
            }
            return pds;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The print text depends on the kind, so its change is announced after the base
            // handling.
            if (ReferenceEquals(e.Property, СвойствоВидСобственности))
            {
                this.OnPropertyChanged("ВидСобственностиДляПечати");
            }
        }

        #endregion
    }
}
