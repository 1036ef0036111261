// Заменитель внешней программы сравнения пакетов справок (Settings.ComparerPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Comparer
{
    /// <summary>
    /// Сравнивает два файла пакета справок и выводит, где они различаются:
    /// по справкам и путям атрибутов — значение в файле 1 и в файле 2, добавленные и удаленные элементы.
    /// Запуск, как его делает главное окно программы: Comparer.exe "файл 1" "файл 2".
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int результат;
            if (args.Length != 2)
            {
                Console.WriteLine("Использование: Comparer \"файл 1\" \"файл 2\"");
                результат = 2;
            }
            else
            {
                Console.WriteLine("Файл 1: {0}", args[0]);
                Console.WriteLine("Файл 2: {0}", args[1]);
                Console.WriteLine();
                try
                {
                    var различия = new List<string>();
                    var пакет = Загрузить(args[0]).Root;
                    СравнитьАтрибуты(пакет, Загрузить(args[1]).Root, пакет.Name.LocalName, различия);
                    различия.ForEach(Console.WriteLine);
                    Console.WriteLine(различия.Count == 0 ? "Различий нет." : string.Format("Различий: {0}.", различия.Count));
                    результат = различия.Count == 0 ? 0 : 1;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Ошибка: {0}", e.Message);
                    результат = 2;
                }
            }
            if (!Console.IsInputRedirected)
            {
                Console.WriteLine("Нажмите любую клавишу...");
                Console.ReadKey(true);
            }
            return результат;
        }

        /// <summary>
        /// Читает файл пакета, как Пакет.Load: XML или XML в кодировке UTF-32, записанный в Base64 (.xsb).
        /// </summary>
        private static XDocument Загрузить(string файл)
        {
            string source;
            using (var s = new StreamReader(файл))
            {
                source = s.ReadToEnd();
            }
            try
            {
                return XDocument.Parse(source);
            }
            catch
            {
                return XDocument.Parse(Encoding.UTF32.GetString(Convert.FromBase64String(source)));
            }
        }

        /// <summary>
        /// Сравнивает атрибуты &lt;Атрибут Имя="…"&gt; двух объектов.
        /// </summary>
        private static void СравнитьАтрибуты(XElement объект1, XElement объект2, string путь, List<string> различия)
        {
            var атрибуты1 = Атрибуты(объект1);
            var атрибуты2 = Атрибуты(объект2);
            foreach (var имя in атрибуты1.Keys.Union(атрибуты2.Keys))
            {
                XElement атрибут1, атрибут2;
                атрибуты1.TryGetValue(имя, out атрибут1);
                атрибуты2.TryGetValue(имя, out атрибут2);
                var путьАтрибута = путь + "/" + имя;
                if (атрибут1 == null || атрибут2 == null)
                {
                    различия.Add(string.Format("{0}: {1} {2}", путьАтрибута, атрибут1 == null ? "добавлено" : "удалено", Описание(атрибут1 ?? атрибут2)));
                }
                else if (!атрибут1.HasElements && !атрибут2.HasElements)
                {
                    if (атрибут1.Value != атрибут2.Value)
                    {
                        различия.Add(string.Format("{0}: \"{1}\" -> \"{2}\"", путьАтрибута, атрибут1.Value, атрибут2.Value));
                    }
                }
                else
                {
                    СравнитьЭлементы(атрибут1.Elements().ToList(), атрибут2.Elements().ToList(), путьАтрибута, различия);
                }
            }
        }

        /// <summary>
        /// Сравнивает вложенные объекты или элементы коллекции по порядку.
        /// </summary>
        private static void СравнитьЭлементы(List<XElement> элементы1, List<XElement> элементы2, string путь, List<string> различия)
        {
            for (var i = 0; i < Math.Max(элементы1.Count, элементы2.Count); i++)
            {
                var элемент1 = i < элементы1.Count ? элементы1[i] : null;
                var элемент2 = i < элементы2.Count ? элементы2[i] : null;
                if (элемент1 != null && элемент2 != null && элемент1.Name == элемент2.Name)
                {
                    СравнитьАтрибуты(элемент1, элемент2, путь + "/" + Название(элемент1, i), различия);
                    continue;
                }
                if (элемент1 != null)
                {
                    различия.Add(string.Format("{0}/{1}: удалено {2}", путь, Название(элемент1, i), Описание(элемент1)));
                }
                if (элемент2 != null)
                {
                    различия.Add(string.Format("{0}/{1}: добавлено {2}", путь, Название(элемент2, i), Описание(элемент2)));
                }
            }
        }

        private static Dictionary<string, XElement> Атрибуты(XElement объект)
        {
            var атрибуты = new Dictionary<string, XElement>();
            foreach (var атрибут in объект.Elements("Атрибут"))
            {
                атрибуты[(string)атрибут.Attribute("Имя")] = атрибут;
            }
            return атрибуты;
        }

        /// <summary>
        /// Название элемента в пути: имя и номер, для справки — на кого она заполняется.
        /// </summary>
        private static string Название(XElement элемент, int индекс)
        {
            var на = элемент.Elements("Атрибут").FirstOrDefault(a => (string)a.Attribute("Имя") == "ЗаполняетсяНа");
            return string.Format("{0}[{1}]{2}", элемент.Name.LocalName, индекс + 1, на == null ? null : " (" + на.Value + ")");
        }

        /// <summary>
        /// Краткое описание значения: текст или первые заполненные атрибуты объекта.
        /// </summary>
        private static string Описание(XElement элемент)
        {
            if (!элемент.HasElements)
            {
                return "\"" + элемент.Value + "\"";
            }
            var значения = элемент.Descendants("Атрибут").Where(a => !a.HasElements && a.Value.Length > 0).Take(4)
                .Select(a => (string)a.Attribute("Имя") + "=\"" + a.Value + "\"");
            return "(" + string.Join(", ", значения) + ")";
        }
    }
}
