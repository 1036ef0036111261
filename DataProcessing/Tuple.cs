namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Создание кортежей с выводом типов элементов.
    /// </summary>
    public static class Tuple
    {
        /// <summary>
        /// Создаёт кортеж из двух элементов.
        /// </summary>
        public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
        {
            return new Tuple<T1, T2>(item1, item2);
        }

        /// <summary>
        /// Создаёт кортеж из трёх элементов.
        /// </summary>
        public static Tuple<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3)
        {
            return new Tuple<T1, T2, T3>(item1, item2, item3);
        }

        /// <summary>
        /// Создаёт кортеж из четырёх элементов.
        /// </summary>
        public static Tuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            return new Tuple<T1, T2, T3, T4>(item1, item2, item3, item4);
        }
    }

    /// <summary>
    /// Изменяемый кортеж из одного элемента; кортежи большей длины наследуют от него.
    /// </summary>
    public class Tuple<T1>
    {
        public Tuple()
        {
        }

        public Tuple(T1 item1)
        {
            Item1 = item1;
        }

        /// <summary>
        /// Первый элемент.
        /// </summary>
        public T1 Item1 { get; set; }
    }

    /// <summary>
    /// Изменяемый кортеж из двух элементов.
    /// </summary>
    public class Tuple<T1, T2> : Tuple<T1>
    {
        public Tuple(T1 item1, T2 item2)
            : base(item1)
        {
            Item2 = item2;
        }

        /// <summary>
        /// Второй элемент.
        /// </summary>
        public T2 Item2 { get; set; }
    }

    /// <summary>
    /// Изменяемый кортеж из трёх элементов.
    /// </summary>
    public class Tuple<T1, T2, T3> : Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2, T3 item3)
            : base(item1, item2)
        {
            Item3 = item3;
        }

        /// <summary>
        /// Третий элемент.
        /// </summary>
        public T3 Item3 { get; set; }
    }

    /// <summary>
    /// Изменяемый кортеж из четырёх элементов.
    /// </summary>
    public class Tuple<T1, T2, T3, T4> : Tuple<T1, T2, T3>
    {
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4)
            : base(item1, item2, item3)
        {
            Item4 = item4;
        }

        /// <summary>
        /// Четвёртый элемент.
        /// </summary>
        public T4 Item4 { get; set; }
    }

    /// <summary>
    /// Значение, вычисляемое при первом обращении.
    /// </summary>
    public class Lazy<T>
    {
        private readonly Func<T> factory;
        private bool created;
        private T value;

        public Lazy(Func<T> factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// Значение; вычисляется один раз.
        /// </summary>
        public T Value
        {
            get
            {
                if (!created)
                {
                    value = factory();
                    created = true;
                }
                return value;
            }
        }
    }
}
