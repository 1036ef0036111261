using System;

namespace Shared.Event
{
    /// <summary>
    /// Аргументы события с данными.
    /// </summary>
    public class TEventArgs<T> : EventArgs
    {
        public TEventArgs(T data)
        {
            Data = data;
        }

        /// <summary>
        /// Данные события.
        /// </summary>
        public T Data { get; private set; }
    }
}
