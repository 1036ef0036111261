namespace БК
{
    /// <summary>
    /// Выбор, сделанный в окне запуска
    /// </summary>
    internal enum StartupWindowCommand
    {
        /// <summary>Создать справку на себя</summary>
        New,
        /// <summary>Открыть файл пакета</summary>
        Open,
        /// <summary>Открыть файл из списка последних (путь в Tag окна)</summary>
        OpenRecent,
        /// <summary>Создать пакет с образцами справок</summary>
        Test
    }
}
