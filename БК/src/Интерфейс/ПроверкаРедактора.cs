using System;

namespace БК.МодельДанных.Управление
{
    /// <summary>
    /// Значение свойства по умолчанию недопустимо: окно редактирования не сохраняет объект, пока оно не изменено
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultValueIsInvalidAttribute : Attribute
    {
    }

    /// <summary>
    /// Объект сообщает редактору списка, можно ли его сохранить (null — ещё не известно)
    /// </summary>
    public interface ICanSaveProvider
    {
        /// <summary>
        /// True allows saving, false forbids it, null means not yet known.
        /// </summary>
        bool? CanSave { get; }
    }
}
