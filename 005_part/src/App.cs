using System.Windows;

namespace БК
{
    /// <summary>
    /// Приложение: параметры запуска, которые читает модель данных
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Возвращает признак сохранения пакета простым XML (а не в формате .xsb)
        /// </summary>
        public static bool IsXml { get; private set; }

        /// <summary>
        /// Возвращает признак загрузки образов страниц (*.tif) из папки открываемого пакета
        /// </summary>
        public bool RawImages { get; private set; }
    }
}
