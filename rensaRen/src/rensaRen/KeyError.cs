namespace rensaRen
{
    /// <summary>
    /// Коды ошибок программы
    /// </summary>
    public enum KeyError
    {
        /// <summary>
        /// Не откудова взять файл с параметрами обновления
        /// </summary>
        ErrorReadingFileOnSite,
        /// <summary>
        /// Произошла ошибка при обновлении данных о плагинах в реестре
        /// </summary>
        ErrorUpdatePluginDataInRegistry,
        /// <summary>
        /// Произошла ошибка при распаковке файлов обновления
        /// </summary>
        ErrorUnpackingFiles,
        /// <summary>
        /// Произошла ошибка при добавлении Revit-приложений
        /// </summary>
        ErrorAddingRevitApp,
        /// <summary>
        /// Установились не все обновления
        /// </summary>
        NotAllUpdatesWhereInstalled
    }
}
