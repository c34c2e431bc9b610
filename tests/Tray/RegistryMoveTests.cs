/*
 * Checks that RegistryMoveHelper.Move copies values from the legacy ModPlus key to where
 * RegistryUtils reads them, keeps a value already present there instead of overwriting it, deletes
 * the legacy keys, and moves the per-plugin OnOff record from LanleTro\Functions to
 * Software\LanleTro\Plugins.
 */
using Microsoft.Win32;
using mpConfig.Helpers;
using rensaRen.Utils;
using Xunit;

namespace Tests.Tray
{
    [Collection(nameof(StandIn))]
    public class RegistryMoveTests : TrayTest
    {
        public RegistryMoveTests(StandIn standIn)
            : base(standIn)
        {
        }

        [Fact]
        public void LegacyValuesAreMovedWhereTheyAreRead()
        {
            // This is set before the legacy key exists, so the later "new" result shows that the
            // current value wins over the legacy "old".
            RegistryUtils.SetValue("Kept", "new");
            using (var legacy = Registry.CurrentUser.CreateSubKey("ModPlus"))
            {
                legacy.SetValue("LegacyOnly", "moved");
                legacy.SetValue("Kept", "old");
            }

            using (var legacy = Registry.CurrentUser.CreateSubKey(@"LanleTro\Functions\mplegacy\2021"))
                legacy.SetValue("OnOff", "True");

            RegistryMoveHelper.Move();

            Assert.Equal("moved", RegistryUtils.GetValue("LegacyOnly"));
            Assert.Equal("new", RegistryUtils.GetValue("Kept"));
            Assert.Null(Registry.CurrentUser.OpenSubKey("ModPlus"));
            // The whole Functions branch must be gone, not only emptied.
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"LanleTro\Functions"));
            using (var moved = Registry.CurrentUser.OpenSubKey(@"Software\LanleTro\Plugins\mplegacy\2021"))
                Assert.Equal("True", moved.GetValue("OnOff"));
        }
    }
}
