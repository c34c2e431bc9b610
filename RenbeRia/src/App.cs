namespace RenbeRia
{
    using System;
    using System.Diagnostics;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using LanleTroAPI;
    using LanleTroAPI.Enums;
    using LanleTroAPI.LicenseServer;
    using ModPlusAPI.UserInfo;
    using Services;
    using Services.Internal;

    /// <summary>
    /// The add-in's start, which the host calls when it starts and stops (the add-in manifest names this
    /// class). It starts the library's services and sets the state they share in <see cref="ModPlus"/>, and
    /// this product's licence start: the user's authorization and the licence server of the settings.
    /// </summary>
    public class App : IExternalApplication
    {
        private UIControlledApplication _uiControlledApplication;
        private AutoSaveService _autoSaveService;
        private TabContextMenuService _tabContextMenuService;
        private bool _isLicenseServerInUse;

        /// <summary>
        /// The library's ribbon tab and the list of the ribbon's commands
        /// </summary>
        internal static RibbonBuilder RibbonBuilder { get; private set; }

        /// <summary>
        /// Starts the services that need no running application and asks the licence server for a licence
        /// now, and the others once the host has started
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            _uiControlledApplication = application;
            RibbonBuilder = new RibbonBuilder();
            ModPlus.RevitEvent = new AutoSaverEvent();
            ModPlus.SelectionMonitor = new SelectionMonitor(application);
            _autoSaveService = new AutoSaveService(application);
            BuiltInCommandsService.Subscribe();
            UserInfoService.ProductStartupAuthorization();
            _isLicenseServerInUse = !Variables.DisableConnectionWithLicenseServerInRevit &&
                                    (Variables.IsLocalLicenseServerEnable || Variables.IsWebLicenseServerEnable);
            try
            {
                if (_isLicenseServerInUse && Variables.IsLocalLicenseServerEnable)
                    ClientStarter.StartConnection(SupportedProduct.Revit);
                else if (_isLicenseServerInUse)
                    WebLicenseServerClient.Instance.Start(SupportedProduct.Revit);
            }
            catch (Exception exception)
            {
                // the local licence server does not answer: no licence is taken
                Debug.WriteLine(exception);
            }

            application.ControlledApplication.ApplicationInitialized += OnApplicationInitialized;
            return Result.Succeeded;
        }

        /// <summary>
        /// Stops watching the selection and the start of the host
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            application.ControlledApplication.ApplicationInitialized -= OnApplicationInitialized;
            ModPlus.SelectionMonitor?.Dispose();
            ModPlus.SelectionMonitor = null;
            return Result.Succeeded;
        }

        /// <summary>
        /// The host has started: its application is known, so the services of its window start
        /// </summary>
        private void OnApplicationInitialized(object sender, ApplicationInitializedEventArgs e)
        {
            var uiApplication = new UIApplication((Application)sender);
            ModPlus.UiApplication = uiApplication;
            _autoSaveService.UiApplication = uiApplication;
            HideTabsService.Instance.Init(uiApplication);
            LicenseNotifier.Init(uiApplication);
            LicenseNotifier.SetVisibility(_isLicenseServerInUse);
            LicenseNotifier.SetWorkplaceStatus(ClientStarter.IsClientWorking() || WebLicenseServerClient.Instance.IsWorked);
            ModPlus.TabColorizer = new TabColorizer(uiApplication, _uiControlledApplication);
            _tabContextMenuService = new TabContextMenuService(uiApplication, _uiControlledApplication);
            RibbonBuilder.CreateTab();
        }
    }
}
