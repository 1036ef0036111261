/*
 * Supplies expandable type converters for property editors and a PropertyDescriptor that reads and
 * writes through reflection on a PropertyInfo. The descriptor merges the property's own attributes
 * with extra ones, passes an optional index for indexed properties, and raises ValueChanged after
 * each write.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Преобразователь, показывающий вложенный объект или коллекцию в редакторах свойств как раскрываемый объект.
    /// </summary>
    public class ObjectConverter : ExpandableObjectConverter
    {
    }

    /// <summary>
    /// Преобразователь для объектов зависимости (раскрываемый, как <see cref="ObjectConverter"/>).
    /// </summary>
    public class DependencyObjectConverter : ObjectConverter
    {
    }

    /// <summary>
    /// Описатель свойства по <see cref="PropertyInfo"/> (в том числе свойства интерфейса) с дополнительными атрибутами.
    /// </summary>
    public class ObjectPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyInfo property;
        private readonly object[] index;

        public ObjectPropertyDescriptor(PropertyInfo property)
            : this(property, new Attribute[0])
        {
        }

        public ObjectPropertyDescriptor(PropertyInfo property, Attribute[] attributes)
            : this(property, attributes, null)
        {
        }

        /// <summary>
        /// Attributes declared on the property come first, then the extra ones;
        /// GetCustomAttributes(true) also takes inherited attributes.
        /// </summary>
        public ObjectPropertyDescriptor(PropertyInfo property, Attribute[] attributes, object[] index)
            : base(property.Name, property.GetCustomAttributes(true).Cast<Attribute>().Concat(attributes).ToArray())
        {
            this.property = property;
            // index stays null for ordinary properties; for an indexer it holds the arguments
            // passed on each get and set.
            this.index = index;
        }

        public override Type ComponentType
        {
            get { return property.DeclaringType; }
        }

        public override Type PropertyType
        {
            get { return property.PropertyType; }
        }

        public override bool IsReadOnly
        {
            get { return !property.CanWrite; }
        }

        public override object GetValue(object component)
        {
            return property.GetValue(component, index);
        }

        public override void SetValue(object component, object value)
        {
            // Listeners added through AddValueChanged are notified only after the value is stored.
            property.SetValue(component, value, index);
            OnValueChanged(component, EventArgs.Empty);
        }

        /// <summary>
        /// Reset is never offered, so ResetValue does nothing and ShouldSerializeValue reports
        /// every value as worth saving.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }
    }
}
