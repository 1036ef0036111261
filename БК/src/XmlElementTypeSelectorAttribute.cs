/*
 * Declares a repeatable attribute that pairs an XPath condition, expected to yield a boolean, with
 * a type, optional constructor arguments and an ordering position; each PersonalInfo selector, for
 * example, matches one Тип value to one document class.
 */
using System;
using System.Linq;

namespace БК
{
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    internal class XmlElementTypeSelectorAttribute : System.Attribute
    {
        protected Guid InstanceId;
        /// <summary>
        /// Позиция атрибута в последовательности атрибутов свойства;
        /// если 0, то применяется порядок атрибутов в коде
        /// </summary>
        public int Order {
            get;
            set;
        }
        /// <summary>
        /// xpath выражение, возвращающее boolean
        /// </summary>
        public string Condition { get; private set; }
        /// <summary>
        /// Тип реализации условия
        /// </summary>
        public Type Type { get; set; }
        public object[] Arguments { get; set; }
        public XmlElementTypeSelectorAttribute(int order, string condition, Type type, params object[] args)
        {
            Condition = condition;
            Type = type;
            // A fresh Guid per instance backs TypeId, so several selectors on one member are not
            // merged as duplicates.
            InstanceId = Guid.NewGuid();
            Arguments = args;
            Order = order;
        }
        /// <summary>
        /// Условие для класса type, создаваемого с аргументами конструктора args
        /// </summary>
        public XmlElementTypeSelectorAttribute(Type type, string condition, params Type[] args)
            : this(0, condition, type, args.Cast<object>().ToArray())
        {
        }
        /// <summary>
        /// Equality looks only at Condition and Type, ignoring Order and Arguments.
        /// </summary>
        public override bool Equals(object other)
        {
            return other != null && other is XmlElementTypeSelectorAttribute && ((XmlElementTypeSelectorAttribute)other).Condition == Condition && ((XmlElementTypeSelectorAttribute)other).Type == Type;
        }
        public override int GetHashCode()
        {
            // A null Condition or Type contributes 0.
            return Combine(Condition != null ? Condition.GetHashCode() : 0, Type != null ? Type.GetHashCode() : 0);
        }
        internal static int Combine(int h1, int h2)
        {
            // Computes h1 * 33 XOR h2; for h1 = 2 and h2 = 5 this gives 66 ^ 5 = 71.
            return ((h1 << 5) + h1) ^ h2;
        }
        public override object TypeId
        {
            get
            {
                return InstanceId;
            }
        }
    }
}
