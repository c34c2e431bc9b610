using System.IO;
using System.Xml.Linq;

namespace LanleTroAPI
{
    /// <summary>
    /// The user's settings of the plugins, kept by section and name in the configuration file
    /// mpConfig.mpcf of the user data directory
    /// </summary>
    public static class UserConfigFile
    {
        private static readonly object Lock = new object();
        private static XElement _root;

        private static string FileName => Path.Combine(Constants.UserDataDirectory, "mpConfig.mpcf");

        /// <summary>
        /// The value of a setting; empty when it was never set
        /// </summary>
        /// <param name="section">Section, e.g. the plugin or product name</param>
        /// <param name="name">Name of the setting</param>
        public static string GetValue(string section, string name)
        {
            lock (Lock)
                return Root.Element(section)?.Element(name)?.Value ?? string.Empty;
        }

        /// <summary>
        /// Set the value of a setting
        /// </summary>
        /// <param name="section">Section, e.g. the plugin or product name</param>
        /// <param name="name">Name of the setting</param>
        /// <param name="value">Value</param>
        /// <param name="saveFile">Write the file now</param>
        public static void SetValue(string section, string name, string value, bool saveFile)
        {
            lock (Lock)
            {
                var sectionElement = Root.Element(section);
                if (sectionElement == null)
                    Root.Add(sectionElement = new XElement(section));
                sectionElement.SetElementValue(name, value ?? string.Empty);
                if (saveFile)
                    Root.Save(FileName);
            }
        }

        private static XElement Root => _root ??= File.Exists(FileName) ? XElement.Load(FileName) : new XElement("UserConfig");
    }
}
