using System;
using System.Collections.Generic;
using rensaRen.Web.Dto.Enums;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Плагин MPX
    /// </summary>
    public class PluginDto
    {
        /// <summary>
        /// Имя приложения для которого нужен плагин
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Опубликован ли плагин
        /// </summary>
        public bool IsPublished { get; set; }

        /// <summary>
        /// Для какого продукта публикуется плагин
        /// </summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>
        /// Доступная версия продукта для загрузки (для каких версий продуктов публикуется плагин)
        /// </summary>
        public List<string> AvailProductExternalVersion { get; set; }

        /// <summary>
        /// Цена
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Версия Плагина
        /// </summary>
        public Version Version { get; set; }
    }
}
