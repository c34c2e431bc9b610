/*
 * A WPF control that edits the license-server settings stored in the static Variables class and
 * raises PropertyChanged so its XAML bindings refresh. A combo box selects no server, a local
 * server (IP and port) or the web server (account email and identifier), and the two enable flags
 * are kept mutually exclusive. Commands check, stop and restore the local connection through
 * ClientStarter and the web notifications through WebLicenseServerClient.Instance, and the CanStop
 * flags decide which of each stop/restore pair can run. The host must set SupportedProduct before
 * the control loads, because the start commands and the per-product startup flag depend on it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanleTroAPI.Enums;
using LanleTroAPI.LicenseServer;
using LanleTroAPI.Mvvm;
using LanleTroAPI.Windows.Helpers;
using LanleTroStyle.Controls;
using LanleTroStyle.Controls.Dialogs;
using rensaRen;

namespace LanleTroAPI.Windows.Controls
{
    /// <summary>
    /// Логика взаимодействия для LicenseServerSettingsControl.xaml
    /// </summary>
    public partial class LicenseServerSettingsControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Tracks whether the local connection is running, so that Stop is enabled when it is true
        /// and Restore when it is false; OnLoaded sets it from ClientStarter.
        /// </summary>
        private bool _canStopLocalLicenseServerConnection;
        private bool _canStopWebLicenseServerNotification;
        /// <summary>
        /// A null value means the organization config has not been read yet; after the first read
        /// the value is cached, so later changes to the config file are not seen by this instance.
        /// </summary>
        private bool? _isLocalLicenseServerSettingsSetByOrganization;
        private bool? _isWebLicenseServerSettingsSetByOrganization;

        /// <summary>
        /// Создание экземпляра
        /// </summary>
        public LicenseServerSettingsControl()
        {
            // InitializeComponent runs first, so the resource dictionary loaded from XAML is the
            // one that gets restyled and given language providers.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            LanleTroAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            // Selection and flags are set up in Loaded rather than here, so they are read again
            // each time the control is shown.
            Loaded += OnLoaded;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Событие при изменении типа сервера лицензий
        /// </summary>
        public event EventHandler ServerTypeChanged;

        /// <summary>
        /// Поддерживаемый продукт
        /// </summary>
        public SupportedProduct? SupportedProduct { get; set; }

        /// <summary>
        /// Можно управлять подключением (отменить - возобновить)
        /// </summary>
        public bool CanStartStop => SupportedProduct.HasValue;

        #region Локальный сервер лицензий

        /// <summary>
        /// <c>true</c> if organization is set local license server settings
        /// </summary>
        public bool IsLocalLicenseServerSettingsSetByOrganization
        {
            get
            {
                if (!_isLocalLicenseServerSettingsSetByOrganization.HasValue)
                    _isLocalLicenseServerSettingsSetByOrganization = OrganizationConfigFile.IsLocalLicenseServerSettingsSet;

                return _isLocalLicenseServerSettingsSetByOrganization.Value;
            }
        }

        /// <summary>
        /// Включён вариант запроса лицензий с локального сервера (указан IP адрес и порт)
        /// </summary>
        public bool IsLocalLicenseServerEnable
        {
            get => Variables.IsLocalLicenseServerEnable;
            set
            {
                Variables.IsLocalLicenseServerEnable = value;
                // Turning local on turns web off; the web setter then receives false, so it does
                // not turn local back off and the two setters never loop.
                if (value)
                    IsWebLicenseServerEnable = false;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IP адрес сервера
        /// </summary>
        public string LocalLicenseServerIpAddress
        {
            get => Variables.LocalLicenseServerIpAddress;
            set
            {
                Variables.LocalLicenseServerIpAddress = value;
                // Only the dependent check flag is notified, because a change of address can
                // switch IsEnabledCheckLocalLicenseServer on or off.
                OnPropertyChanged(nameof(IsEnabledCheckLocalLicenseServer));
            }
        }

        /// <summary>
        /// Порт
        /// </summary>
        public int? LocalLicenseServerPort
        {
            get => Variables.LocalLicenseServerPort;
            set
            {
                Variables.LocalLicenseServerPort = value;
                OnPropertyChanged(nameof(IsEnabledCheckLocalLicenseServer));
            }
        }

        /// <summary>
        /// Флаг - можно ли отменить подключение к локальному серверу лицензий
        /// </summary>
        public bool CanStopLocalLicenseServerConnection
        {
            get => _canStopLocalLicenseServerConnection;
            set
            {
                // The equality guard skips notifications that change nothing, which also avoids
                // needless re-queries of the commands' CanExecute.
                if (_canStopLocalLicenseServerConnection == value)
                    return;
                _canStopLocalLicenseServerConnection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Можно ли запустить проверку доступности сервера
        /// </summary>
        public bool IsEnabledCheckLocalLicenseServer =>
            !string.IsNullOrEmpty(LocalLicenseServerIpAddress) && LocalLicenseServerPort > 0;

        /// <summary>
        /// Команда для проверки подключения к локальному серверу лицензий
        /// </summary>
        public ICommand CheckLocalLicenseServerConnectionCommand
        {
            get
            {
                // Each read of the property builds a new command; the dialog title depends on the
                // availability result, and the text shows the address and port as "ip:port".
                return new AsyncCommand(() => SafeExecute.ExecuteAsync(async () =>
                {
                    await DialogManager.ShowMessageAsync(
                        (LanleTroWindow)Window.GetWindow(this),
                        ClientStarter.IsLicenseServerAvailable() ? LanleTroAPI.Language.GetItem("LanleTroAPI", "h21") : LanleTroAPI.Language.GetItem("LanleTroAPI", "h20"),
                        $"{LanleTroAPI.Language.GetItem("LanleTroAPI", "h22")} {LocalLicenseServerIpAddress}:{LocalLicenseServerPort}");
                }), null, null
                );
            }
        }

        /// <summary>
        /// Команда для отключения локального сервер лицензий
        /// </summary>
        public ICommand StopLocalLicenseServerCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            // The flag becomes false only after StopConnection succeeds; if it
                            // throws, the flag is unchanged and the error is shown in a box.
                            ClientStarter.StopConnection();
                            CanStopLocalLicenseServerConnection = false;
                        }
                        catch (Exception exception)
                        {
                            ExceptionBox.Show(exception);
                        }
                    },
                    _ => CanStopLocalLicenseServerConnection);
            }
        }

        /// <summary>
        /// Команда для возобновления работы локального сервера лицензий
        /// </summary>
        public ICommand RestoreLocalLicenseServerCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // When SupportedProduct is null nothing is started, but the flag is still
                        // set to true.
                        if (SupportedProduct != null)
                            ClientStarter.StartConnection((SupportedProduct)SupportedProduct);
                        CanStopLocalLicenseServerConnection = true;
                    });
                }, 
                    _ => !CanStopLocalLicenseServerConnection);
            }
        }

        #endregion

        #region Веб-сервер лицензий

        /// <summary>
        /// <c>true</c> if organization is set web license server settings
        /// </summary>
        public bool IsWebLicenseServerSettingsSetByOrganization
        {
            get
            {
                if (!_isWebLicenseServerSettingsSetByOrganization.HasValue)
                    _isWebLicenseServerSettingsSetByOrganization = OrganizationConfigFile.IsWebLicenseServerSettingsSet;

                return _isWebLicenseServerSettingsSetByOrganization.Value;
            }
        }

        /// <summary>
        /// Включён вариант запроса лицензий с веб-сервера лицензий
        /// </summary>
        public bool IsWebLicenseServerEnable
        {
            get => Variables.IsWebLicenseServerEnable;
            set
            {
                Variables.IsWebLicenseServerEnable = value;
                // This mirrors the local setter: enabling web clears local, and the nested call
                // with false ends the chain.
                if (value)
                    IsLocalLicenseServerEnable = false;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Уникальный идентификатор для веб-сервера лицензий
        /// </summary>
        public string WebLicenseServerGuid
        {
            get => Variables.WebLicenseServerGuid.ToString();
            set
            {
                // An empty or null text resets the stored identifier to Guid.Empty; text that does
                // not parse as a Guid is ignored and the stored value stays.
                if (string.IsNullOrEmpty(value))
                {
                    Variables.WebLicenseServerGuid = Guid.Empty;
                    WebLicenseServerClient.Instance.ReloadLicenseServerData();
                }
                else if (Guid.TryParse(value, out var guid))
                {
                    Variables.WebLicenseServerGuid = guid;
                    WebLicenseServerClient.Instance.ReloadLicenseServerData();
                }

                // The check flag is notified even when the input was ignored, so bindings re-read
                // it from the stored value.
                OnPropertyChanged(nameof(IsEnabledCheckWebLicenseServer));
            }
        }

        /// <summary>
        /// E-Mail для входа в учетную запись на веб-сервере лицензий
        /// </summary>
        public string WebLicenseServerUserEmail
        {
            get => Variables.WebLicenseServerUserEmail;
            set
            {
                Variables.WebLicenseServerUserEmail = value;
                // Every change of email, including to an empty one, makes the web client reload
                // its server data.
                WebLicenseServerClient.Instance.ReloadLicenseServerData();
                OnPropertyChanged(nameof(IsEnabledCheckWebLicenseServer));
            }
        }

        /// <summary>
        /// Флаг - можно ли отменить подключение для уведомлений
        /// </summary>
        public bool CanStopWebLicenseServerNotification
        {
            get => _canStopWebLicenseServerNotification;
            set
            {
                if (_canStopWebLicenseServerNotification == value)
                    return;
                _canStopWebLicenseServerNotification = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Флаг - можно ли проверить сервер лицензий 
        /// </summary>
        public bool IsEnabledCheckWebLicenseServer
        {
            get
            {
                // The check is allowed only with a non-empty email and an identifier that parses
                // as a Guid.
                return !string.IsNullOrEmpty(WebLicenseServerUserEmail) &&
                       Guid.TryParse(WebLicenseServerGuid, out _);
            }
        }

        /// <summary>
        /// Команда для проверки статуса для веб-сервера лицензий
        /// </summary>
        public ICommand CheckWebLicenseServerStatusCommand
        {
            get
            {
                return new AsyncCommand(() => SafeExecute.ExecuteAsync(async () =>
                {
                    // SupportedProduct is passed as it is and may be null.
                    await WebLicenseServerClient.Instance.ShowLicenseServerStatus((LanleTroWindow)Window.GetWindow(this), SupportedProduct);
                }), null, null);
            }
        }

        /// <summary>
        /// Команда для отключения веб-сервера лицензий
        /// </summary>
        public ICommand StopWebLicenseServerNotificationsCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        WebLicenseServerClient.Instance.Stop();
                        // Unlike the local stop command, this one has no try/catch, so an
                        // exception from Stop leaves the flag unchanged and propagates out of the
                        // command.
                        CanStopWebLicenseServerNotification = false;
                    },
                    _ => CanStopWebLicenseServerNotification);
            }
        }

        /// <summary>
        /// Команда для возобновления работы веб-сервера лицензий
        /// </summary>
        public ICommand RestoreWebLicenseServerNotificationsCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        // As with the local restore, the flag becomes true even when no product is
                        // set and nothing was started.
                        if (SupportedProduct != null)
                            WebLicenseServerClient.Instance.Start((SupportedProduct)SupportedProduct);
                        CanStopWebLicenseServerNotification = true;
                    },
                    _ => !CanStopWebLicenseServerNotification);
            }
        }

        #endregion

        /// <summary>
        /// <c>true</c> if user can select license server type
        /// </summary>
        public bool IsEnabledServerLicenseType => !IsLocalLicenseServerSettingsSetByOrganization 
                                                  && !IsWebLicenseServerSettingsSetByOrganization;

        /// <summary>
        /// Отключение подключения к лицензиям на следующем запуске программы
        /// </summary>
        public bool DisableConnectionWithLicenseServerOnNextStartup
        {
            get
            {
                // The flag is stored per product; a null or any other product reads as false.
                if (SupportedProduct == LanleTroAPI.Enums.SupportedProduct.AutoCAD)
                    return Variables.DisableConnectionWithLicenseServerInAutoCAD;
                if (SupportedProduct == LanleTroAPI.Enums.SupportedProduct.Revit)
                    return Variables.DisableConnectionWithLicenseServerInRevit;
                if (SupportedProduct == LanleTroAPI.Enums.SupportedProduct.Renga)
                    return Variables.DisableConnectionWithLicenseServerInRenga;

                return false;
            }
            set
            {
                // For a null or unlisted product the setter stores nothing, so the value is lost.
                if (SupportedProduct == LanleTroAPI.Enums.SupportedProduct.AutoCAD)
                    Variables.DisableConnectionWithLicenseServerInAutoCAD = value;
                if (SupportedProduct == LanleTroAPI.Enums.SupportedProduct.Revit)
                    Variables.DisableConnectionWithLicenseServerInRevit = value;
                if (SupportedProduct == LanleTroAPI.Enums.SupportedProduct.Renga)
                    Variables.DisableConnectionWithLicenseServerInRenga = value;
            }
        }

        /// <summary>
        /// Можно увидеть и изменить флаг DisableConnectionWithLicenseServerOnNextStartup
        /// </summary>
        public bool IsVisibleDisableConnectionWithLicenseServerOnNextStartup
        {  
            // Hidden when no product is set or when index 0, "no license server", is selected.
            get => CanStartStop && CbLicenseServerType.SelectedIndex != 0;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Attached again below: a handler of an earlier load is dropped, so a reload neither
            // doubles it nor runs it for the selection set here.
            CbLicenseServerType.SelectionChanged -= CbLicenseServerType_OnSelectionChanged;

            // Local is checked first; because the setters keep the two flags exclusive, at most
            // one of them is normally true.
            if (IsLocalLicenseServerEnable)
                CbLicenseServerType.SelectedIndex = 1;
            else if (IsWebLicenseServerEnable)
                CbLicenseServerType.SelectedIndex = 2;
            else
                CbLicenseServerType.SelectedIndex = 0;

            // These flags follow the real running state each time the control loads, not their
            // last values in this instance.
            CanStopLocalLicenseServerConnection = ClientStarter.IsClientWorking();
            CanStopWebLicenseServerNotification = WebLicenseServerClient.Instance.IsWorked;

            CbLicenseServerType.SelectionChanged += CbLicenseServerType_OnSelectionChanged;
            // These notifications are needed because SupportedProduct is a plain property without
            // notification and may have been set after the bindings first read these values.
            OnPropertyChanged(nameof(DisableConnectionWithLicenseServerOnNextStartup));
            OnPropertyChanged(nameof(IsVisibleDisableConnectionWithLicenseServerOnNextStartup));
            OnPropertyChanged(nameof(CanStartStop));
        }

        private void CbLicenseServerType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 0 - Не использовать сервер лицензий
            // 1 - Использовать собственный сервер лицензий (необходим IP и порт)
            // 2 - Веб-сервер лицензий (необходима учётная запись)
            if (CbLicenseServerType.SelectedIndex == 1)
            {
                // The setter also clears the web flag, so selecting an index never leaves both
                // flags on.
                IsLocalLicenseServerEnable = true;
            }
            else if (CbLicenseServerType.SelectedIndex == 2)
            {
                IsWebLicenseServerEnable = true;
            }
            else
            {
                // Index 0 and any other index, such as -1 when nothing is selected, turn both
                // server types off.
                IsLocalLicenseServerEnable = false;
                IsWebLicenseServerEnable = false;
            }

            // Hosts learn about the change through this event after the stored flags have already
            // been updated.
            ServerTypeChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(IsVisibleDisableConnectionWithLicenseServerOnNextStartup));
        }

        /// <summary>Событие при изменении любого свойства класса</summary>
        /// <param name="propertyName">Имя свойства</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name when no name is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
