global using БК.Tools;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace БК.Tools
{
    /// <summary>
    /// Контекстные меню строк таблиц и внутренний буфер обмена записей
    /// </summary>
    public static class ContextMenuTools
    {
        /// <summary>
        /// Запись, помещённая в буфер командами «Копировать»/«Вырезать»
        /// </summary>
        static object Буфер;

        /// <summary>
        /// Пункт контекстного меню: заголовок, обработчик и ключ ресурса значка
        /// </summary>
        public class TMenuItem
        {
            public TMenuItem(string header, RoutedEventHandler click, string iconResourceKey = null)
            {
                Header = header;
                Click = click;
                IconResourceKey = iconResourceKey;
            }

            protected TMenuItem()
            {
            }

            public string Header { get; private set; }

            public RoutedEventHandler Click { get; private set; }

            public string IconResourceKey { get; private set; }
        }

        /// <summary>
        /// Разделитель пунктов меню
        /// </summary>
        public class TMenuSeparator : TMenuItem
        {
        }

        /// <summary>
        /// Создаёт контекстное меню без привязки к записи
        /// </summary>
        public static ContextMenu CreateContextMenu(params TMenuItem[] items)
        {
            // A null tag means handlers find no record in their item's Tag.
            return CreateContextMenu(null, items.ToList());
        }

        /// <summary>
        /// Создаёт контекстное меню; tag (запись строки) передаётся в Tag каждого пункта, откуда его берут обработчики
        /// </summary>
        public static ContextMenu CreateContextMenu(object tag, List<TMenuItem> items)
        {
            var menu = new ContextMenu();
            foreach (var item in items)
            {
                // A separator is a TMenuItem with no header or handler, so it must be checked
                // before the general case.
                if (item is TMenuSeparator)
                {
                    menu.Items.Add(new Separator());
                    continue;
                }
                var menuItem = new MenuItem { Header = item.Header, Tag = tag };
                menuItem.Click += item.Click;
                // A missing key, or a resource that is not an ImageSource, leaves the item without
                // an icon instead of throwing.
                var icon = item.IconResourceKey == null ? null : Application.Current.TryFindResource(item.IconResourceKey) as ImageSource;
                if (icon != null)
                {
                    menuItem.Icon = new Image { Source = icon, Width = 16, Height = 16 };
                }
                menu.Items.Add(menuItem);
            }
            return menu;
        }

        /// <summary>
        /// Помещает копию записи в буфер
        /// </summary>
        public static void SetData(object data)
        {
            // Buffer state is static and shared by all menus. The record is cloned at copy time,
            // so later edits to the source do not reach the buffer.
            Буфер = SerializableObject.Clone(data);
        }

        /// <summary>
        /// Возвращает новую копию записи из буфера (каждая вставка получает свою) или defaultValue, если в буфере запись другого типа
        /// </summary>
        public static T GetData<T>(T defaultValue = null) where T : class
        {
            // An empty buffer fails the type test and yields defaultValue.
            return Буфер is T ? (T)SerializableObject.Clone(Буфер) : defaultValue;
        }
    }
}
