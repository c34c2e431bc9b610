namespace RenbeRia.Models
{
    using Enums;
    using LanleTroStyle.Controls;

    /// <summary>
    /// Класс, используемый для отправки сообщения получения выбранных элементов
    /// </summary>
    public class ElementSelectionArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementSelectionArgs"/> class.
        /// </summary>
        /// <param name="window">Окно инициировавшее обращение</param>
        /// <param name="scope">Тип получения текущего выделения</param>
        internal ElementSelectionArgs(LanleTroWindow window, ElementsSelectionScope scope)
        {
            // The requesting window is kept so the receiver can tell where the request came from.
            // Scope tells how the current selection should be taken.
            Window = window;
            Scope = scope;
        }

        /// <summary>
        /// Окно инициировавшее обращение
        /// </summary>
        public LanleTroWindow Window { get; }

        /// <summary>
        /// Тип получения текущего выделения
        /// </summary>
        public ElementsSelectionScope Scope { get; }
    }
}
