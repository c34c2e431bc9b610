/*
 * Target programs for a component; ComponentInfoItem.ProductFor holds one of these.
 */
namespace rensaRen.Web.Dto.Enums
{
    public enum ProductFor
    {
        AutoCAD,
        Revit,
        Renga
    }
}
