/*
 * Serves as the abstract base for incomes tied to property, adding a property name and an
 * ownership object held in the Собственность dependency property. The ownership object's
 * properties are exposed as extra descriptors of the income itself, copied with an added
 * XmlIgnoreAttribute and cached in ВнешниеСвойстваСобственность. The cache is rebuilt when
 * Собственность is reassigned, when GetProperties is called and when its ВидСобственности changes,
 * and GetPropertyOwner routes those descriptors back to the ownership object. СведениеОДоходе and
 * its TextBlock counterpart compose the category, an optional name in parentheses and an optional
 * ownership line.
 */
using System.ComponentModel;
using System.ObjectModel.DataProcessing;
using System.Xml.Serialization;
using System;
using System.Windows;
using log4net;
using БК.МодельДанных.Имущество;
using БК.МодельДанных.Управление;
using System.Collections.Generic;
using Bold = System.Windows.Documents.Bold;
using Run = System.Windows.Documents.Run;
using System.Collections;
using System.Linq;

namespace БК.МодельДанных.Доходы
{
    /// <summary>
    /// Every constructor installs a new Собственность, so instances start with an ownership object
    /// rather than null.
    /// </summary>
    public abstract class ДоходСвязанныйСИмуществом : БК.ИнойДоход
    {
        /// <summary>
        /// Регистратор для протоколирования ошибок
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// Зарегистрированное свойство <see cref="Собственность"/>
        /// </summary>
        private static readonly DependencyProperty СвойствоСобственность = DependencyProperty.Register("Собственность", typeof(object), typeof(ДоходСвязанныйСИмуществом), new PropertyMetadata(null, (d, e) =>
                                                                                                                               {
                                                                                                                                   // Reassigning the same instance keeps the current
                                                                                                                                   // subscription and cache as they are.
                                                                                                                                   if (ReferenceEquals(e.NewValue, e.OldValue)) return;
                                                                                                                                   ((ДоходСвязанныйСИмуществом)d).ВнешниеСвойстваСобственность = null;
                                                                                                                                   // The handler moves from the old ownership object to
                                                                                                                                   // the new one, so only the current one can refresh
                                                                                                                                   // the cache.
                                                                                                                                   if (e.OldValue is INotifyPropertyChanged)
                                                                                                                                   {
                                                                                                                                       (e.OldValue as INotifyPropertyChanged).PropertyChanged -= ((ДоходСвязанныйСИмуществом)d).OnPropertyChanged;
                                                                                                                                   }
                                                                                                                                   if (e.NewValue is INotifyPropertyChanged)
                                                                                                                                   {
                                                                                                                                       (e.NewValue as INotifyPropertyChanged).PropertyChanged += ((ДоходСвязанныйСИмуществом)d).OnPropertyChanged;
                                                                                                                                   }
                                                                                                                                   // For a non-null value, every property of the new
                                                                                                                                   // object is copied through UpdateDescriptor with
                                                                                                                                   // XmlIgnoreAttribute added to its attributes,
                                                                                                                                   // keeping those borrowed properties out of this
                                                                                                                                   // income's XML; for null the cache stays cleared.
                                                                                                                                   if (e.NewValue != null)
                                                                                                                                       ((ДоходСвязанныйСИмуществом)d).ВнешниеСвойстваСобственность = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<System.ComponentModel.PropertyDescriptor>(System.ComponentModel.TypeDescriptor.GetProperties(e.NewValue)), i => SerializableObject.UpdateDescriptor(i, System.Linq.Enumerable.ToArray(Extensions.Union(System.Linq.Enumerable.OfType<System.Attribute>(i.Attributes), new System.Attribute[]{new System.Xml.Serialization.XmlIgnoreAttribute()})))));
                                                                                                                               }));

        /// <summary>
        /// Null when there is no ownership object; GetPropertyOwner consults it to tell borrowed
        /// descriptors from this object's own.
        /// </summary>
        private System.Collections.Generic.IList<System.ComponentModel.PropertyDescriptor> ВнешниеСвойстваСобственность;

        /// <summary>
        /// <summary>Принадлежащее объекту движимое имущество.</summary>
        /// <attent>Объект обязательно должен реализовывать интерфейс IBindingList или ICollectionWithChanges</attent>
        /// </summary>
        [МодельДанных.Управление.XmlPriority(0)]
        [Browsable(false)]
        [Сноска("Поле, рекомендуемое для заполнения")]
        public object Собственность { get { return GetValue(СвойствоСобственность); } set { SetValue(СвойствоСобственность, value); } }

        protected string СобственностьДляПечати
        {
            get
            {
                // The cast yields null when Собственность does not implement
                // ИнтерфейсСобственность. When the text after TrimIfNotNull is a non-empty T, the
                // property returns "Собственность: T", otherwise an empty string.
                var видСобственности = (Имущество.Собственность.ToString2(Собственность as Имущество.ИнтерфейсСобственность)).TrimIfNotNull();
                if (!string.IsNullOrEmpty(видСобственности))
                {
                    return string.Format("Собственность: {0}", видСобственности);
                }
                return string.Empty;
            }
        }

        [Печать(true)]
        [Хранение(false)]
        [Browsable(false)]
        public override string СведениеОДоходе
        {
            get
            {
                var text = new System.Text.StringBuilder();
                // Both branches start with the category. With category C, name N and ownership
                // text S the result is "C (N), S", and without a name it is "C, S"; the ", S" part
                // is left off when S is empty.
                if (string.IsNullOrEmpty(НаименованиеИмущества))
                {
                    text.Append(КатегорияДохода);
                    if (!string.IsNullOrEmpty(СобственностьДляПечати))
                    {
                        text.Append(", ");
                        text.Append(СобственностьДляПечати);
                    }
                }
                else
                {
                    text.Append(КатегорияДохода);
                    text.Append(" (");
                    text.Append(НаименованиеИмущества);
                    text.Append(")");
                    if (!string.IsNullOrEmpty(СобственностьДляПечати))
                    {
                        text.Append(", ");
                        text.Append(СобственностьДляПечати);
                    }
                }
                return text.ToString();
            }
        }

        [DisplayName("Наименование имущества")]
        [ReadOnly(false)]
        public virtual string НаименованиеИмущества { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public override System.Windows.Controls.TextBlock СведениеОДоходеДляОтображения
        {
            get
            {
                var result = new System.Windows.Controls.TextBlock();
                if (string.IsNullOrEmpty(НаименованиеИмущества))
                {
                    // Mirrors СведениеОДоходе with the name in bold; adding a string to Inlines
                    // wraps it in a Run, and the category inline must be a fresh object on every
                    // read.
                    result.Inlines.Add(КатегорияДоходаДляОтображения);
                    if (!string.IsNullOrEmpty(СобственностьДляПечати))
                    {
                        result.Inlines.Add(new Run(", "));
                        result.Inlines.Add(СобственностьДляПечати);
                    }
                }
                else
                {
                    result.Inlines.Add(КатегорияДоходаДляОтображения);
                    result.Inlines.Add(new Run(" ("));
                    result.Inlines.Add(new Bold(new Run(НаименованиеИмущества)));
                    result.Inlines.Add(new Run(")"));
                    if (!string.IsNullOrEmpty(СобственностьДляПечати))
                    {
                        result.Inlines.Add(new Run(", "));
                        result.Inlines.Add(СобственностьДляПечати);
                    }
                }
                return result;
            }
        }

        public override string ToString()
        {
            // ToString gives the same composed text as СведениеОДоходе, including the ownership
            // line.
            return СведениеОДоходе;
        }

        public override IList<PropertyDescriptor> GetProperties(Attribute[] attributes)
        {
            // The cache is rebuilt on every call, so the descriptors handed out here are the same
            // ones GetPropertyOwner later finds in it.
            var list = base.GetProperties(attributes);
            if (Собственность != null)
            {
                ВнешниеСвойстваСобственность = TypeDescriptor.GetProperties(Собственность).Cast<PropertyDescriptor>().Select(i => UpdateDescriptor(i, Extensions.Union(i.Attributes.OfType<Attribute>(), new Attribute[] { new XmlIgnoreAttribute() }).ToArray())).ToArray();
                list.AddRange(ВнешниеСвойстваСобственность);
            }
            return list;
        }

        protected override object GetPropertyOwner(PropertyDescriptor pd)
        {
            // A descriptor found in the cache belongs to the ownership object, so the owner is
            // resolved against Собственность instead of this income.
            if (ВнешниеСвойстваСобственность != null && ВнешниеСвойстваСобственность.IndexOf(pd) != -1)
            {
                return GetPropertyOwner(Собственность, pd);
            }
            return base.GetPropertyOwner(pd);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a ВидСобственности change on the current ownership object triggers work: the
            // descriptor cache is rebuilt from a fresh TypeDescriptor query and the change is
            // relayed, while all other notifications are ignored.
            if (ReferenceEquals(sender, Собственность) && e.PropertyName == Имущество.Собственность.СвойствоВидСобственности.Name)
            {
                ВнешниеСвойстваСобственность = TypeDescriptor.GetProperties(Собственность).Cast<PropertyDescriptor>().Select(i => UpdateDescriptor(i, Extensions.Union(i.Attributes.OfType<Attribute>(), new Attribute[] { new XmlIgnoreAttribute() }).ToArray())).ToArray();
                OnPropertyChanged(sender, e.PropertyName);
            }
        }
        
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        protected ДоходСвязанныйСИмуществом()
        {
            // Assigning through SetValue runs the changed callback, so the subscription and
            // descriptor cache exist as soon as the object is constructed.
            Собственность = new БК.МодельДанных.Имущество.Собственность();
        }

        protected ДоходСвязанныйСИмуществом(Type filter)
            : base(filter)
        {
            // Same setup as the parameterless constructor, after the base has received the filter
            // type.
            Собственность = new БК.МодельДанных.Имущество.Собственность();
        }

    }
    
}
