using System;

namespace БК
{
    /// <summary>
    /// Аннотация свойства объекта класса <see cref="SerializableObject"/>
    /// </summary>
    internal class XmlSpecialReadAttribute : System.Attribute
    {
        /// <summary>
        /// Marker attribute with no data, so only its presence matters.
        /// </summary>
        public XmlSpecialReadAttribute()
        {

        }

    }
}
