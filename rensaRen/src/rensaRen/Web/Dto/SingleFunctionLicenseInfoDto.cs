using rensaRen.Web.Dto.Enums;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Сведения об одинарной лицензии на функцию
    /// </summary>
    public class SingleFunctionLicenseInfoDto
    {
        /// <summary>
        /// Для какого продукта предназначен плагин
        /// </summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>
        /// Для какого продукта Renga предназначен плагин
        /// </summary>
        public RengaProduct RengaProduct { get; set; }

        /// <summary>
        /// Имя функции
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// Версия продукта для которого можно использовать функцию
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Отображаемое локальное имя функции
        /// </summary>
        public string LocalName { get; set; } = string.Empty;

        /// <summary>
        /// Локальное имя по умолчанию
        /// </summary>
        public string DefLocalName { get; set; }
    }
}
