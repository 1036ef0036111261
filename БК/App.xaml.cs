using System.IO;
using System.Reflection;
using System.Windows;
using log4net;

namespace БК
{
    /// <summary>
    /// Действие с файлом, заданным в командной строке
    /// </summary>
    public enum AppCommand
    {
        /// <summary>Только открыть</summary>
        None,
        /// <summary>Открыть и напечатать</summary>
        Print,
        /// <summary>Открыть и показать предварительный просмотр</summary>
        PrintPreview
    }

    /// <summary>
    /// Приложение: журнал и параметры командной строки.
    /// БК.exe [/print | /preview] [/draft] [/images] [/xml] [файл.xsb]
    /// </summary>
    public partial class App
    {
        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Возвращает файл пакета, заданный в командной строке
        /// </summary>
        public string Source { get; private set; }

        /// <summary>
        /// Возвращает признак открытия черновика (все справки пакета связываются со справкой на себя)
        /// </summary>
        public bool IsDraft { get; private set; }

        /// <summary>
        /// Возвращает действие с файлом из командной строки
        /// </summary>
        public AppCommand Command { get; private set; }

        /// <summary>
        /// Возвращает признак сохранения пакета простым XML (а не в формате .xsb)
        /// </summary>
        public static bool IsXml { get; private set; }

        /// <summary>
        /// Возвращает признак загрузки образов страниц (*.tif) из папки открываемого пакета
        /// </summary>
        public bool RawImages { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The log4net configuration is read first, so the start-up line below and any later
            // logging reach the configured appenders.
            log4net.Config.XmlConfigurator.Configure();
            // Switches are matched in any letter case. Any other argument, including an unknown
            // switch, becomes the package file. The last file given wins, as does the last of
            // /print and /preview.
            foreach (var arg in e.Args)
            {
                switch (arg.ToLowerInvariant())
                {
                    case "/print":
                        Command = AppCommand.Print;
                        break;
                    case "/preview":
                        Command = AppCommand.PrintPreview;
                        break;
                    case "/draft":
                        IsDraft = true;
                        break;
                    case "/images":
                        RawImages = true;
                        break;
                    case "/xml":
                        // Unlike the other options, IsXml is static, so code without a reference
                        // to the App instance can read it.
                        IsXml = true;
                        break;
                    default:
                        // Relative paths resolve against the current directory. A path with
                        // invalid characters throws here and stops start-up.
                        Source = Path.GetFullPath(arg);
                        break;
                }
            }
            Logger.InfoFormat("Запуск: {0}", string.Join(" ", e.Args));
            // Called after parsing, so Startup handlers and the first window already see Source,
            // Command and the flags.
            base.OnStartup(e);
        }
    }
}
