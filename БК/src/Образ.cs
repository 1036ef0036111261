using System;
using System.IO;

namespace БК
{
    public class Образ
    {
        /// <summary>
        /// Parses a fixed-position name such as "Т00201003+.tif": type Т, sheet 2+1=3, section 1,
        /// section page 3, and '+' marks it recognised.
        /// </summary>
        public Образ(String path)
        {
            if (!File.Exists(path)) return;
            Путь = path;
            var fileName = Path.GetFileName(path);
            // Shorter names keep only Путь. A missing file leaves every property unset.
            if (fileName == null || fileName.Length < 14) return;
            ТипОбраза = fileName[0].ToString();
            int result;
            var zeros = "0".ToCharArray();
            var strPart = fileName.Substring(1, 3).TrimStart(zeros);
            // A field of all zeros trims to empty and would not parse, so it is read as 0.
            if (strPart == "") strPart = "0";
            if (int.TryParse(strPart, out result))
                Лист = result + 1;
            strPart = (fileName.Substring(4, 2)).TrimStart(zeros);
            if (strPart == "") strPart = "0";
            if (int.TryParse(strPart, out result))
                Раздел = result;
            strPart = fileName.Substring(6, 3).TrimStart(zeros);
            if (strPart == "") strPart = "0";
            if (int.TryParse(strPart, out result))
                СтраницаРаздела = result;
            Распознан = (fileName[9] == '+');
        }
        /// <summary>
        /// Номер листа
        /// </summary>
        public int Лист { get; private set; }
        /// <summary>
        /// Номер части (если null - лист титульный или вложение)
        /// </summary>
        public int? Раздел { get; private set; }
        /// <summary>
        /// Номер страницы части (если null - лист титульный или вложения)
        /// </summary>
        public int? СтраницаРаздела { get; private set; }
        /// <summary>
        /// Путь к образу
        /// </summary>
        public string Путь { get; private set; }
        /// <summary>
        /// Образ уже распознан человеком
        /// </summary>
        public bool Распознан { get; private set; }
        /// <summary>
        /// Тип образа (Т, Р, В)
        /// </summary>
        public string ТипОбраза { get; private set; }

    }
}
