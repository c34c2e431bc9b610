using System;
using rensaRen.Web.Dto.Enums;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Item новостей
    /// </summary>
    public class NewsItemDto
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Дата публикации
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Дата окончания
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Источник (название продукта)
        /// </summary>
        public string Resource { get; set; }

        /// <summary>
        /// Заголовок на русском
        /// </summary>
        public string NameRu { get; set; }

        /// <summary>
        /// Заголовок на английском
        /// </summary>
        public string NameEn { get; set; }

        /// <summary>
        /// Ссылка
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Область применения
        /// </summary>
        public NewsItemScope Scope { get; set; }
    }
}
