using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using LanleTroAPI;
using LanleTroAPI.Enums;
using LanleTroAPI.LicenseServer;
using ModPlusAPI.UserInfo;
using rensaRen;
using rensaRen.Utils;
using rensaRen.Web.Models.Exceptions;
using Server;
using Xunit;

namespace Tests.Api
{
    /// <summary>
    /// The licence decisions with the stand-ins refusing, as they always do
    /// </summary>
    [Collection(nameof(StandIn))]
    public class LicenseTests
    {
        [Fact]
        public async Task RefusedUserInfoLeavesNothingCachedAndNothingBought()
        {
            // Both hashes are emptied first, so anything the hash lookups find afterwards could
            // only come from the refused call.
            Variables.UserInfoHash = string.Empty;
            Variables.UserInfoHashNoConnection = string.Empty;

            await Assert.ThrowsAsync<ClientException>(() => UserInfoService.GetUserInfoResponseAsync(7, "token"));

            Assert.Null(UserInfoService.GetUserInfoResponseFromHash());
            Assert.False(UserInfoService.IsFunctionBought("mprTest", null));
        }

        [Fact]
        public async Task StartupAuthorizationWithoutUserIdOrTokenAsksNothing()
        {
            Variables.UserId = 0;
            Variables.UserAuthToken = string.Empty;
            Variables.UserInfoHashNoConnection = string.Empty;
            // AuthorizationOnStartup is private and static, so it is found by reflection and
            // invoked with no target and no arguments. Invoke hands back its Task, which is
            // awaited before its Result is read.
            var authorization = typeof(UserInfoService).GetMethod("AuthorizationOnStartup", BindingFlags.NonPublic | BindingFlags.Static);

            var task = (Task)authorization.Invoke(null, null);
            await task;

            // Result is read through reflection because the task's result type is not named here;
            // its ToString gives the name of the returned value.
            Assert.Equal("NoUserIdOrToken", task.GetType().GetProperty("Result").GetValue(task).ToString());
        }

        [Fact]
        public void LocalServerIsAvailableButGivesNoLicence()
        {
            var port = StandIn.FreePort();
            using (var server = new LicenseStandIn(port))
            {
                server.Start();
                Variables.LocalLicenseServerIpAddress = "127.0.0.1";
                Variables.LocalLicenseServerPort = port;

                Assert.True(ClientStarter.IsLicenseServerAvailable());
                ClientStarter.StartConnection(SupportedProduct.Revit);
                Assert.False(ClientStarter.IsClientWorking());
            }
        }

        [Fact]
        public void OrganisationsLocalServerIsUsedWhenTheRegistryHasNone()
        {
            var port = StandIn.FreePort();
            // The local-server settings are written only to the organisation config file, and the
            // three registry values are blanked. The test therefore expects
            // IsLocalLicenseServerEnable and the address to come from the file.
            var orgConfig = Path.Combine(OrganizationConfigFile.UserDataDirectory, "orgConfig.mpcf");
            File.WriteAllText(orgConfig, $@"<Config><LicenseServer>
                <IsLocalLicenseServerEnable>true</IsLocalLicenseServerEnable>
                <LocalLicenseServerIpAddress>127.0.0.1</LocalLicenseServerIpAddress>
                <LocalLicenseServerPort>{port}</LocalLicenseServerPort>
            </LicenseServer></Config>");
            foreach (var name in new[] { "IsLocalLicenseServerEnable", "LocalLicenseServerIpAddress", "LocalLicenseServerPort" })
                RegistryUtils.SetValue(name, string.Empty);
            try
            {
                using (var server = new LicenseStandIn(port))
                {
                    server.Start();

                    Assert.True(Variables.IsLocalLicenseServerEnable);
                    Assert.True(ClientStarter.IsLicenseServerAvailable());
                    ClientStarter.StartConnection(SupportedProduct.Revit);
                    Assert.False(ClientStarter.IsClientWorking());
                }
            }
            finally
            {
                // The config file is removed even when an assert fails, so its port does not carry
                // over into later tests.
                File.Delete(orgConfig);
            }
        }

        [Fact]
        public void LocalServerOnAClosedPortIsNotAvailable()
        {
            Variables.LocalLicenseServerIpAddress = "127.0.0.1";
            // No server is started on this port, so nothing answers there and the availability
            // check must report false.
            Variables.LocalLicenseServerPort = StandIn.FreePort();

            Assert.False(ClientStarter.IsLicenseServerAvailable());
        }
    }
}
