/*
 * Product kinds, with None and Any ahead of three specific kinds.
 */
namespace rensaRen.Web.Dto.Enums
{
    public enum RengaProduct
    {
        None,
        Any,
        Architecture,
        Structure,
        MEP
    }
}
