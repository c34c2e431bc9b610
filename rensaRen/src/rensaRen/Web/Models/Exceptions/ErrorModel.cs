namespace rensaRen.Web.Models.Exceptions
{
    /// <summary>
    /// Модель ошибки
    /// </summary>
    public class ErrorModel
    {
        /// <summary>
        /// Исключение
        /// </summary>
        public ApiException Error { get; set; }

        /// <summary>
        /// Статус
        /// </summary>
        public int StatusCode { get; set; }
    }
}
