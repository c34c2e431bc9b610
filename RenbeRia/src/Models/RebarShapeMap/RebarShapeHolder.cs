using Autodesk.Revit.DB.Structure;
using LanleTroAPI;

namespace RenbeRia.Models.RebarShapeMap
{
    /// <summary>
    /// Холдер для сопоставления форм арматуры
    /// </summary>
    [System.Obsolete]
    public class RebarShapeHolder : IRebarShapeMapHolder
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RebarShapeHolder"/>
        /// </summary>
        /// <param name="rebarShape">Форма арматуры</param>
        public RebarShapeHolder(RebarShape rebarShape)
        {
            RebarShape = rebarShape;
            // A null shape stands for the automatic choice: Name is empty and DisplayName is the
            // localized "auto" item. Otherwise both equal the shape name.
            Name = rebarShape?.Name ?? string.Empty;
            DisplayName = rebarShape == null ? Language.GetCommonItem("auto") : rebarShape.Name;
        }

        /// <summary>
        /// Форма арматуры
        /// </summary>
        public RebarShape RebarShape { get; }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string DisplayName { get; }
    }
}
