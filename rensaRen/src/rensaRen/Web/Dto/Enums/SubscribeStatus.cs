/*
 * Subscription states with implicit values from zero: not started, expired, expiring and active.
 */
namespace rensaRen.Web.Dto.Enums
{
    public enum SubscribeStatus
    {
        NotYetStarted,
        HasExpired,
        Expires,
        Active
    }
}
