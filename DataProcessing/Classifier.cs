using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Именованный список значений (классификатор), читаемый из XML-файла рядом с программой:
    /// &lt;Классификаторы&gt;&lt;Классификатор Имя="Имена"&gt;&lt;Элемент Id="1" Value="Иван" Sex="М"/&gt;…
    /// </summary>
    public class Classifier : IEnumerable<ClassifierItem>
    {
        /// <summary>
        /// Файл классификаторов по умолчанию.
        /// </summary>
        private const string DefaultFile = "Classifiers.xml";

        private Classifier(IEnumerable<ClassifierItem> items)
        {
            Items = items.ToList();
        }

        /// <summary>
        /// Элементы классификатора.
        /// </summary>
        public IList<ClassifierItem> Items { get; private set; }

        /// <summary>
        /// Загружает классификатор с именем <paramref name="name"/> из файла <paramref name="file"/>
        /// (по умолчанию <see cref="DefaultFile"/>; относительный путь — от папки программы).
        /// Нет файла или списка — классификатор пуст.
        /// </summary>
        public static Classifier Load(string name, string file)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file ?? DefaultFile);
            if (!File.Exists(path))
            {
                return new Classifier(Enumerable.Empty<ClassifierItem>());
            }
            var list = XDocument.Load(path).Root.Elements("Классификатор")
                .FirstOrDefault(i => (string)i.Attribute("Имя") == name);
            return new Classifier(list == null
                ? Enumerable.Empty<ClassifierItem>()
                : list.Elements("Элемент").Select(i => new ClassifierItem(i)));
        }

        public IEnumerator<ClassifierItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Элемент классификатора.
    /// </summary>
    public class ClassifierItem
    {
        public ClassifierItem(XElement element)
        {
            RawXElement = element;
        }

        /// <summary>
        /// Код элемента.
        /// </summary>
        public string Id
        {
            get { return (string)RawXElement.Attribute("Id"); }
        }

        /// <summary>
        /// Значение элемента.
        /// </summary>
        public string Value
        {
            get { return (string)RawXElement.Attribute("Value"); }
        }

        /// <summary>
        /// Исходный XML элемента с дополнительными атрибутами (например, Sex).
        /// </summary>
        public XElement RawXElement { get; private set; }
    }
}
