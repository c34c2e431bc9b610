namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Request of a free subscription licence (the clients set no member of it)
    /// </summary>
    public class FreeSubsciptionLicenseRequestDto
    {
    }
}
