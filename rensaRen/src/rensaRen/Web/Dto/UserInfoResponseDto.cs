using System;
using System.Collections.Generic;

#nullable enable

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Получение полной информации о сведениях пользователя
    /// </summary>
    public class UserInfoResponseDto
    {
        /// <summary>
        /// Является ли запрос на локальном сервере лицензий
        /// </summary>
        public bool IsLocalData { get; set; }

        /// <summary>
        /// ID пользователя на сайте (в базе сайта)
        /// </summary>
        /// <remarks>
        /// Для того что бы если на сервере добавили нового уже авторизованного
        /// пользователя, то в результирующем файле сразу прописывался бы адекватный
        /// его id из базы сайта
        /// </remarks>
        public int OriginalSiteUserId { get; set; }
        
        /// <summary>
        /// Для общих данных признак указывающий может ли клиент запросить лицензии
        /// </summary>
        public bool IsBlockedByToken { get; set; }

        /// <summary>
        /// Для общих данных признак является ли пользователь глобально заблокированным
        /// (администратор не разрешил использование физического Id)
        /// </summary>
        public bool IsBlockedByAdmin { get; set; }

        /// <summary>
        /// Для общих данных признак указывающий может ли клиент запросить лицензии
        /// </summary>
        /// <remarks>
        /// По Id (не уникальные токены)
        /// </remarks>
        public bool IgnoreBlockByToken { get; set; }

        /// <summary>
        /// Для общих данных количество устройств (рабочих мест) у пользователя
        /// </summary>
        public int UniqWorkplaceCount { get; set; }

        /// <summary>
        /// Список сведений об одинарных лицензиях
        /// </summary>
        public List<SingleFunctionLicenseInfoDto> SingleFunctionLicenses { get; set; } = new ();

        /// <summary>
        /// Список сведений о подписках
        /// </summary>
        public List<SubscribeLicenseInfoDto> SubscribeLicenses { get; set; } = new ();

        /// <summary>
        /// Для общих данных имя пользователя
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Логин
        /// </summary>
        public string? Login { get; set; }

        /// <summary>
        /// Для общих данных электронная почта пользователя
        /// </summary>
        public string? Email { get; set; }

        /// <summary>
        /// Для общих данных момент сборки
        /// </summary>
        /// <remarks>
        /// только для улучшения расчета первой зашифровки веб ключа
        /// </remarks>
        public DateTime RequestDateTime { get; set; }

        /// <summary>
        /// Для общих данных ключ регистрации из конфигурации
        /// </summary>
        public string? RegistrationKey { get; set; }
    }
}
