namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Настройки SMTP-транспорта
    /// </summary>
    public class EmailSettingsDto
    {
        /// <summary>
        /// Адрес отправки
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Хост SMTP
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Порт
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Признак доступности
        /// </summary>
        /// <returns>True - если хоть одна запись отличается от указанных в классе по умолчанию</returns>
        public bool IsAvailable()
        {
            // Counts as available when at least one field is set. Example: only Port = 25 returns
            // true. All strings empty and Port 0 returns false.
            if (string.IsNullOrEmpty(Address)
                && string.IsNullOrEmpty(Host)
                && string.IsNullOrEmpty(UserName)
                && string.IsNullOrEmpty(Password)
                && Port == 0)
            {
                return false;
            }

            return true;
        }
    }
}
