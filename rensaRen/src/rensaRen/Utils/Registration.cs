/*
 * Builds machine identifiers for the licence check. These are a joined string of disk serial
 * numbers read through WMI, a machine id, and a test of whether a decrypted remote key shares a
 * serial with this machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace rensaRen.Utils
{
    /// <summary>
    /// Работа с регистрационным ключом
    /// </summary>
    public static class Registration
    {
        /// <summary>
        /// Serials are joined with ':', and a drive without a serial contributes an empty entry.
        /// For example, serials "A" and null give "A:".
        /// </summary>
        public static string GetHdSerialNumbersString()
        {
            var serialNumbers = new List<string>();
            foreach (HardDrive drive in HdCollection())
            {
                serialNumbers.Add(drive.SerialNo);
            }
            return string.Join(":", serialNumbers);
        }

        /// <summary>
        /// The date the licences are checked against: the machine's current date and time
        /// </summary>
        public static DateTime GetNowDate() => DateTime.Now;

        /// <summary>
        /// The id of this machine: the system's machine GUID, or when there is none, the MD5 of the
        /// machine name and the drives' serial numbers
        /// </summary>
        public static string GetMachineUniqueId()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                var machineGuid = key?.GetValue("MachineGuid")?.ToString();
                if (!string.IsNullOrEmpty(machineGuid))
                    return machineGuid;
            }

            // The fallback is the MD5 of the machine name plus the serial string, as 32 hex
            // characters.
            return Crypto.MDString(Environment.MachineName + GetHdSerialNumbersString());
        }

        /// <summary>
        /// One shared serial is enough to match. For example, a key decrypting to "A:B" matches a
        /// local "B:C".
        /// </summary>
        public static bool IsMatchHdSerialNumbers(string remoteRegKey)
        {
            var decryptedKey = Crypto.Decrypt(remoteRegKey, "<password>", "<salt>", "SHA1", 3, "<initial-vector>", 256);
            var decryptedKeys = decryptedKey.Split(':');
            var currentKeysArr = GetHdSerialNumbersString().Split(':');
            return decryptedKeys.Intersect(currentKeysArr).Any();
        }

        /// <summary>
        /// Makes two WMI queries: disk drives give model and interface type, and physical media
        /// give serials, which are paired with drives by position. Extra serials are dropped, and
        /// drives without one keep a null serial. A failed query is ignored, so the list can be
        /// empty.
        /// </summary>
        public static ArrayList HdCollection()
        {
            var colList = new ArrayList();
            try
            {
                ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject share in searcher.Get())
                {
                    var drive = new HardDrive
                    {
                        Model = share["Model"].ToString(),
                        Type = share["InterfaceType"].ToString()
                    };
                    colList.Add(drive);
                }
            }
            catch
            {
                // ignore
            }

            try
            {
                var searcher =
                    new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                var count = 0;
                foreach (ManagementObject share in searcher.Get())
                {
                    if (count < colList.Count)
                        ((HardDrive) colList[count]).SerialNo = share["SerialNumber"]?.ToString().Trim() ?? "None";
                    count++;
                }
            }
            catch
            {
                // ignore
            }

            return colList;
        }

        public class HardDrive
        {
            public HardDrive()
            {
                SerialNo = null;
                Type = null;
                Model = null;
            }

            public string Model { get; set; }

            //interface
            public string Type { get; set; }

            public string SerialNo { get; set; }
        }
    }
}
