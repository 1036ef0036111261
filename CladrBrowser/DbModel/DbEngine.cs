using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;
using log4net;

namespace CladrBrowser.DbModel
{
    /// <summary>
    /// Локальная база адресов КЛАДР. Загружается в фоне при первом обращении к <see cref="Singletone"/>.
    /// </summary>
    public class DbEngine
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DbEngine).Name);

        /// <summary>
        /// The first read of Singletone creates the instance and starts loading on the thread pool,
        /// and Lazy makes sure this happens once. загрузка is set before the instance is returned,
        /// so CheckAddress always has a task to continue from.
        /// </summary>
        private static readonly Lazy<DbEngine> Экземпляр = new Lazy<DbEngine>(() =>
        {
            var база = new DbEngine();
            база.загрузка = Task.Run(() => база.Загрузить());
            return база;
        });

        private Task загрузка;

        public static DbEngine Singletone
        {
            get { return Экземпляр.Value; }
        }

        /// <summary>
        /// База загружена и готова к использованию.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Загрузить базу не удалось.
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// Загрузка базы завершена (успешно или с ошибкой); вызывается через <see cref="Context"/>.
        /// </summary>
        public static event Action OnLoaded;

        /// <summary>
        /// Диспетчер, через который вызываются обработчики <see cref="OnLoaded"/>.
        /// </summary>
        public static Dispatcher Context { get; set; }

        /// <summary>
        /// Корень КЛАДР (страна); его подчинённые — регионы.
        /// </summary>
        internal Объект Корень { get; private set; } = new Объект();

        /// <summary>
        /// Runs on a pool thread. Every exception is caught here, so загрузка always completes
        /// without a fault, and OnLoaded is raised after both success and failure.
        /// </summary>
        private void Загрузить()
        {
            try
            {
                using (var поток = typeof(DbEngine).Assembly.GetManifestResourceStream("CladrBrowser.kladr.xml"))
                {
                    // Корень is replaced only after the whole file has been read. On failure the
                    // empty root from the initializer stays.
                    Корень = Объект.Прочитать(XElement.Load(поток));
                }
                IsLoaded = true;
            }
            catch (Exception e)
            {
                Logger.Error("Не удалось загрузить базу адресов", e);
                HasError = true;
            }
            // Raised after the flags are set, so handlers see the final state. Without a Context,
            // handlers run on the loading thread.
            Вызвать(Context, OnLoaded);
        }

        /// <summary>
        /// Запасной список регионов, когда база не загрузилась.
        /// </summary>
        public static void ApplyRegions(string[] regions)
        {
            Singletone.Корень.Подчиненные.AddRange(regions.Select(r => new Объект { Вид = "Регион", Наименование = r }));
        }

        /// <summary>
        /// Проверяет адрес по КЛАДР в фоне (после загрузки базы) и через <paramref name="dispatcher"/> выставляет
        /// Invalid и вызывает <paramref name="callback"/>. Без <paramref name="пометить"/> помечается и передаётся копия адреса.
        /// </summary>
        public static void CheckAddress(ИнтерфейсАдреса address, Action<ИнтерфейсАдреса> callback, bool пометить, Dispatcher dispatcher)
        {
            var копия = new АдресКладр(address);
            var результат = пометить ? address : копия;
            var база = Singletone;
            // Continues once loading ends, whatever the result. If the base did not load, invalid
            // stays false, so no address is marked invalid.
            база.загрузка.ContinueWith(t =>
            {
                var invalid = база.IsLoaded && !база.Классифицирован(копия);
                Вызвать(dispatcher, () =>
                {
                    результат.Invalid = invalid;
                    callback?.Invoke(результат);
                });
            });
        }

        /// <summary>
        /// Регион, район, город и улица найдены в КЛАДР, каждый внутри предыдущего. Адреса других стран не проверяются.
        /// </summary>
        public bool Классифицирован(ИнтерфейсАдреса адрес)
        {
            if (!string.IsNullOrWhiteSpace(адрес.Страна) && !Совпадает(адрес.Страна, Корень.Наименование))
            {
                return true;
            }
            var узел = Корень;
            foreach (var имя in new[] { адрес.Регион, адрес.Район, адрес.Город, адрес.Улица }.Where(и => !string.IsNullOrWhiteSpace(и)))
            {
                // Direct children are tried first, then everything below the node. An address that
                // omits a district still matches a city inside one. Все includes the node itself.
                узел = узел.Подчиненные.FirstOrDefault(о => Совпадает(о.Наименование, имя)) ?? узел.Все().FirstOrDefault(о => Совпадает(о.Наименование, имя));
                if (узел == null)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Совпадает(string а, string б)
        {
            // Null equals null. Surrounding spaces and letter case are ignored.
            return string.Equals(а?.Trim(), б?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null action means there are no handlers. With a null dispatcher the action runs at
        /// once on the calling thread; otherwise it is queued.
        /// </summary>
        private static void Вызвать(Dispatcher dispatcher, Action действие)
        {
            if (действие == null)
            {
                return;
            }
            if (dispatcher == null)
            {
                действие();
            }
            else
            {
                dispatcher.BeginInvoke(действие);
            }
        }
    }

    /// <summary>
    /// Объект КЛАДР: регион, район, город (населённый пункт) или улица.
    /// </summary>
    internal class Объект
    {
        public string Вид;
        public string Наименование;
        public string Индекс;
        public List<Объект> Подчиненные = new List<Объект>();

        /// <summary>
        /// Сам объект и все входящие в него.
        /// </summary>
        public IEnumerable<Объект> Все()
        {
            yield return this;
            foreach (var объект in Подчиненные.SelectMany(п => п.Все()))
            {
                yield return объект;
            }
        }

        public override string ToString()
        {
            return Наименование;
        }

        public static Объект Прочитать(XElement элемент)
        {
            return new Объект
            {
                Вид = элемент.Name.LocalName,
                Наименование = (string)элемент.Attribute("Имя"),
                Индекс = (string)элемент.Attribute("Индекс"),
                Подчиненные = элемент.Elements().Select(Прочитать).ToList()
            };
        }
    }
}
