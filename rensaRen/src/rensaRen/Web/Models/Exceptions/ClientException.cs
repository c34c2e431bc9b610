using System;

namespace rensaRen.Web.Models.Exceptions
{
    /// <summary>
    /// Ошибка сервера
    /// </summary>
    public class ClientException : Exception
    {
        /// <summary>
        /// Конструктор ошибки сервера
        /// </summary>
        /// <param name="exception">Данные об ошибке</param>
        /// <param name="statusCode">Статус</param>
        public ClientException(ApiException exception, string statusCode = null)
        {
            // Message and StackTrace come from the server payload rather than from this process.
            // StackTrace stays null when this object is thrown locally.
            Message = exception.Message;
            StackTrace = exception.StackTrace;
            StatusCode = statusCode;

            // Server inner errors are mapped recursively into a ClientException chain, one level
            // per InnerError.
            if (exception.InnerError != null)
                InnerException = new ClientException(exception.InnerError);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="exception">вложенное исключение</param>
        public ClientException(ApiInnerException exception)
        {
            Message = exception.Message;
            StackTrace = exception.StackTrace;

            if (exception.InnerError != null)
                InnerException = new ClientException(exception.InnerError);
        }

        /// <summary>
        /// Конструктор для HTML ошибок
        /// </summary>
        /// <param name="message">Сообщение об ошибке</param>
        /// <param name="statusCode">Статус ошибки</param>
        public ClientException(string message, string statusCode)
        {
            // StackTrace remains null here because this constructor is used for raw HTML error
            // bodies.
            Message = message;
            StatusCode = statusCode;
        }

        /// <inheritdoc />
        public override string Message { get; }

        /// <inheritdoc />
        public override string StackTrace { get; }

        /// <summary>
        /// Статус ошибки
        /// </summary>
        public string StatusCode { get; }

        /// <summary>
        /// Внутреннее исключение
        /// </summary>
        public new ClientException InnerException { get; }
    }
}
