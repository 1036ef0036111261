using System;
using System.Windows.Media;
using Shared.Event;

namespace Shared.Alert
{
    /// <summary>
    /// Значок сообщения.
    /// </summary>
    public enum AlertViewImage
    {
        None,
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// Содержимое сообщения.
    /// </summary>
    public class AlertManagerData
    {
        /// <summary>
        /// Заголовок.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Текст.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Вид значка; <see cref="AlertViewImage.None"/> — без значка.
        /// </summary>
        public AlertViewImage Image { get; set; }

        /// <summary>
        /// Изображение значка.
        /// </summary>
        public ImageSource ViewImage { get; set; }
    }

    /// <summary>
    /// Рассылка сообщений пользователю: главное окно подписывается и показывает их.
    /// </summary>
    public static class AlertManager
    {
        /// <summary>
        /// Запрос показать сообщение (может приходить из фонового потока).
        /// </summary>
        public static event EventHandler<TEventArgs<AlertManagerData>> OnShowAlertMessage;
    }
}
