using System;
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using rensaRen.Utils;
using rensaRen.Web.Dto;

namespace LanleTroAPI
{
    /// <summary>
    /// Machine data and the local store of the user info
    /// </summary>
    public static class Helpers
    {
        // The library's own key of the stored user info; the password is the machine's id, so a
        // stored value is read back only on the machine that wrote it.
        private const string UserInfoSalt = "LanleTroUserInfo";
        private const string UserInfoVector = "UserInfoVector16";

        /// <summary>
        /// MAC address of the first working network interface that is not a loopback
        /// </summary>
        public static string GetMacAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(a => !string.IsNullOrEmpty(a)) ?? string.Empty;
        }

        /// <summary>
        /// Encrypt the user info for storing
        /// </summary>
        internal static string EncryptUserInfo(UserInfoResponseDto userInfo)
        {
            return Crypto.Encrypt(JsonConvert.SerializeObject(userInfo), Registration.GetMachineUniqueId(), UserInfoSalt, "SHA1", 3, UserInfoVector);
        }

        /// <summary>
        /// Read the user info stored by <see cref="EncryptUserInfo"/>; null when it can't be read
        /// </summary>
        internal static UserInfoResponseDto DecryptUserInfo(string hash)
        {
            try
            {
                return JsonConvert.DeserializeObject<UserInfoResponseDto>(
                    Crypto.Decrypt(hash, Registration.GetMachineUniqueId(), UserInfoSalt, "SHA1", 3, UserInfoVector));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
