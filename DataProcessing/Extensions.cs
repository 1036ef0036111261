using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Методы расширения для строк, перечислений, исключений и коллекций.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Обрезает пробелы по краям; null остаётся null.
        /// </summary>
        public static string TrimIfNotNull(this string value)
        {
            return value == null ? null : value.Trim();
        }

        /// <summary>
        /// Делает первую букву строки заглавной, остальное не меняет.
        /// </summary>
        public static string ToUpLetrString(this string value)
        {
            return string.IsNullOrEmpty(value) ? value : char.ToUpper(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// Атрибуты <typeparamref name="T"/> поля перечисления, соответствующего значению.
        /// </summary>
        public static IEnumerable<T> GetCustomAttributes<T>(this Enum value) where T : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field == null ? Enumerable.Empty<T>() : field.GetCustomAttributes<T>(false);
        }

        /// <summary>
        /// Атрибуты <typeparamref name="T"/> члена типа.
        /// </summary>
        public static IEnumerable<T> GetCustomAttributes<T>(this MemberInfo member, bool inherit) where T : Attribute
        {
            return member.GetCustomAttributes(typeof(T), inherit).Cast<T>();
        }

        /// <summary>
        /// Первый атрибут <typeparamref name="T"/> члена типа или null.
        /// </summary>
        public static T GetCustomAttribute<T>(this MemberInfo member, bool inherit) where T : Attribute
        {
            return member.GetCustomAttributes<T>(inherit).FirstOrDefault();
        }

        /// <summary>
        /// Описание значения перечисления из <see cref="DescriptionAttribute"/>, а без него — имя значения.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var description = value.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault();
            return description == null ? value.ToString() : description.Description;
        }

        /// <summary>
        /// Текст исключения со стеком вызовов и вложенными исключениями.
        /// </summary>
        public static string ToString(this Exception exception, IFormatProvider provider)
        {
            return string.Format(provider, "{0}", exception);
        }

        /// <summary>
        /// Добавляет элементы в коллекцию.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Добавляет элемент, если он не null.
        /// </summary>
        public static void AddIfNotNull<T>(this ICollection<T> collection, T item)
        {
            if (item != null)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Заменяет первый элемент, удовлетворяющий условию, или добавляет элемент в конец.
        /// </summary>
        public static void AddOrReplace<T>(this IList<T> list, T item, Func<T, bool> predicate)
        {
            var index = list.IndexOf(predicate);
            if (index == -1)
            {
                list.Add(item);
            }
            else
            {
                list[index] = item;
            }
        }

        /// <summary>
        /// Индекс первого элемента, удовлетворяющего условию, или -1.
        /// </summary>
        public static int IndexOf<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Удаляет из списка описатели свойства с заданным именем.
        /// </summary>
        public static void RemoveDescriptor(this IList<PropertyDescriptor> descriptors, string name)
        {
            for (var i = descriptors.Count - 1; i >= 0; i--)
            {
                if (descriptors[i].Name == name)
                {
                    descriptors.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Объединение двух последовательностей без повторов.
        /// </summary>
        public static IEnumerable<T> Union<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            return Enumerable.Union(first, second);
        }
    }
}
