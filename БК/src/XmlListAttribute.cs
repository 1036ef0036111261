using System;
using System.Collections;

namespace БК
{
    /// <summary>
    /// Аннотация свойства объекта класса <see cref="SerializableObject"/>
    /// <para>Данная аннотация указывает, что</para>
    /// <para>-- каждый item в списке сериализуется элементом, тип которого указан в атрибуте <see cref="Type"/></para>
    /// </summary>
    /// Существующие реализации <c>IList</c> не позволяют использовать <c>XmlElementAttribute</c>, <c>XmlArrayItemAttribute</c>, <c>XmlChoiceIdentifierAttribute</c> 
    /// вместе с <c>XmlSpecialWriteAttribute</c>.
    /// <para xml:space="preserve">
    /// <see href="http://msdn.microsoft.com/en-us/library/bb339051.aspx"/>
    /// <see href="http://msdn.microsoft.com/en-us/library/system.xml.serialization.xmlarrayitemattribute.aspx"/>
    /// </para>
    internal class XmlListAttribute : Attribute
    {
        /// <summary>
        /// Element type used for every item of the annotated list. It is set only by the
        /// constructor, which accepts whatever type is passed.
        /// </summary>
        public Type Type { get; private set; }
        
        public XmlListAttribute(Type type)
        {
            Type = type;
        }
        
    }
}
