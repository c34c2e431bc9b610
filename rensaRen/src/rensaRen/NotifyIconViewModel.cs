/*
 * View model for the tray icon and its context menu. The constructor reads all menu texts once
 * from the AutoUpdater and Common language sections, so the language must already be loaded. It
 * also hooks the icon's menu-open events. Each time the menu opens, the remote version is cleared
 * and then fetched again asynchronously. The configurator, change history and components items are
 * enabled from the state of dependent apps and a connection check. Commands open windows held in
 * static fields so that one of each is shown at a time; others run the updater or open folders.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using rensaRen.Utils;
using rensaRen.Web;
using rensaRen.Xaml;
using static System.String;
using static System.Diagnostics.Process;

namespace rensaRen
{
    /// <summary>
    /// View model of the tray icon
    /// </summary>
    public class NotifyIconViewModel : IDisposable, INotifyPropertyChanged
    {
        private static readonly string LangItem = "AutoUpdater";
        private readonly TaskbarIcon _taskbarIcon;

        /// <summary>
        /// These window fields are static, so all instances share them. Each is reset to null by
        /// its window's Closed handler, which lets the next command create a new window.
        /// </summary>
        private static ChangeStory _changeStory;
        private static ComponentsInfo _componentsInfo;
        private static Settings _settings;
        private string _remoteGeneralVersion;
        /// <summary>
        /// The flags start true, so the menu items are enabled until the first menu opening
        /// recomputes them.
        /// </summary>
        private bool _isEnabledOpenConfigurator = true;
        private bool _isEnabledChangeStory = true;
        private bool _isEnabledComponents = true;

        /// <summary>
        /// Конструктор
        /// </summary>
        public NotifyIconViewModel(TaskbarIcon taskbarIcon)
        {
            _taskbarIcon = taskbarIcon;
            CheckUpdatesHeader = Language.GetItem(LangItem, "cm2");
            CheckUpdatesToolTip = Language.GetItem(LangItem, "tt1");
            ChangeStoryToolTip = Language.GetItem(LangItem, "tt2");
            ChangeStoryHeader = Language.GetItem(LangItem, "cm3");
            OpenConfiguratorHeader = Language.GetItem(LangItem, "cm5");
            OpenConfiguratorToolTip = Language.GetItem(LangItem, "tt3");
            ShowSettingsHeader = Language.GetItem(LangItem, "cm6");
            ShowSettingsToolTip = Language.GetItem(LangItem, "tt4");
            ExitApplicationHeader = Language.GetItem(LangItem, "cm7");
            OpenModPlusFolderHeader = Language.GetItem(LangItem, "cm8");
            OpenModPlusFolderToolTip = Language.GetItem(LangItem, "tt7");
            OpenUserDataFolderHeader = Language.GetItem(LangItem, "cm9");
            OpenUserDataFolderToolTip = Language.GetItem(LangItem, "tt8");
            ComponentsHeader = Language.GetItem(LangItem, "cm10");
            ComponentsToolTip = Language.GetItem(LangItem, "tt10");

            CurrentVersionHeader = Language.GetItem("Common", "currentGeneralVersion") + ":";
            RemoteVersionHeader = Language.GetItem("Common", "remoteGeneralVersion") + ":";

            taskbarIcon.TrayContextMenuOpen += TaskbarIconOnTrayContextMenuOpen;
            taskbarIcon.PreviewTrayContextMenuOpen += TaskbarIconOnPreviewTrayContextMenuOpen;
        }
        
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        #region Languages

        public string CheckUpdatesHeader { get; }

        public string CheckUpdatesToolTip { get; }

        public string ChangeStoryHeader { get; }

        public string ChangeStoryToolTip { get; }

        public string OpenConfiguratorHeader { get; }

        public string OpenConfiguratorToolTip { get; }

        public string ShowSettingsHeader { get; }

        public string ShowSettingsToolTip { get; }

        public string ExitApplicationHeader { get; }

        public string OpenModPlusFolderHeader { get; }

        public string OpenModPlusFolderToolTip { get; }

        public string OpenUserDataFolderHeader { get; }

        public string OpenUserDataFolderToolTip { get; }

        public string ComponentsHeader { get; }

        public string ComponentsToolTip { get; }

        public string CurrentVersionHeader { get; }

        public string RemoteVersionHeader { get; }

        #endregion

        /// <summary>
        /// Bound enable flags raise PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsEnabledOpenConfigurator
        {
            get => _isEnabledOpenConfigurator;
            set
            {
                if (_isEnabledOpenConfigurator == value)
                    return;
                _isEnabledOpenConfigurator = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabledChangeStory
        {
            get => _isEnabledChangeStory;
            set
            {
                if (_isEnabledChangeStory == value)
                    return;
                _isEnabledChangeStory = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabledComponents
        {
            get => _isEnabledComponents;
            set
            {
                if (_isEnabledComponents == value)
                    return;
                _isEnabledComponents = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand over the same method.
        /// </summary>
        public ICommand ShowSettingsCommand => new DelegateCommand(OpenSettings);

        /// <summary>
        /// A DoubleMouseClick setting of 0 opens settings; any other value launches the
        /// configurator.
        /// </summary>
        public ICommand DoubleMouseClick => new DelegateCommand(() =>
        {
            if (UpdaterSettings.DoubleMouseClick == 0)
            {
                OpenSettings();
            }
            else
            {
                OpenConfiguratorInternal();
            }
        });

        /// <summary>
        /// The wait runs on a pool thread. The check then goes back to the UI dispatcher at
        /// Background priority, because Updater is created and run there. Awaiting BeginInvoke
        /// finishes only after the check has run.
        /// </summary>
        public ICommand CheckUpdatesCommand => new DelegateCommand(async () =>
        {
            await Task.Run(async () =>
            {
                // Для надёжности применения обновлений
                await Task.Delay(500);
                if (Application.Current.Dispatcher != null)
                    await Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Background,
                        new Action(() =>
                        {
                            var updater = new Updater();
                            updater.CheckAndUpdateAll(true);
                        }));
            });
        });

        /// <summary>
        /// A second click brings the existing change history window forward instead of opening
        /// another.
        /// </summary>
        public ICommand ChangeStoryCommand => new DelegateCommand(() =>
        {
            if (_changeStory == null)
            {
                _changeStory = new ChangeStory();
                _changeStory.Closed += (_, _) => { _changeStory = null; };
                _changeStory.Show();
            }
            else
            {
                _changeStory.Activate();
            }
        });

        public ICommand OpenConfigurator => new DelegateCommand(OpenConfiguratorInternal);

        /// <summary>
        /// Открыть папку ModPlus
        /// </summary>
        public ICommand OpenModPlusFolderCommand => new DelegateCommand(() =>
        {
            // Process.Start with a folder path opens that folder in the shell.
            Start(UpdaterSettings.CurDir);
        });

        /// <summary>
        /// Открыть папку с пользовательскими данными
        /// </summary>
        public ICommand OpenUserDataFolderCommand => new DelegateCommand(() =>
        {
            Start(UpdaterSettings.UserDataDirectory);
        });

        /// <summary>
        /// Закрыть приложение
        /// </summary>
        public ICommand ExitApplicationCommand => new DelegateCommand(Application.Current.Shutdown);

        /// <summary>
        /// Always collapsed, so the test command is never shown in the menu.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Visibility IsVisibleTestMenuItem => Visibility.Collapsed;

        [ExcludeFromCodeCoverage]
        public ICommand TestCommand => new DelegateCommand(async () =>
        {
            var context = new NewPluginsDemoContext();
            await NewPluginsInstallRequestService.Request(context.Plugins);

            UpdaterHelpers.ShowCustomBalloon(
                new SubscribeEnding("Заканчивается подписка на Revit\nОсталось меньше 1 дня. Спеши!"), 
                PopupAnimation.Slide,
                null);
        });

        /// <summary>
        /// The components window follows the same single-instance pattern as the change history.
        /// </summary>
        public ICommand ComponentsCommand => new DelegateCommand(() =>
        {
            if (_componentsInfo == null)
            {
                _componentsInfo = new ComponentsInfo();
                _componentsInfo.Closed += (_, _) => _componentsInfo = null;
                _componentsInfo.Show();
            }
            else
            {
                _componentsInfo.Activate();
            }
        });

        #endregion

        #region Methods

        public string Status { get; private set; }

        /// <summary>
        /// Derived from Status with no own notification, so SetStatus raises both names.
        /// </summary>
        public Visibility StatusVisibility => !IsNullOrEmpty(Status) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Read fresh from UpdaterSettings on each access. RaiseCurrentGeneralVersionChanged is
        /// what makes bindings refresh it.
        /// </summary>
        public string CurrentGeneralVersion => UpdaterSettings.CurrentGeneralVersion;

        public string RemoteGeneralVersion
        {
            get => _remoteGeneralVersion;
            set
            {
                if (_remoteGeneralVersion == value)
                    return;
                _remoteGeneralVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Passes through to the TaskbarIcon and raises no change notification.
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get => _taskbarIcon.Icon;
            set => _taskbarIcon.Icon = value;
        }

        public void Dispose()
        {
            _taskbarIcon?.Dispose();
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            _taskbarIcon.ShowBalloonTip(title, message, symbol);
        }

        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            _taskbarIcon.ShowCustomBalloon(balloon, animation, timeout);
        }

        public void SetStatus(string status)
        {
            Status = status;
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(StatusVisibility));
        }

        public ContextMenu GetContextMenu()
        {
            return _taskbarIcon.ContextMenu;
        }

        /// <summary>
        /// Each call adds one more handler, and nothing here removes it. Every subscribed action
        /// runs on each balloon click.
        /// </summary>
        public void SubscribeOnTrayBalloonTipClicked(Action action)
        {
            _taskbarIcon.TrayBalloonTipClicked += (_, _) => { action(); };
        }

        [ExcludeFromCodeCoverage]
        public void RaiseCurrentGeneralVersionChanged()
        {
            OnPropertyChanged(nameof(CurrentGeneralVersion));
        }

        private static void OpenSettings()
        {
            if (_settings == null)
            {
                _settings = new Settings();
                _settings.Closed += (_, _) => _settings = null;
                _settings.Show();
            }
            else
            {
                _settings.Activate();
            }
        }

        /// <summary>
        /// Starts mpConfig.exe only if it exists in CurDir. Otherwise it shows an error balloon
        /// with texts from the AutoUpdater section.
        /// </summary>
        private static void OpenConfiguratorInternal()
        {
            var cf = Path.Combine(UpdaterSettings.CurDir, "mpConfig.exe");
            if (File.Exists(cf))
            {
                Start(cf);
            }
            else
            {
                UpdaterHelpers.ShowBalloonTip(
                    Language.GetItem("AutoUpdater", "h32"),
                    Language.GetItem("AutoUpdater", "err20"),
                    BalloonIcon.Error,
                    null);
            }
        }
        #endregion

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The preview event fires before the menu opens. Clearing the value here keeps a stale
        /// version from showing while the new fetch runs.
        /// </summary>
        private void TaskbarIconOnPreviewTrayContextMenuOpen(object sender, RoutedEventArgs e)
        {
            RemoteGeneralVersion = Empty;
        }

        /// <summary>
        /// Async void event handler, so any exception from the API client, the app check or the
        /// connection test is swallowed here. After an exception, flags not yet updated keep their
        /// earlier values. The configurator is disabled while a dependent app is open, and the
        /// other two items follow the first value of the connection result.
        /// </summary>
        private async void TaskbarIconOnTrayContextMenuOpen(object sender, RoutedEventArgs e)
        {
            try
            {
                using(var apiClient = await UpdateApiClient.CreateClientAsync())
                {
                    RemoteGeneralVersion = (await apiClient.GetGeneralVersion()).ToString();
                    IsEnabledOpenConfigurator = !DependencyAppsWorkStatus.IsAnyOpen();
                    var hasConnection = await WebUtils.HasAllConnectionAsync(1, 2000);
                    if (hasConnection.Item1)
                    {
                        IsEnabledChangeStory = true;
                        IsEnabledComponents = true;
                    }
                    else
                    {
                        IsEnabledChangeStory = false;
                        IsEnabledComponents = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The command can always execute and never raises CanExecuteChanged. Execute ignores its
        /// parameter and calls the wrapped action.
        /// </summary>
        internal class DelegateCommand : ICommand
        {
            private readonly Action _action;

            public DelegateCommand(Action action) => _action = action;

            public bool CanExecute(object parameter) => true;

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter) => _action();
        }
    }
}
