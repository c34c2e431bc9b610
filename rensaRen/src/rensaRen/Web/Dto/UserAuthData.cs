namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Sign-in data of a user for a session request (the clients read no member of it)
    /// </summary>
    public class UserAuthData
    {
    }
}
