using System;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Сведения об удалённом файле
    /// </summary>
    public class RemoteFileInfoDto
    {
        /// <summary>
        /// Имя файла
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Новый способ сравнения (по дате создания)
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Расширение файла
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Имя файла без расширения
        /// </summary>
        public string NameWithoutExtension { get; set; }

    }
}
