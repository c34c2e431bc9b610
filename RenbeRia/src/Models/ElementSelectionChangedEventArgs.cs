namespace RenbeRia.Models
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Аргументы, отправляемые при изменении выделения в Revit
    /// </summary>
    public class ElementSelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementSelectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="document">Документ, в котором происходят изменения</param>
        /// <param name="elementIds">Список идентификаторов выбранных элементов</param>
        public ElementSelectionChangedEventArgs(Document document, ISet<ElementId> elementIds)
        {
            // The set is stored by reference, not copied, so later changes to it by the sender are
            // visible to every handler holding these arguments.
            Document = document;
            SelectedElementIds = elementIds;
        }

        /// <summary>
        /// Документ, в котором происходят изменения
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Список идентификаторов выбранных элементов
        /// </summary>
        public ISet<ElementId> SelectedElementIds { get; }
    }
}
