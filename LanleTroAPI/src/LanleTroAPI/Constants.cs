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
        /// The installation folder: the folder this library runs from, or its parent when the hosts load it
        /// from the installation's Extensions folder
        /// </summary>
        public static string CurrentDirectory
        {
            get
            {
                var directory = Path.GetDirectoryName(typeof(Constants).Assembly.Location);
                return Path.GetFileName(directory) == "Extensions" ? Path.GetDirectoryName(directory) : directory;
            }
        }

        /// <summary>
        /// The folder of the user's data (created when absent)
        /// </summary>
        public static string UserDataDirectory => OrganizationConfigFile.UserDataDirectory;
    }
}
