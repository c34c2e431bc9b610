/*
 * Event kinds: plugin, product or component start, or other.
 */
namespace rensaRen.Web.Dto.Enums
{
    public enum Event
    {
        PluginStart,
        ProductStart,
        ComponentStart,
        Other
    }
}
