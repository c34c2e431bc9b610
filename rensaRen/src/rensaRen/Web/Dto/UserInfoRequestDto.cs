using System.Collections.Generic;

#nullable enable

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Данные запроса из клиента лицензий
    /// </summary>
    public class UserInfoRequestDto
    {
        /// <summary>
        /// Идентификатор Id пользователя (из личного кабинета)
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Уникальный для каждой программы токен из конфигурации (может быть изменен пользователем)
        /// </summary>
        public string? Token { get; set; }

        /// <summary>
        /// Mac-адрес
        /// </summary>
        public string? MacAddress { get; set; }

        /// <summary>
        /// Серийные номера жестких дисков
        /// </summary>
        public List<string>? HdSerialNumbers { get; set; }
    }
}
