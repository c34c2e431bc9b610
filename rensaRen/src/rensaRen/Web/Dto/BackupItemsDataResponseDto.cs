namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Data of the user's backup items (the clients read no member of it)
    /// </summary>
    public class BackupItemsDataResponseDto
    {
    }
}
