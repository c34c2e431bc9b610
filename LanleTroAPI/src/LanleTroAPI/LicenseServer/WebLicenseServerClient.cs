using System;
using System.Threading.Tasks;
using System.Timers;
using LanleTroAPI.Enums;
using LanleTroAPI.Web;
using LanleTroStyle.Controls;
using LanleTroStyle.Controls.Dialogs;
using rensaRen.Web;

namespace LanleTroAPI.LicenseServer
{
    /// <summary>
    /// Client of the web licence server of the organisation (<see cref="Variables.WebLicenseServerGuid"/>),
    /// reached through the web services: it takes a licence for the user
    /// (<see cref="Variables.WebLicenseServerUserEmail"/>) and confirms it every few minutes
    /// </summary>
    public class WebLicenseServerClient
    {
        private const string Route = "licenseserver/";
        private readonly Timer _timer = new Timer(TimeSpan.FromMinutes(5).TotalMilliseconds);
        private Guid _serverGuid;
        private string _userEmail;
        private SupportedProduct _product;

        private WebLicenseServerClient()
        {
            ReloadLicenseServerData();
            _timer.Elapsed += async (_, _) => await TakeLicense();
        }

        /// <summary>
        /// The client
        /// </summary>
        public static WebLicenseServerClient Instance { get; } = new WebLicenseServerClient();

        /// <summary>
        /// A licence is held from the server
        /// </summary>
        public bool IsWorked { get; private set; }

        /// <summary>
        /// Read the server id and the e-mail from the settings again
        /// </summary>
        public void ReloadLicenseServerData()
        {
            _serverGuid = Variables.WebLicenseServerGuid;
            _userEmail = Variables.WebLicenseServerUserEmail;
        }

        /// <summary>
        /// Ask the server for its state and show the answer
        /// </summary>
        public async Task ShowLicenseServerStatus(LanleTroWindow window, SupportedProduct? product)
        {
            string title, message;
            try
            {
                message = await Request("status", product);
                title = Language.GetItem("LanleTroAPI", "h21");
            }
            catch (Exception exception)
            {
                message = exception.Message;
                title = Language.GetItem("LanleTroAPI", "h20");
            }

            await DialogManager.ShowMessageAsync(window, title, message);
        }

        /// <summary>
        /// Take a licence for the product and keep confirming it
        /// </summary>
        public async void Start(SupportedProduct product)
        {
            _product = product;
            await TakeLicense();
        }

        /// <summary>
        /// Stop confirming and give the licence back
        /// </summary>
        public async void Stop()
        {
            _timer.Stop();
            if (!IsWorked)
                return;
            IsWorked = false;
            try
            {
                await Request("release", _product);
            }
            catch (Exception)
            {
                // the server frees a licence that is not confirmed anyway
            }
        }

        private async Task TakeLicense()
        {
            try
            {
                await Request("take", _product);
                IsWorked = true;
                _timer.Start();
            }
            catch (Exception)
            {
                IsWorked = false;
                _timer.Stop();
            }
        }

        private async Task<string> Request(string action, SupportedProduct? product)
        {
            using (var apiClient = await ApiClient.CreateClientAsync())
            {
                var body = new { ServerGuid = _serverGuid, UserEmail = _userEmail, Product = product?.ToString() }.ToStringContent();
                var response = await apiClient.HttpClient.PostAsync(Route + action, body);
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
