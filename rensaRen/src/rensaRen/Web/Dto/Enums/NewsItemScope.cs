/*
 * News scopes: important and platform news, update and release pairs for three programs, and
 * others.
 */
namespace rensaRen.Web.Dto.Enums
{
    public enum NewsItemScope
    {
        Important,
        Platform,
        AutocadUpdate,
        AutocadRelease,
        RevitUpdate,
        RevitRelease,
        RengaUpdate,
        RengaRelease,
        Other,
    }
}
