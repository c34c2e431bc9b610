using Autodesk.Revit.DB.Structure;
using LanleTroAPI;

namespace RenbeRia.Models.RebarShapeMap
{
    /// <summary>
    /// Холдер для сопоставления изгибов арматуры
    /// </summary>
    [System.Obsolete]
    public class RebarHookTypeHolder : IRebarShapeMapHolder
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RebarHookTypeHolder"/>
        /// </summary>
        /// <param name="rebarHookType">Изгиб арматуры</param>
        public RebarHookTypeHolder(RebarHookType rebarHookType)
        {
            RebarHookType = rebarHookType;
            // A null hook type stands for the automatic choice: Name is empty and DisplayName is
            // the localized "auto" item. Otherwise both equal the hook type name.
            Name = rebarHookType?.Name ?? string.Empty;
            DisplayName = rebarHookType == null ? Language.GetCommonItem("auto") : rebarHookType.Name;
        }

        /// <summary>
        /// Изгиб арматуры
        /// </summary>
        public RebarHookType RebarHookType { get; }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string DisplayName { get; }
    }
}
