namespace rensaRen.Web.Models.Exceptions
{
    /// <summary>
    /// Вложенное исключение
    /// </summary>
    public class ApiInnerException
    {
        /// <summary>
        /// Код ошибки
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// StackTrace
        /// </summary>
        public string StackTrace { get; set; }
        
        /// <summary>
        /// Внутреннее исключение
        /// </summary>
        public ApiInnerException InnerError { get; set; }
    }
}
