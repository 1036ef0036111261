namespace EAN13Lib
{
    /// <summary>
    /// Specify is 0, which makes it the default value of this type.
    /// </summary>
    public enum DocType //Тип документа
    {
        Specify, //Справочная
        Usually //Обычная
    }
}
