/*
 * Parses the web license server settings from an XML node. The enable flag is read first, then the
 * GUID, and parsing stops at the first one that is missing or fails to parse. IsValid is set only
 * when both were read, and a GUID that was not read stays Guid.Empty.
 */
using System;
using System.Xml.Linq;

namespace rensaRen
{
    internal class WebLicenseServerSettings
    {
        public WebLicenseServerSettings(XContainer xElement)
        {
            if (bool.TryParse(xElement.Element("IsWebLicenseServerEnable")?.Value ?? string.Empty, out var b))
                IsWebLicenseServerEnable = b;
            else return;
            if (Guid.TryParse(xElement.Element("WebLicenseServerGuid")?.Value ?? string.Empty, out var guid))
                WebLicenseServerGuid = guid;
            else return;

            IsValid = true;
        }

        public bool IsValid { get; }
        public bool IsWebLicenseServerEnable { get; }
        public Guid WebLicenseServerGuid { get; }
    }
}
