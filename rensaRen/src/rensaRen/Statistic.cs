/*
 * Sends usage events to the web API without blocking or failing the caller. Each public method
 * builds a StatisticItemDto with the calling assembly's version, the user name and license server
 * details from Variables, then passes it to SendStatisticToDataBase. That method is async void, so
 * the call returns before sending completes, and every exception is swallowed.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using LanleTroAPI;
using LanleTroAPI.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;

namespace rensaRen
{
    public static class Statistic
    {
        public static void SendUpdaterStarting()
        {
            try
            {
                // GetCallingAssembly returns the assembly of the method that called this one, so
                // that component's version is the one reported.
                var currentVersion = GetVersion(Assembly.GetCallingAssembly());
                var dto = CreateStatisticDto("Quavevex", currentVersion, string.Empty, string.Empty, Event.ComponentStart, string.Empty);
                SendStatisticToDataBase(dto);
            }
            catch
            {
                // ignored
            }
        }

        public static void SendNotSignedStatistic()
        {
            try
            {
                var currentVersion = GetVersion(Assembly.GetCallingAssembly());
                var dto = CreateStatisticDto("Cracked Version", currentVersion, string.Empty, string.Empty, Event.Other, string.Empty);
                SendStatisticToDataBase(dto);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Being async void, the caller cannot await this. Errors are caught here because an
        /// exception escaping an async void method would not reach the caller's try block.
        /// </summary>
        private static async void SendStatisticToDataBase(StatisticItemDto dto)
        {
            try
            {
                using (var apiClient = await ApiClient.CreateClientAsync())
                {
                    // ConfigureAwait(false) lets the rest, including disposing the client, run on
                    // a thread-pool thread rather than the caller's context.
                    await apiClient.AddStatistic(dto).ConfigureAwait(false);
                }
            }
            catch
            {
                // ignored
            }
        }

        private static StatisticItemDto CreateStatisticDto(
            string componentName, string componentVersion,
            string product, string productVersion,
            Event eventType,
            string subComponentName,
            string note = null)
        {
            return new StatisticItemDto
            {
                ComponentName = componentName,
                ComponentVersion = componentVersion,
                Product = product,
                ProductVersion = productVersion,

                UserName = Environment.UserName,
                UserId = Variables.UserId,
                
                Event = eventType,
                SubComponentName = subComponentName,

                LocalLicenseServerPort = Variables.LocalLicenseServerPort.GetValueOrDefault(),
                LocalLicenseServerIpAddress = Variables.LocalLicenseServerIpAddress,
                WebLicenseServerGuid = Variables.WebLicenseServerGuid,
                WebLicenseServerUserEmail = Variables.WebLicenseServerUserEmail,
                IsServerLicenseIsLocal = Variables.IsLocalLicenseServerEnable,
                IsServerLicenseIsWeb = Variables.IsWebLicenseServerEnable,
                
                Note = note ?? string.Empty
            };
        }

        /// <summary>
        /// The version comes from the file on disk. If reading it fails, for example when Location
        /// is empty, the method falls back to the assembly version.
        /// </summary>
        private static string GetVersion(this Assembly assembly)
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            }
            catch
            {
                return assembly.GetName().Version.ToString();
            }
        }
    }
}
