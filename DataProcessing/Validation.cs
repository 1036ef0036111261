using System.Collections.Generic;

namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Степень важности результата проверки.
    /// </summary>
    public enum DataErrorInfoState
    {
        /// <summary>
        /// Обязательное значение не заполнено или неверно.
        /// </summary>
        Error,

        /// <summary>
        /// Значение сомнительно.
        /// </summary>
        Warning,

        /// <summary>
        /// Следует обратить внимание.
        /// </summary>
        Attention,

        /// <summary>
        /// Ошибка, показываемая прямо в поле ввода.
        /// </summary>
        Новый
    }

    /// <summary>
    /// Объект, проверяющий свои данные.
    /// </summary>
    public interface IDataErrorInfoProvider
    {
        /// <summary>
        /// Проверяет объект и вложенные объекты; поздние результаты передаются через контекст.
        /// </summary>
        Tuple<DataErrorInfoState, string, string, object>[] Validate(Context<IDataErrorInfoProvider, Tuple<DataErrorInfoState, string, string, object>[]> context = null);
    }

    /// <summary>
    /// Контекст проверки: проверяемый объект и обработчик результатов, получаемых после возврата из проверки.
    /// </summary>
    public class Context<TObj, TRes>
    {
        public Context(TObj obj, Action<TObj, TRes> callback)
        {
            Obj = obj;
            Callback = callback;
        }

        /// <summary>
        /// Проверяемый объект.
        /// </summary>
        public TObj Obj { get; private set; }

        /// <summary>
        /// Обработчик поздних результатов проверки.
        /// </summary>
        public Action<TObj, TRes> Callback { get; private set; }
    }

    /// <summary>
    /// Типовые проверки значений.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Возвращает один результат проверки, если строка пуста, иначе ни одного.
        /// </summary>
        public static IEnumerable<Tuple<DataErrorInfoState, string, string, object>> IsNullOrEmpty(string value, DataErrorInfoState state, string message, string propertyName, object owner)
        {
            if (string.IsNullOrEmpty(value))
            {
                yield return Tuple.Create(state, message, propertyName, owner);
            }
        }
    }
}
