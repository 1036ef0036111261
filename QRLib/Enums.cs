namespace QRLib
{
    /// <summary>
    /// Вид справки
    /// </summary>
    public enum DocSpecificEnumType
    {
        /// <summary>
        /// Уточняющая
        /// </summary>
        Corrective,
        /// <summary>
        /// Основная
        /// </summary>
        Main
    }

    /// <summary>
    /// На кого заполняется справка
    /// </summary>
    public enum CostEnumType
    {
        /// <summary>
        /// На себя
        /// </summary>
        Declarant,
        /// <summary>
        /// На супруга (супругу)
        /// </summary>
        Spouse,
        /// <summary>
        /// На несовершеннолетнего ребенка
        /// </summary>
        Child
    }

    /// <summary>
    /// Уровень коррекции ошибок QR-кода (доля восстанавливаемых данных: L 7%, M 15%, Q 25%, H 30%)
    /// </summary>
    public enum ErrorCorrectionLevelExternal
    {
        L,
        M,
        Q,
        H
    }
}
