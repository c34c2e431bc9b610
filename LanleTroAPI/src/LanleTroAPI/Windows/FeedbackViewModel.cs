using System;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LanleTroAPI.Mvvm;
using LanleTroAPI.Web;
using rensaRen.Web.Dto;

namespace LanleTroAPI.Windows
{
    /// <summary>
    /// View model of <see cref="FeedbackWindow"/>: mails the message with the e-mail settings of the
    /// web services
    /// </summary>
    public class FeedbackViewModel : ObservableObject
    {
        private readonly Window _window;
        private readonly string _product;
        private EmailSettingsDto _emailSettings;
        private string _status;

        /// <summary>
        /// Create the view model
        /// </summary>
        /// <param name="window">The window</param>
        /// <param name="product">The product the feedback is about</param>
        public FeedbackViewModel(Window window, string product = null)
        {
            _window = window;
            _product = product;
        }

        /// <summary>
        /// E-mail of the user, for the answer
        /// </summary>
        public string UserEmail { get; set; }

        /// <summary>
        /// The message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The e-mail settings are loaded
        /// </summary>
        public bool IsReady => _emailSettings != null && _emailSettings.IsAvailable();

        /// <summary>
        /// State of loading and sending
        /// </summary>
        public string Status
        {
            get => _status;
            private set
            {
                _status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Send the message and close the window
        /// </summary>
        public ICommand SendCommand => new AsyncCommand(Send, _ => IsReady && !string.IsNullOrWhiteSpace(Message), e => Status = e.Message);

        /// <summary>
        /// Load the e-mail settings
        /// </summary>
        public async void Initialization()
        {
            try
            {
                using (var apiClient = await ApiClient.CreateClientAsync())
                    _emailSettings = await apiClient.GetFeedbackEmailSettings();
                Status = IsReady ? string.Empty : Language.GetItem("LanleTroAPI", "h3");
            }
            catch (Exception exception)
            {
                Status = exception.Message;
            }

            OnPropertyChanged(nameof(IsReady));
        }

        private async Task Send()
        {
            using (var message = new MailMessage(_emailSettings.Address, _emailSettings.Address))
            using (var smtp = new SmtpClient(_emailSettings.Host, _emailSettings.Port))
            {
                message.Subject = $"Feedback {_product}".Trim();
                message.Body = $"{UserEmail}{Environment.NewLine}{Message}";
                if (!string.IsNullOrWhiteSpace(UserEmail))
                    message.ReplyToList.Add(UserEmail);
                smtp.Credentials = new NetworkCredential(_emailSettings.UserName, _emailSettings.Password);
                smtp.EnableSsl = true;
                await smtp.SendMailAsync(message);
            }

            _window.Close();
        }
    }
}
