namespace БК.Converters
{
    /// <summary>
    /// Преобразователь логических свойств модели (указывается атрибутом TypeConverter)
    /// </summary>
    class BooleanConverter : System.ComponentModel.BooleanConverter
    {
    }
}
