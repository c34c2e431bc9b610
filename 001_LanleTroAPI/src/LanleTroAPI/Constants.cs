using System.IO;
using rensaRen;

namespace LanleTroAPI
{
    /// <summary>
    /// Folders of the installation
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The installation folder: the folder this library runs from
        /// </summary>
        public static string CurrentDirectory => Path.GetDirectoryName(typeof(Constants).Assembly.Location);

        /// <summary>
        /// The folder of the user's data (created when absent)
        /// </summary>
        public static string UserDataDirectory => OrganizationConfigFile.UserDataDirectory;
    }
}
