using System;
using rensaRen.Web.Dto.Enums;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Компонент MPX
    /// </summary>
    public class ComponentDto
    {
        /// <summary>
        /// Тип компонента
        /// </summary>
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// Версия
        /// </summary>
        public Version Version { get; set; }
    }
}
