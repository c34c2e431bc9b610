using Microsoft.Win32;

namespace mpConfig.Helpers
{
    /// <summary>
    /// Moves the legacy registry keys, which the readers still fall back to, into the keys the programs write
    /// </summary>
    public static class RegistryMoveHelper
    {
        /// <summary>
        /// The legacy settings key → the programs' settings key that RegistryUtils reads, and HKCU\LanleTro\Functions →
        /// HKCU\Software\LanleTro\Plugins; a value already in the new key is kept, and the legacy key is deleted
        /// </summary>
        public static void Move()
        {
            Move("ModPlus", @"Software\ModPlus");
            Move(@"LanleTro\Functions", @"Software\LanleTro\Plugins");
        }

        private static void Move(string legacyKey, string newKey)
        {
            using (var from = Registry.CurrentUser.OpenSubKey(legacyKey))
            {
                if (from == null)
                    return;
                using (var to = Registry.CurrentUser.CreateSubKey(newKey))
                    Copy(from, to);
            }

            Registry.CurrentUser.DeleteSubKeyTree(legacyKey, false);
        }

        private static void Copy(RegistryKey from, RegistryKey to)
        {
            foreach (var name in from.GetValueNames())
            {
                if (to.GetValue(name) == null)
                    to.SetValue(name, from.GetValue(name), from.GetValueKind(name));
            }

            foreach (var name in from.GetSubKeyNames())
            {
                using (var fromSubKey = from.OpenSubKey(name))
                using (var toSubKey = to.CreateSubKey(name))
                    Copy(fromSubKey, toSubKey);
            }
        }
    }
}
