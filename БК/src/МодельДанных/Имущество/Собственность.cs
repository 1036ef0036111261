/*
 * Describes ownership of property: individual, shared with a stated share, or joint with a list of
 * other persons. One object serves every kind through explicitly implemented interfaces. The other
 * persons live in one observable collection, which the object also exposes as its own
 * IList<СубъектПрава>. Any change to the collection, the kind or the share raises change notices
 * for the printable text. The property set shown in a grid depends on the kind: the share appears
 * only for shared ownership, and the persons only for joint ownership.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;
using БК.МодельДанных.Счета;

namespace БК.МодельДанных.Имущество
{
  using System.ObjectModel.DataProcessing;

  /// <summary>
  /// Представляет объект для указания сведений о собственности
  /// </summary>
  [Description("Собственность")]
  [XmlRoot("Собственность")]
  public class Собственность : SerializableObject, ИнтерфейсСобственность, ИндивидуальнаяСобственность, ДолеваяСобственность, СовместнаяСобственность, IList<СубъектПрава>
  {
    #region Constructors

    public Собственность()
    {
      // The field initializer has already created the collection, so the subscription is made
      // here. Printable text then updates when persons are added or removed.
      this.ИныеЛица.CollectionChanged += OnCollectionChanged;
    }

    #endregion

    #region Fields

    /// <summary>
    /// Представляет свойство <see cref="РазмерДоли"/>
    /// </summary>
    private static readonly DependencyProperty СвойствоРазмерДоли = DependencyProperty.Register(
      "РазмерДоли", typeof(string), typeof(Собственность), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Представляет свойство <see cref="ВидСобственности"/>
    /// </summary>
    public static readonly DependencyProperty СвойствоВидСобственности = DependencyProperty.Register(
      "ВидСобственности", typeof(ВидСобственности), typeof(Собственность), new PropertyMetadata(БК.МодельДанных.Имущество.ВидСобственности.Индивидуальная));

    /// <summary>
    /// The co-owner collection. Every IList&lt;СубъектПрава&gt; member below works on it, and the
    /// interface setter replaces it with a fresh copy.
    /// </summary>
    private ObservableCollection<СубъектПрава> ИныеЛица = new ObservableCollection<СубъектПрава>();

    #endregion

    /// <summary>
    /// Представление объекта в человекочитаемом виде
    /// </summary>
    [XmlElement("ВидСобственностиДляПечати")]
    [Хранение(false), Browsable(false)]
    public string ВидСобственностиДляПечати
    {
      get
      {
        // Shared ownership prints "description (share)". Joint ownership with persons A and B
        // prints "description (A, B)" from their DisplayName values, and plain "description" when
        // the list is empty. Any other kind falls back to the enum member's name.
        switch (this.ВидСобственности)
        {
          case ВидСобственности.Долевая:
            return string.Format("{0} ({1})", this.ВидСобственности.GetDescription(), ((ДолеваяСобственность)this).РазмерДоли);
          case ВидСобственности.Совместная:
            if ((((СовместнаяСобственность)this).ИныеЛица != null) && (((СовместнаяСобственность)this).ИныеЛица.Any()))
              return string.Format("{0} ({1})", this.ВидСобственности.GetDescription(), string.Join(", ", ((СовместнаяСобственность)this).ИныеЛица.Select(i => i.DisplayName).ToArray()));
            else
              return this.ВидСобственности.GetDescription();
          default:
            return this.ВидСобственности.ToString();
        }
      }
    }

    /// <summary>
    /// Представление объекта в человекочитаемом виде
    /// </summary>
    [XmlIgnore]
    [Хранение(false), Browsable(false)]
    public string ВидСобственностиДляПечати2
    {
      get
      {
        switch (this.ВидСобственности)
        {
          case ВидСобственности.Долевая:
            return string.Format("{0} ({1})", this.ВидСобственности.GetDescription(), ((ДолеваяСобственность)this).РазмерДоли);
          case ВидСобственности.Совместная:
            if ((((СовместнаяСобственность)this).ИныеЛица != null) && (((СовместнаяСобственность)this).ИныеЛица.Any()))
              return string.Format("{0} ({1})", this.ВидСобственности.GetDescription(), string.Join(", ", ((СовместнаяСобственность)this).ИныеЛица.Select(i => i.DisplayName).ToArray()));
            else
              return this.ВидСобственности.GetDescription();
          // Unlike the variant above, any kind other than shared or joint yields an empty string
          // here.
          default:
            return string.Empty;
        }
      }
    }

    string ДолеваяСобственность.РазмерДоли
    {
      get { return (string)GetValue(СвойствоРазмерДоли); }
      set { SetValue(СвойствоРазмерДоли, value); }
    }

    IList<СубъектПрава> СовместнаяСобственность.ИныеЛица
    {
      get { return this.ИныеЛица; }
      set
      {
        // The given list is copied into a new observable collection, so later changes to the
        // caller's list are not seen; null gives an empty collection. The handler is moved from
        // the old collection to the new one before listeners are notified.
        if (!ReferenceEquals(this.ИныеЛица, value))
        {
          this.ИныеЛица.CollectionChanged -= OnCollectionChanged;
          this.ИныеЛица = (value != null)
            ? new ObservableCollection<СубъектПрава>(value)
            : new ObservableCollection<СубъектПрава>();
          this.ИныеЛица.CollectionChanged += OnCollectionChanged;
          this.OnPropertyChanged("ИныеЛица");
          this.OnPropertyChanged("ВидСобственностиДляПечати");
        }
      }
    }

    /// <summary>
    /// RefreshProperties.All makes a property grid query the whole property list again, which
    /// matters because GetProperties adds different members for each kind.
    /// </summary>
    [DisplayName("Вид собственности"), RefreshProperties(RefreshProperties.All), DispId(100)]
    [XmlElement("ВидСобственности")]
    [Сноска("Поле, рекомендуемое для заполнения")]
    public virtual ВидСобственности ВидСобственности
    {
      get { return (ВидСобственности)GetValue(СвойствоВидСобственности); }
      set { SetValue(СвойствоВидСобственности, value); }
    }

    /// <summary>
    /// The list members delegate to the co-owner collection. Changes made through them raise
    /// CollectionChanged and so refresh the printable text.
    /// </summary>
    int IList<СубъектПрава>.IndexOf(СубъектПрава item)
    {
      return this.ИныеЛица.IndexOf(item);
    }

    void IList<СубъектПрава>.Insert(int index, СубъектПрава item)
    {
      this.ИныеЛица.Insert(index, item);
    }

    void IList<СубъектПрава>.RemoveAt(int index)
    {
      this.ИныеЛица.RemoveAt(index);
    }

    СубъектПрава IList<СубъектПрава>.this[int index]
    {
      get { return this.ИныеЛица[index]; }
      set { this.ИныеЛица[index] = value; }
    }

    void ICollection<СубъектПрава>.Add(СубъектПрава item)
    {
      this.ИныеЛица.Add(item);
    }

    void ICollection<СубъектПрава>.Clear()
    {
      this.ИныеЛица.Clear();
    }

    void ICollection<СубъектПрава>.CopyTo(СубъектПрава[] array, int arrayIndex)
    {
      this.ИныеЛица.CopyTo(array, arrayIndex);
    }

    int ICollection<СубъектПрава>.Count
    {
      get { return this.ИныеЛица.Count; }
    }

    bool ICollection<СубъектПрава>.Contains(СубъектПрава item)
    {
      return this.ИныеЛица.Contains(item);
    }

    bool ICollection<СубъектПрава>.IsReadOnly
    {
      get { return ((ICollection<СубъектПрава>)this.ИныеЛица).IsReadOnly; }
    }

    bool ICollection<СубъектПрава>.Remove(СубъектПрава item)
    {
      return this.ИныеЛица.Remove(item);
    }

    IEnumerator<СубъектПрава> IEnumerable<СубъектПрава>.GetEnumerator()
    {
      return this.ИныеЛица.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.ИныеЛица.GetEnumerator();
    }

    /// <summary>
    /// A null sequence is ignored. Each value is added one by one, so every addition raises its own
    /// change notices.
    /// </summary>
    void СовместнаяСобственность.AddRange(
      IEnumerable<СубъектПрава> values)
    {
      if (values != null)
      {
        foreach (var value in values)
        {
          this.ИныеЛица.Add(value);
        }
      }
    }

    public static string ToString(
      ИнтерфейсСобственность source)
    {
      // Returns null for a null source instead of throwing.
      if (source == null)
        return null;
      return source.ВидСобственностиДляПечати;
    }

    public static string ToString2(
      ИнтерфейсСобственность source)
    {
      if (source == null)
        return null;
      return source.ВидСобственностиДляПечати2;
    }

    public override string ToString()
    {
      return this.ВидСобственностиДляПечати;
    }

    public override Tuple<DataErrorInfoState, string, string, object>[] Validate(
      Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
    {
      var messages = new List<Tuple<DataErrorInfoState, string, string, object>>();
      messages.AddRange(base.Validate(context));
      // Every co-owner is validated whatever the ownership kind, so persons left from an earlier
      // joint setting still report errors.
      foreach (var nestedObject in this.ИныеЛица)
      {
        messages.AddRange(nestedObject.Validate(context));
      }
      return messages.ToArray();
    }

    protected override PropertyDescriptor[] PrepareDescriptors(
      PropertyDescriptor[] descriptors,
      string propertyName)
    {
      // After the share or the co-owner list changes, a full new descriptor set is taken from
      // TypeDescriptor instead of the base preparation.
      if (propertyName == СвойствоРазмерДоли.Name || propertyName == "ИныеЛица")
      {
        return TypeDescriptor.GetProperties(this).Cast<PropertyDescriptor>().ToArray();
      }
      return base.PrepareDescriptors(descriptors, propertyName);
    }

    public override IList<PropertyDescriptor> GetProperties(
      Attribute[] attributes)
    {
      var result = base.GetProperties(attributes);
      // The extra members are looked up by reflection on the interfaces, because they are
      // implemented explicitly. Only the member that fits the current kind is added, and ИныеЛица
      // also gets the code "иныелица".
      if (this.ВидСобственности == ВидСобственности.Долевая)
      {
        var property = typeof(ДолеваяСобственность).GetProperty("РазмерДоли");
        if (property != null)
        {
          result.Add(new ObjectPropertyDescriptor(property));
        }
      }
      else if (this.ВидСобственности == ВидСобственности.Совместная)
      {
        var property = typeof(СовместнаяСобственность).GetProperty("ИныеЛица");
        if (property != null)
        {
          result.Add(new ObjectPropertyDescriptor(property, new Attribute[] { new КодAttribute("иныелица") }, new object[0]));
        }
      }
      return result;
    }

    protected override void OnPropertyChanged(
      DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      // Only ВидСобственностиДляПечати is raised here; no change notice is raised for the second
      // print variant.
      if (ReferenceEquals(e.Property, СвойствоВидСобственности) || ReferenceEquals(e.Property, СвойствоРазмерДоли))
      {
        this.OnPropertyChanged("ВидСобственностиДляПечати");
      }
    }

    private void OnCollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs e)
    {
      // The sender check ignores events from any collection other than the current one.
      if (ReferenceEquals(sender, this.ИныеЛица))
      {
        this.OnPropertyChanged("ИныеЛица");
        this.OnPropertyChanged("ВидСобственностиДляПечати");
      }
    }
  }
}
