using System;
using System.Collections.Generic;

namespace rensaRen.Web.Models.Exceptions
{
    /// <summary>
    /// Ошибка выполнения запроса
    /// </summary>
    public class ApiException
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
        /// Запрос, вызвавший ошибку
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Параметры ошибки
        /// </summary>
        public IEnumerable<Exception> Details { get; set; }

        /// <summary>
        /// Вложенное исключение
        /// </summary>
        public ApiInnerException InnerError { get; set; }
    }
}
