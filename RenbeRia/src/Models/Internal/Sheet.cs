/*
 * Copies a ViewSheet's name and id when constructed, keeping no reference to the sheet itself.
 */
using Autodesk.Revit.DB;

namespace RenbeRia.Models.Internal
{
    internal class Sheet
    {
        public Sheet(ViewSheet viewSheet)
        {
            Name = viewSheet.Name;
            Id = viewSheet.Id;
        }

        public string Name { get; }

        public ElementId Id { get; }
    }
}
