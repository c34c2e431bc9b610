using System;
using rensaRen.Web.Dto.Enums;

#nullable enable

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Item статистики АПИ
    /// </summary>
    public class StatisticItemDto
    {
        /// <summary>
        /// ID пользователя
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string? UserName { get; set; }

        /// <summary>
        /// IP адрес пользователя
        /// </summary>
        public string? IP { get; set; }

        /// <summary>
        /// Программа, по которой проходила активация
        /// </summary>
        public string? Product { get; set; }

        /// <summary>
        /// Версия программы, по которой проходила активация. 
        /// </summary>
        public string? ProductVersion { get; set; }

        /// <summary>
        /// Для обновлений - имя компонента; для функций - имя функции
        /// </summary>
        public string? ComponentName { get; set; }

        /// <summary>
        /// Для обновлений версия комонента; для функций - не указывается
        /// </summary>
        public string? ComponentVersion { get; set; }

        /// <summary>
        /// Событие
        /// </summary>
        public Event Event { get; set; }

        /// <summary>
        /// Адрес локального сервера лицензий
        /// </summary>
        public string? LocalLicenseServerIpAddress { get; set; }

        /// <summary>
        /// Порт локального сервера лицензий
        /// </summary>
        public int LocalLicenseServerPort { get; set; }

        /// <summary>
        /// Серийный номер веб-лицензии
        /// </summary>
        public Guid WebLicenseServerGuid { get; set; }

        /// <summary>
        /// Адрес электронной почты пользователя на сервере
        /// </summary>
        public string? WebLicenseServerUserEmail { get; set; }

        /// <summary>
        /// Заметка (для работы с подписками)
        /// </summary>
        public string? Note { get; set; }

        /// <summary>
        /// Подкомпонент функции (Internal, TextEditor, Environment и тд...)
        /// </summary>
        public string? SubComponentName { get; set; }

        /// <summary>
        /// Является ли сервер лицензий локальным
        /// </summary>
        public bool IsServerLicenseIsLocal { get; set; }

        /// <summary>
        /// Является ли сервер лицензий web
        /// </summary>
        public bool IsServerLicenseIsWeb { get; set; }
    }
}
