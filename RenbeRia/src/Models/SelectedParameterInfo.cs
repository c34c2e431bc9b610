namespace RenbeRia.Models
{
    /// <summary>
    /// SelectedParameterInfo
    /// </summary>
    public class SelectedParameterInfo
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectedParameterInfo"/>
        /// </summary>
        public SelectedParameterInfo(string name, string key, bool isInstance, bool isKeySelected)
        {
            // Values are fixed at construction and not checked, so a null name or key is stored as
            // given.
            Name = name;
            Key = key;
            IsInstance = isInstance;
            IsKeySelected = isKeySelected;
        }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Ключ
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Является экземплярным
        /// </summary>
        public bool IsInstance { get; }

        /// <summary>
        /// Ключ выбран (или все)
        /// </summary>
        public bool IsKeySelected { get; }
    }
}
