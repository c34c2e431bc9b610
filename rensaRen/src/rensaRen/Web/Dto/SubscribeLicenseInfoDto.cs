using System;
using rensaRen.Web.Dto.Enums;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Сведения о лицензии подписке
    /// </summary>
    public class SubscribeLicenseInfoDto
    {
        /// <summary>
        /// Является ли подписка корпоративной
        /// </summary>
        public bool IsCorporate { get; set; }

        /// <summary>
        /// Лицензионный ключ
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Месяцев в подписке
        /// </summary>
        public int PeriodInMonth { get; set; }

        /// <summary>
        /// Для какого приложения
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// Дата начала
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Дата окончания
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Количество мест
        /// </summary>
        public int WorkplaceCount { get; set; }

        /// <summary>
        /// Статус
        /// </summary>
        public SubscribeStatus Status { get; set; }
    }
}
