/*
 * Keeps page layout settings in one process-wide store of objects keyed by string, loaded once
 * from the application setting Страницы in the static constructor and written back as XML by Save.
 * Pages read and write values through the indexer and call Save to persist them. When the setting
 * is absent or its XML cannot be deserialized, an empty store is used instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ObjectModel.DataProcessing;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;

namespace БК.Страницы
    {
    public class Настройки : SerializableObject
        {

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);


        /// <summary>
        /// Deserializes from the document's outer XML; unlike the string overload, any error
        /// reaches the caller.
        /// </summary>
        private static Настройки Load(XmlDocument source)
            {
            var serializer = new XmlSerializer(typeof(Настройки));
            using (var reader = new StringReader(source.OuterXml))
                using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings() { IgnoreComments = true, IgnoreWhitespace = true, IgnoreProcessingInstructions = true }))
                    {
                    return (Настройки)serializer.Deserialize(xmlReader);
                    }
            }

        /// <summary>
        /// Any deserialization failure yields null, which the static constructor turns into an
        /// empty store.
        /// </summary>
        private static Настройки Load(String source)
            {
            try
                {
                var serializer = new XmlSerializer(typeof(Настройки));
                using (var reader = new StringReader(source))
                    using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings() { IgnoreComments = true, IgnoreWhitespace = true, IgnoreProcessingInstructions = true }))
                        {
                        return (Настройки)serializer.Deserialize(xmlReader);
                        }
                }
            catch
                {
                return null;
                }
            }

        public static Настройки ТекущиеНастройки { get; private set; }

        /// <summary>
        /// Runs before the first use of ТекущиеНастройки, so the store is never null: missing or
        /// unreadable XML falls back to a new Настройки.
        /// </summary>
        static Настройки()
            {
            var source = Properties.Settings.Default.Страницы;
            if (source == null)
                {
                Logger.InfoFormat("Настройки не найдены");
                ТекущиеНастройки = new Настройки();
                return;
                }
            Logger.InfoFormat("Настройки найдены");
            Logger.DebugFormat("Настройки найдены:\"{0}\"", source);
            ТекущиеНастройки = Load(source) ?? new Настройки();
            }

        public Настройки()
            {
            Данные = new SortedDictionary<String, Object>();
            }

        public SortedDictionary<String, Object> Данные { get; set; }

        /// <summary>
        /// A missing key reads as null, so callers check both presence and type; reads and writes
        /// lock on the dictionary instance.
        /// </summary>
        [XmlIgnore]
        public Object this[String key]
            {
            get
                {
                lock (Данные)
                    {
                    Object value;
                    return Данные.TryGetValue(key, out value) ? value : null;
                    }
                }
            set
                {
                lock (Данные)
                    {
                    Данные[key] = value;
                    }
                }
            }

        /// <summary>
        /// Serializes the whole store to XML, puts it in the Страницы setting and persists the
        /// settings; any exception is logged as a warning and not rethrown, so a failed save does
        /// not stop the calling page.
        /// </summary>
        internal void Save()
            {
            try
                {
                String source = this.ToXml().OuterXml;
                Logger.DebugFormat("Настройки для сохранения:\"{0}\"", source);
                Properties.Settings.Default["Страницы"] = source;
                Logger.InfoFormat("Настройки сохранены.");
                lock (Properties.Settings.Default)
                    {
                    Properties.Settings.Default.Save();
                    }
                }
            catch (Exception ex)
                {
                Logger.WarnFormat("{0}", ex.ToString(null));
                }
            }

        }
    }
