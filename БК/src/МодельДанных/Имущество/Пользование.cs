/*
 * Describes how a piece of property (the Имущество value) is used: the type of use, its start and
 * end, and its basis. Two computed strings assemble the type and the period into text for printing
 * and display. The object also puts the property's own descriptors in its own property list, so
 * one grid edits both objects. When Имущество is replaced, the nested descriptors are rebuilt and
 * the change subscription moves from the old object to the new one. Change events from the inner
 * object are raised again under this object's name, and validation includes the inner object's
 * messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.ObjectModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using БК.МодельДанных.Управление;
using log4net;

namespace БК.МодельДанных.Имущество
{
  using System.ObjectModel.DataProcessing;

  /// <summary>
  /// Представляет порядок пользования имуществом
  /// </summary>
  /// <typeparam name="T">Тип исходного объекта</typeparam>
  [XmlRoot("Пользование")]
  public class Пользование<T> : SerializableObject where T : Имущество
  {
    /// <summary>
    /// The logger name includes the closed generic argument, so each T gets its own logger.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(string.Format("Пользование<{0}>", typeof(T).Name));
    /// <summary>
    /// Представляет свойство <see cref="Имущество"/>
    /// </summary>
    private static readonly DependencyProperty СвойствоИмущество = DependencyProperty.Register(
      "Имущество", typeof(T), typeof(Пользование<T>), new PropertyMetadata(null));
    /// <summary>
    /// Представляет свойство <see cref="ВидПользования"/>
    /// </summary>
    private static readonly DependencyProperty СвойствоВидПользования = DependencyProperty.Register(
      "ВидПользования", typeof(string), typeof(Пользование<T>), new PropertyMetadata(""));
    /// <summary>
    /// Представляет свойство <see cref="Начало"/>
    /// </summary>
    private static readonly DependencyProperty СвойствоНачало = DependencyProperty.Register(
      "Начало", typeof(uint?), typeof(Пользование<T>), new PropertyMetadata(null));
    /// <summary>
    /// Представляет свойство <see cref="Конец"/>
    /// </summary>
    private static readonly DependencyProperty СвойствоКонец = DependencyProperty.Register(
      "Конец", typeof(string), typeof(Пользование<T>), new PropertyMetadata(null));

    /// <summary>
    /// Получает или задает имущество
    /// </summary>
    [Browsable(false), DispId(1004), XmlIgnore]
    public T Имущество
    {
      get { return (T)GetValue(СвойствоИмущество); }
      set { SetValue(СвойствоИмущество, value); }
    }

    /// <summary>
    /// Получает или задает вид пользования
    /// </summary>
    [Классификатор("Пользование:ВидПользования"), DispId(100), DisplayName("Вид пользования")]
    public string ВидПользования
    {
      get { return (string)GetValue(СвойствоВидПользования); }
      set { SetValue(СвойствоВидПользования, value); }
    }

    /// <summary>
    /// Начало пользования
    /// </summary>
    [DisplayName("Начало пользования"), DispId(101)]
    public uint? Начало
    {
      get { return (uint?)GetValue(СвойствоНачало); }
      set { SetValue(СвойствоНачало, value); }
    }

    /// <summary>
    /// Окончание пользования
    /// </summary>
    [DisplayName("Окончание пользования"), DispId(102)]
    public string Конец
    {
      get { return (string)GetValue(СвойствоКонец); }
      set { SetValue(СвойствоКонец, value); }
    }

    /// <summary>
    /// Получает значение, определяющее вид и сроки пользования имуществом для печати
    /// </summary>
    [Browsable(false), Хранение(false)]
    public string ВидИСрокиПользованияДляПечати
    {
      get
      {
        var builder = new StringBuilder();
        builder.Append(ВидПользования);
        // Start is written only when it is neither null nor zero, and end only when it is not
        // null; an empty end string still appends " по ".
        if ((Начало != 0 && Начало != null) || Конец != null)
        {
          if (Начало != 0 && Начало != null)
          {
            if (Начало != null)
            {
              builder.AppendFormat(" с {0} г.", Начало);
            }
          }
          if (Конец != null)
          {
            // The pattern is not anchored, so any end text containing four digits in a row is
            // treated as a year and gets " г.". For example, type "X", start 12 and end "1234"
            // give "X с 12 г. по 1234 г.", while end "abc" gives "X с 12 г. по abc".
            if (Regex.IsMatch(Конец, "[0-9]{4,4}"))
              builder.AppendFormat(" по {0} г.", Конец);
            else
              builder.AppendFormat(" по {0}", Конец);
          }
        }
        return builder.ToString();
      }
    }

    /// <summary>
    /// Получает значение, определяющее вид и сроки пользования имуществом для отображения
    /// </summary>
    [Browsable(false), XmlIgnore]
    public string ВидИСрокиПользованияДляОтображения
    {
      get
      {
        var builder = new StringBuilder();
        builder.Append(ВидПользования);
        // Same assembly as the print variant; this copy carries XmlIgnore, while the print copy is
        // marked Хранение(false).
        if ((Начало != 0 && Начало != null) || Конец != null)
        {
          if (Начало != 0 && Начало != null)
          {
            if (Начало != null)
            {
              builder.AppendFormat(" с {0} г.", Начало);
            }
          }
          if (Конец != null)
          {
            if (Regex.IsMatch(Конец, "[0-9]{4,4}"))
              builder.AppendFormat(" по {0} г.", Конец);
            else
              builder.AppendFormat(" по {0}", Конец);
          }
        }
        return builder.ToString();
      }
    }

    /// <summary>
    /// Для печати
    /// </summary>
    [Печать, Browsable(false), Хранение(false)]
    public string НаименованиеНедвижимогоИмуществаСПояснением
    {
      get
      {
        // Returns null when there is no property or it is not real estate. A land plot gets the
        // "Земельный участок. " prefix before the property's own text.
        var имущество = this.Имущество as НедвижимоеИмущество;
        if (имущество == null)
          return null;
        return имущество.ВидНедвижимогоИмущества == ВидНедвижимогоИмущества.ЗемельныйУчасток ?
          string.Format("Земельный участок. {0}", имущество.НаименованиеНедвижимогоИмуществаСПояснением) :
          имущество.НаименованиеНедвижимогоИмуществаСПояснением;
      }
    }

    /// <summary>
    /// Основание пользования
    /// </summary>
    [DisplayName("Основание пользования"), DispId(103)]
    public string ОснованиеПользования { get; set; }

    /// <summary>
    /// Descriptors of the current Имущество object. This stays null until Имущество is first set,
    /// and is rebuilt whenever Имущество changes or raises PropertyChanged.
    /// </summary>
    private IList<PropertyDescriptor> NestedProperties;

    public override IList<PropertyDescriptor> GetProperties(
      Attribute[] attributes)
    {
      var result = base.GetProperties(attributes);
      // Appends the inner object's descriptors after this object's own, so both appear in one
      // list.
      result.AddRange(NestedProperties);
      if (this.Имущество is НедвижимоеИмущество)
      {
        var имущество = this.Имущество as НедвижимоеИмущество;
        if (имущество.ВидНедвижимогоИмущества == ВидНедвижимогоИмущества.ЗемельныйУчасток)
        {
          // For a land plot, the inner descriptor named after
          // СвойствоНеПредусмотреноУказаниеПлощади is rebuilt through CreateDescriptor, with every
          // BrowsableAttribute removed from its attributes. It keeps its position in the list.
          var descriptor = result.FirstOrDefault(i => i.Name == НедвижимоеИмущество.СвойствоНеПредусмотреноУказаниеПлощади.Name);
          if (descriptor != null)
          {
            var index = result.IndexOf(descriptor);
            var attrs = descriptor.Attributes.OfType<Attribute>().Where(i => !(i is BrowsableAttribute)).ToList();
            result[index] = CreateDescriptor(descriptor, attrs);
          }
        }
      }
      return result;
    }

    protected override object GetPropertyOwner(
      PropertyDescriptor pd)
    {
      // A descriptor from the nested list belongs to Имущество, so reads and writes through it
      // must target that object and not this one.
      if (NestedProperties != null && NestedProperties.IndexOf(pd) != -1)
      {
        return this.Имущество;
      }
      return base.GetPropertyOwner(pd);
    }

    protected override void OnPropertyChanged(
      DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      if (ReferenceEquals(e.Property, СвойствоИмущество))
      {
        // On a real replacement, the nested descriptors are recomputed and the PropertyChanged
        // handler is moved from the old object to the new one. This keeps exactly one
        // subscription, on the current object.
        if (!ReferenceEquals(e.OldValue, e.NewValue))
        {
          NestedProperties = ResolveNestedProperties(e.NewValue);
          if (e.OldValue is System.ComponentModel.INotifyPropertyChanged)
            ((System.ComponentModel.INotifyPropertyChanged)e.OldValue).PropertyChanged -= OnPropertyChanged;
          if (e.NewValue is System.ComponentModel.INotifyPropertyChanged)
            ((System.ComponentModel.INotifyPropertyChanged)e.NewValue).PropertyChanged += OnPropertyChanged;
        }
      }
      else if (ReferenceEquals(e.Property, СвойствоВидПользования))
      {
        // The two computed strings depend on the type of use, so their listeners are told to
        // re-read them.
        this.OnPropertyChanged("ВидИСрокиПользованияДляПечати");
        this.OnPropertyChanged("ВидИСрокиПользованияДляОтображения");
      }
      else if (ReferenceEquals(e.Property, СвойствоНачало) ||
        ReferenceEquals(e.Property, СвойствоКонец))
      {
        // Start and end also feed both computed strings.
        this.OnPropertyChanged("ВидИСрокиПользованияДляПечати");
        this.OnPropertyChanged("ВидИСрокиПользованияДляОтображения");
      }
    }

    private void OnPropertyChanged(
      object sender,
      PropertyChangedEventArgs e)
    {
      // Only events from the current Имущество rebuild the nested descriptors. Every event is then
      // raised again from this object under the same property name.
      if (ReferenceEquals(sender, this.Имущество))
      {
        NestedProperties = ResolveNestedProperties(this.Имущество);
      }
      OnPropertyChanged(this, e.PropertyName);
    }

    protected override void OnPropertyChanged(
      object sender,
      string propertyName)
    {
      base.OnPropertyChanged(sender, propertyName);
    }

    /// <summary>
    /// Фильтрует атрибуты
    /// </summary>
    /// <param name="attributes">Исходный набор атрибутов</param>
    /// <returns>Отфильрованный набор атрибутов</returns>
    protected override IList<Attribute> FilterAttributes(
      IList<Attribute> attributes)
    {
      // When Имущество is set, any existing DescriptionAttribute is replaced, or else one is
      // added. Its text is "Пользование: " plus the object's description, or just "Пользование"
      // when that description is empty.
      var descriptionIndex = attributes.IndexOf(i => i is DescriptionAttribute);
      if (this.Имущество != null)
      {
        var description = GetDescriptionForObject(this.Имущество);
        var attribute = new DescriptionAttribute(string.IsNullOrEmpty(description) ?
          "Пользование" : string.Format("Пользование: {0}", description));
        if (descriptionIndex != -1)
        {
          attributes[descriptionIndex] = attribute;
        }
        else
        {
          attributes.Add(attribute);
        }
      }
      return base.FilterAttributes(attributes);
    }

    private IList<PropertyDescriptor> ResolveNestedProperties(
      object source)
    {
      // For real estate, the inner НаименованиеНедвижимогоИмуществаСПояснением is dropped, because
      // this class exposes its own property of that name with the land plot prefix.
      var collection = TypeDescriptor.GetProperties(source).Cast<PropertyDescriptor>().ToList();
      if (source is НедвижимоеИмущество)
      {
        RemoveDescriptor(collection, "НаименованиеНедвижимогоИмуществаСПояснением");
      }
      return collection;
    }

    public override string getFrendlyName()
    {
      // Real estate gives "base name (terms, property name)"; any other property gives "property
      // name (terms)". Both use the print form of the terms.
      if (this.Имущество == null)
        return base.getFrendlyName();
      if (this.Имущество.ВидИмущества == ВидИмущества.НедвижимоеИмущество)
        return string.Format("{0} ({1}, {2})", base.getFrendlyName(), ВидИСрокиПользованияДляПечати, this.Имущество.НаименованиеИмущества);
      else
        return string.Format("{0} ({1})", this.Имущество.НаименованиеИмущества, ВидИСрокиПользованияДляПечати);
    }

    public override Tuple<DataErrorInfoState, string, string, object>[] Validate(
      Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null)
    {
      // Messages from the base validation come first, followed by the inner property's messages
      // when it is set.
      var messages = new List<Tuple<DataErrorInfoState, string, string, object>>();
      messages.AddRange(base.Validate(context));
      if (this.Имущество != null)
      {
        messages.AddRange(this.Имущество.Validate(context));
      }
      return messages.ToArray();
    }
  }
}
