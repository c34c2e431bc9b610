/*
 * Builds the proxy for outgoing web requests from values read through RegistryUtils. When
 * UseProxySettings is true, a configured address produces an explicit WebProxy, and an empty
 * address falls back to the system proxy. Otherwise the default proxy is used, or the system proxy
 * when the default is null.
 */
using System;
using System.Net;
using rensaRen.Utils;

#pragma warning disable 1591

namespace rensaRen
{
    public static class Proxy
    {
        private const string UseProxySettingsName = "UseProxySettings";
        private const string ProxySettingsLogin = "ProxySettingsLogin";
        private const string ProxySettingsPassword = "ProxySettingsPassword";
        private const string ProxySettingsAddress = "ProxySettingsAddress";
        private const string ProxySettingsPort = "ProxySettingsPort";

        /// <summary>
        /// A missing value or one that is not a boolean counts as false.
        /// </summary>
        private static bool UseProxySettings =>
            bool.TryParse(RegistryUtils.GetValue(UseProxySettingsName), out var b) && b;

        public static IWebProxy GetWebProxy()
        {
            if (UseProxySettings)
            {
                var webProxy = new WebProxy();
                var proxyAddress = RegistryUtils.GetValue(ProxySettingsAddress);
                var address = proxyAddress + ":" +
                              RegistryUtils.GetValue(ProxySettingsPort);
                if (!string.IsNullOrEmpty(proxyAddress))
                {
                    if (address.StartsWith("https") || address.StartsWith("http"))
                        webProxy.Address = new Uri(address);
                    else
                        webProxy.Address = new Uri("http://" + address);

                    var login = RegistryUtils.GetValue(ProxySettingsLogin);
                    var password = RegistryUtils.GetValue(ProxySettingsPassword);
                    // Explicit credentials are used only when both login and password are set;
                    // otherwise the logged-on user's credentials are sent.
                    if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(password))
                    {
                        var credential = new NetworkCredential(login, password);
                        webProxy.Credentials = credential;
                    }
                    else
                    {
                        webProxy.UseDefaultCredentials = true;
                    }
                }
                else
                {
                    return WebRequest.GetSystemWebProxy();
                }

                return webProxy;
            }

            var proxy = WebRequest.DefaultWebProxy;
            // GetSystemWebProxy can throw PlatformNotSupportedException; in that case the method
            // returns the null default proxy.
            try
            {
                if (proxy == null)
                    proxy = WebRequest.GetSystemWebProxy();
            }
            catch (PlatformNotSupportedException)
            {
                // Ignore
            }

            return proxy;
        }
    }
}
