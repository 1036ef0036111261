/*
 * Empty XML-root document class deriving from SerializableObject, adding no members.
 */
using System.Xml.Serialization;

namespace БК
{
    [XmlRoot]
    public class Документ : SerializableObject
    {
        public Документ()
        {
        }
    }
}
