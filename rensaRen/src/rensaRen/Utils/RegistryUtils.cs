/*
 * Reads and writes settings under the program's key in HKEY_CURRENT_USER. Reads open the key under
 * Software and fall back to a key of the same name directly under the hive. A missing key or value
 * gives false, an empty string or default rather than an exception. Writes always go to the
 * Software path, create keys as needed, and store every value as a registry string.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace rensaRen.Utils
{
    /// <summary>
    /// Utils for working with Registry
    /// </summary>
    public static class RegistryUtils
    {
        /// <summary>
        /// Check parameter in main key
        /// </summary>
        /// <param name="name">Parameter name</param>
        public static bool HasParameter(string name)
        {
            // After the first write creates the Software key, reads stop looking at the fallback
            // key.
            var regKey = Registry.CurrentUser.OpenSubKey("Software\\ModPlus") ?? Registry.CurrentUser.OpenSubKey("ModPlus");
            if (regKey == null)
                return false;
            using (regKey)
            {
                // Contains on the name array is case-sensitive, although registry value names are
                // not.
                return regKey.GetValueNames().Contains(name);
            }
        }

        /// <summary>
        /// Get parameter value as string
        /// </summary>
        public static string GetValue(string name)
        {
            var regKey = Registry.CurrentUser.OpenSubKey("Software\\ModPlus") ?? Registry.CurrentUser.OpenSubKey("ModPlus");
            if (regKey == null)
                return string.Empty;
            using (regKey)
            {
                // A missing value yields the empty default. Other value kinds are rendered with
                // ToString, so a DWORD 5 becomes "5".
                return regKey.GetValue(name, string.Empty).ToString();
            }
        }

        /// <summary>
        /// Get value from sub key
        /// </summary>
        /// <param name="subKey">SubKey name</param>
        /// <param name="name">Parameter name</param>
        public static string GetValue(string subKey, string name)
        {
            var regKey = Registry.CurrentUser.OpenSubKey("Software\\ModPlus") ?? Registry.CurrentUser.OpenSubKey("ModPlus");
            if (regKey == null)
                return string.Empty;
            using (regKey)
            {
                // A missing subkey gives an empty string, just like a missing main key.
                var keyWithName = regKey.OpenSubKey(subKey);
                if (keyWithName == null)
                    return string.Empty;
                using (keyWithName) { return keyWithName.GetValue(name, string.Empty).ToString(); }
            }
        }

        /// <summary>
        /// Get value of main key parameter as T
        /// </summary>
        /// <typeparam name="T">int, string, bool, Guid</typeparam>
        public static T GetValue<T>(string name)
        {
            var regKey = Registry.CurrentUser.OpenSubKey("Software\\ModPlus") ?? Registry.CurrentUser.OpenSubKey("ModPlus");
            if (regKey == null)
                return default;
            using (regKey)
            {
                if (!regKey.GetValueNames().Contains(name))
                {
                    return default;
                }

                var valueKind = regKey.GetValueKind(name);

                #region int

                if (typeof(T) == typeof(int))
                {
                    if (valueKind == RegistryValueKind.DWord)
                        return (T)regKey.GetValue(name, 0);
                    if (valueKind == RegistryValueKind.String)
                    {
                        if (int.TryParse(regKey.GetValue(name).ToString(), out var i))
                            return (T)(object)i;
                    }
                }

                #endregion

                #region string

                if (typeof(T) == typeof(string))
                    return (T)(object)regKey.GetValue(name, string.Empty).ToString();

                #endregion

                #region bool

                if (typeof(T) == typeof(bool))
                {
                    if (bool.TryParse(regKey.GetValue(name).ToString(), out var b))
                        return (T)(object)b;
                }

                #endregion

                #region Guid

                if (typeof(T) == typeof(Guid))
                {
                    if (Guid.TryParse(regKey.GetValue(name).ToString(), out var g))
                        return (T)(object)g;
                }

                #endregion
            }

            return default;
        }

        /// <summary>
        /// Set value to main key
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="value">Parameter value as string</param>
        public static void SetValue(string name, string value)
        {
            // CreateSubKey opens the key when it already exists.
            var rk = Registry.CurrentUser.CreateSubKey("Software\\ModPlus");
            using (rk)
            {
                rk?.SetValue(name, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Set value to sub key
        /// </summary>
        /// <param name="subKey">SubKey name</param>
        /// <param name="name">Parameter name</param>
        /// <param name="value">Value</param>
        public static void SetValue(string subKey, string name, string value)
        {
            var rk = Registry.CurrentUser.CreateSubKey("Software\\ModPlus");
            using (rk)
            {
                // The subkey is created when missing; a null main key leaves sk null and the write
                // is skipped.
                var sk = rk?.CreateSubKey(subKey);
                using (sk)
                {
                    sk?.SetValue(name, value, RegistryValueKind.String);
                }
            }
        }
    }
}
