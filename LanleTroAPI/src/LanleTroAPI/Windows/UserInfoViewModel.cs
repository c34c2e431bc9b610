using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LanleTroAPI.Mvvm;
using ModPlusAPI.UserInfo;
using rensaRen.Web.Dto.Enums;

namespace LanleTroAPI.Windows
{
    /// <summary>
    /// View model of <see cref="UserInfoWindow"/>: asks the web services for the signed-in user's info
    /// </summary>
    public class UserInfoViewModel : ObservableObject
    {
        private string _userName;
        private string _message;
        private List<string> _licenses = new List<string>();

        /// <summary>
        /// Create the view model
        /// </summary>
        /// <param name="product">The product the window is opened from</param>
        /// <param name="productVersion">Its version</param>
        public UserInfoViewModel(ProductFor? product, string productVersion)
        {
            Title = product.HasValue ? $"{product} {productVersion}".Trim() : "LanleTro";
        }

        /// <summary>
        /// Window title
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The window
        /// </summary>
        public Window ParentWindow { get; set; }

        /// <summary>
        /// The user downloaded the configuration file. No download is offered by this window, so it
        /// stays false
        /// </summary>
        public bool ConfigurationFileWasDownloaded { get; private set; }

        /// <summary>
        /// Name of the user
        /// </summary>
        public string UserName
        {
            get => _userName;
            private set
            {
                _userName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// State or error of the request
        /// </summary>
        public string Message
        {
            get => _message;
            private set
            {
                _message = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The user's subscriptions and licences, one line each
        /// </summary>
        public List<string> Licenses
        {
            get => _licenses;
            private set
            {
                _licenses = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Open the sign-in page of the web site
        /// </summary>
        public ICommand SignInCommand => new RelayCommand(() => Process.Start(UserInfoService.GetAppLoginUrl()));

        /// <summary>
        /// Ask for the user's info
        /// </summary>
        public async Task AuthorizationOnStartup()
        {
            if (Variables.UserId == 0 || string.IsNullOrEmpty(Variables.UserAuthToken))
            {
                Message = Language.GetItem("LanleTroAPI", "h1");
                return;
            }

            try
            {
                var userInfo = await UserInfoService.GetUserInfoResponseAsync(Variables.UserId, Variables.UserAuthToken);
                if (userInfo == null)
                    return;
                Variables.UserInfoHash = LanleTroAPI.Helpers.EncryptUserInfo(userInfo);
                UserName = userInfo.Name ?? userInfo.Login;
                Message = UserInfoService.IsUserBlocked(userInfo) ? Language.GetItem("LanleTroAPI", "h2") : string.Empty;
                Licenses = userInfo.SubscribeLicenses.Select(s => $"{s.Product}: {s.StartDate:d} - {s.EndDate:d}")
                    .Concat(userInfo.SingleFunctionLicenses.Select(l => $"{l.LocalName} ({l.ProductFor} {l.ProductVersion})"))
                    .ToList();
            }
            catch (Exception exception)
            {
                Message = exception.Message;
            }
        }
    }
}
