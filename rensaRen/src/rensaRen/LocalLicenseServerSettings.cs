/*
 * Parses the local license server settings from an XML node. The enable flag, the IP address and
 * the port are read in that order, and parsing stops at the first one that is missing or invalid,
 * so IsValid is true only when all three were read.
 */
using System.Xml.Linq;

namespace rensaRen
{
    internal class LocalLicenseServerSettings
    {
        public LocalLicenseServerSettings(XContainer xElement)
        {
            if (bool.TryParse(xElement.Element("IsLocalLicenseServerEnable")?.Value ?? string.Empty, out var b))
                IsLocalLicenseServerEnable = b;
            else return;
            var ip = xElement.Element("LocalLicenseServerIpAddress")?.Value ?? string.Empty;
            if (!string.IsNullOrEmpty(ip))
                LocalLicenseServerIpAddress = ip;
            else return;
            if (int.TryParse(xElement.Element("LocalLicenseServerPort")?.Value ?? string.Empty, out var port)
                && port <= 65535)
            {
                LocalLicenseServerPort = port;
            }
            else return;

            IsValid = true;
        }

        public bool IsValid { get; }
        public bool IsLocalLicenseServerEnable { get; }
        public string LocalLicenseServerIpAddress { get; }
        public int LocalLicenseServerPort { get; }
    }
}
