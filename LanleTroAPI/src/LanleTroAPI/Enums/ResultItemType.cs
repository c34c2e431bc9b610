namespace LanleTroAPI.Enums
{
    /// <summary>
    /// Kind of an entry of <see cref="Services.ResultService"/>
    /// </summary>
    public enum ResultItemType
    {
        /// <summary>Information</summary>
        Info,

        /// <summary>Done</summary>
        Success,

        /// <summary>Warning</summary>
        Warning,

        /// <summary>Error</summary>
        Error
    }
}
