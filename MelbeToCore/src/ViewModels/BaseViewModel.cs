/*
 * Serves as the common base for the app's view models. At construction it resolves the settings,
 * survey and location repositories from the MvvmCross container and loads the stored settings. It
 * exposes bindable state for the login fields, the busy flag, alerts and progress, and each of
 * these raises a change notification on every set. The company, division, location, team and
 * territory properties and the user location keep no fields of their own; they read and write
 * through AppContext.GetAppContext(). The shared commands and navigation helpers reach screens
 * through the slideout navigation host by passing the target view model's type name in a bundle,
 * and SignOut removes the signed-in user's stored data before returning to login.
 */
using MvvmCross.Core.ViewModels;
using Acr.DeviceInfo;
using MvvmCross.Platform;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using System;
using System.Windows.Input;
using MelbeTo.Core.Services;
using MelbeTo.Core.Helpers;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Platform.Platform;
using MvvmCross.Core.Navigation;
using MvvmCross.Plugins.Messenger;
using Plugin.Settings;
using System.Collections.Generic;
using AppContext = MelbeTo.Core.Helpers.AppContext;
namespace MelbeTo.Core.ViewModels
{
    /// <summary>
    /// Abstract, so only subclasses are created, and every subclass constructor runs the base
    /// constructor below before its own body.
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel
    {
        ILocationService LocationService;

        /// <summary>
        /// Resolved from the container in the constructor; the public setter allows it to be
        /// replaced after construction.
        /// </summary>
        public ISettingsRepository SettingsRepo { get; set; }

        public IUserLocationRepository UserLocationRepo { get; set; }

        public IUserSurveyRepository UserSurveyRepo { get; set; }

        public MelbeTo.Common.Entities.Settings UserSettings { get; set; }

        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Backed by a private field, unlike the hierarchy properties. Setting it raises a change
        /// notification even when the value is unchanged, and the same holds for every field-backed
        /// property below.
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        //HIERARCHY SECTION
        public long CompanyId
        {
            // Reads HierarchySettings from the context without a null check, so it needs
            // HierarchySettings to be non-null or the read throws a NullReferenceException; the
            // same precondition applies to every getter and setter here that has no guard.
            get { return AppContext.GetAppContext().HierarchySettings.CompanyId; }
            // Writes straight into the context's HierarchySettings, so any code reading that
            // context sees the new value. The change notification, however, goes only to bindings
            // on this view model.
            set
            {
                AppContext.GetAppContext().HierarchySettings.CompanyId = value;
                RaisePropertyChanged(() => CompanyId);
            }
        }

        public string CompanyName
        {
            get { return AppContext.GetAppContext().HierarchySettings.CompanyName; }
            set
            {
                AppContext.GetAppContext().HierarchySettings.CompanyName = value;
                RaisePropertyChanged(() => CompanyName);
            }
        }

        public long DivisionId
        {
            get { return AppContext.GetAppContext().HierarchySettings.DivisionId; }
            set
            {
                AppContext.GetAppContext().HierarchySettings.DivisionId = value;
                RaisePropertyChanged(() => DivisionId);
            }
        }

        public string DivisionName
        {
            get { return AppContext.GetAppContext().HierarchySettings.DivisionName; }
            set
            {
                AppContext.GetAppContext().HierarchySettings.DivisionName = value;
                RaisePropertyChanged(() => DivisionName);
            }
        }

        public long LocationId
        {
            // Returns 0 when HierarchySettings is null instead of throwing. The setter has no such
            // guard and still needs HierarchySettings to be set.
            get { return AppContext.GetAppContext().HierarchySettings == null ? 0 : AppContext.GetAppContext().HierarchySettings.LocationId; }
            set
            {
                AppContext.GetAppContext().HierarchySettings.LocationId = value;
                RaisePropertyChanged(() => LocationId);
            }
        }

        public string LocationName
        {
            get { return AppContext.GetAppContext().HierarchySettings.LocationName; }
            set
            {
                AppContext.GetAppContext().HierarchySettings.LocationName = value;
                RaisePropertyChanged(() => LocationName);
            }
        }

        public long TeamId
        {
            // Same null-to-0 rule as LocationId.
            get { return AppContext.GetAppContext().HierarchySettings == null ? 0 : AppContext.GetAppContext().HierarchySettings.TeamId; }
            set
            {
                AppContext.GetAppContext().HierarchySettings.TeamId = value;
                RaisePropertyChanged(() => TeamId);
            }
        }

        public string TeamName
        {
            get { return AppContext.GetAppContext().HierarchySettings.TeamName; }
            set
            {
                AppContext.GetAppContext().HierarchySettings.TeamName = value;
                RaisePropertyChanged(() => TeamName);
            }
        }

        public long TerritoryId
        {
            // Same null-to-0 rule as LocationId.
            get { return AppContext.GetAppContext().HierarchySettings == null ? 0 : AppContext.GetAppContext().HierarchySettings.TerritoryId; }
            set
            {
                AppContext.GetAppContext().HierarchySettings.TerritoryId = value;
                RaisePropertyChanged(() => TerritoryId);
            }
        }

        public string TerritoryName
        {
            get { return AppContext.GetAppContext().HierarchySettings.TerritoryName; }
            set
            {
                AppContext.GetAppContext().HierarchySettings.TerritoryName = value;
                RaisePropertyChanged(() => TerritoryName);
            }
        }

        public UserLocation UserLocation
        {
            // Stored on the context object itself rather than under HierarchySettings.
            get { return AppContext.GetAppContext().UserLocation; }
            set
            {
                AppContext.GetAppContext().UserLocation = value;
                RaisePropertyChanged(() => UserLocation);
            }
        }

        /// <summary>
        /// Evaluated on every read from the context's subscription check for the feature. This
        /// class raises no change notification for it, so a binding only sees a new value when it
        /// reads again.
        /// </summary>
        public bool IsAuthorizedItemsVisible { get { return AppContext.GetAppContext().SubscriptionAccess(SubscriptionFeature.AUTHORIZED_ITEMS); } }
        /// <summary>
        /// Negation of the flag above, for views that bind to a hidden state rather than a visible
        /// one.
        /// </summary>
        public bool IsAuthorizedItemsHidden { get { return !IsAuthorizedItemsVisible; } }

        public bool IsCRMVisible { get { return AppContext.GetAppContext().SubscriptionAccess(SubscriptionFeature.CRM); } }
        public bool IsCRMHidden { get { return !IsCRMVisible; } }
        //END HIERARCHY SECTION

        public string UserToken
        {
            get
            {
                return _userToken;
            }
            set
            {
                _userToken = value;
                RaisePropertyChanged(() => UserToken);
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public string StoreId
        {
            get
            {
                return _storeId;
            }
            set
            {
                _storeId = value;
                RaisePropertyChanged(() => StoreId);
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                // Bound by views to show activity; LoginViewModel sets it to true around
                // authentication and clears it on every outcome.
                RaisePropertyChanged(() => IsBusy);
            }
        }

        string _userName;
        string _userToken;
        string _password;
        string _storeId;
        bool _isBusy;

        //Alerts
        public string AlertTitle
        {
            get
            {
                return _alertTitle;
            }
            set
            {
                _alertTitle = value;
                RaisePropertyChanged(() => AlertTitle);
            }
        }

        public string AlertMessage
        {
            get
            {
                return _alertMessage;
            }
            set
            {
                _alertMessage = value;
                RaisePropertyChanged(() => AlertMessage);
            }
        }

        public AlertLevel AlertLevel
        {
            get
            {
                return _alertLevel;
            }
            set
            {
                _alertLevel = value;
                RaisePropertyChanged(() => AlertLevel);
            }
        }

        public bool AlertVisible
        {
            get
            {
                return _alertVisible;
            }
            set
            {
                _alertVisible = value;
                RaisePropertyChanged(() => AlertVisible);
            }
        }

        string _alertTitle;
        string _alertMessage;
        AlertLevel _alertLevel;
        bool _alertVisible;
        //End Alerts

        //Progress
        public string ProgressTitle
        {
            get
            {
                return _progressTitle;
            }
            set
            {
                _progressTitle = value;
                RaisePropertyChanged(() => ProgressTitle);
            }
        }

        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                _progressMessage = value;
                RaisePropertyChanged(() => ProgressMessage);
            }
        }

        public float Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }

        string _progressTitle;
        string _progressMessage;
        float _progress;
        //End Progress

        //Device Information
        public string DeviceInfo
        {
            // Rebuilt from Acr.DeviceInfo on each read, giving one line shaped like "Platform:
            // <manufacturer> <os> <model> - OS: <os version> Connectivity:
            // <carrier>-<reachability> melbeTo version: <app version>". No change notification is
            // raised for it.
            get
            {
                return "Platform: " +
                                    Acr.DeviceInfo.DeviceInfo.Hardware.Manufacturer +
                                    " " +
                                    Acr.DeviceInfo.DeviceInfo.Hardware.OS +
                                    " " +
                                    Acr.DeviceInfo.DeviceInfo.Hardware.Model +
                                    " - OS: " +
                                    Acr.DeviceInfo.DeviceInfo.Hardware.OperatingSystem +
                                    " Connectivity: " +
                                    Acr.DeviceInfo.DeviceInfo.Connectivity.CellularNetworkCarrier + "-" +
                                    Acr.DeviceInfo.DeviceInfo.Connectivity.InternetReachability +
                                    " melbeTo version: " +
                                    Acr.DeviceInfo.DeviceInfo.App.Version;
            }
        }

        public bool IsTablet
        {
            get
            {
                // Read live from the device on each access.
                return Acr.DeviceInfo.DeviceInfo.Hardware.IsTablet;
            }
        }

        string _deviceInfo;
        bool _isTablet;
        //End Device Information

        public BaseViewModel()
        {
            // The repositories come from the Mvx container rather than from constructor
            // parameters, so they must be registered before any subclass is created. UserSettings
            // is loaded last because it needs SettingsRepo.
            MvxTrace.Trace("BaseViewModel()");
            SettingsRepo = Mvx.Resolve<ISettingsRepository>();
            UserSurveyRepo = Mvx.Resolve<IUserSurveyRepository>();
            UserLocationRepo = Mvx.Resolve<IUserLocationRepository>();
            UserSettings = SettingsRepo.GetSettings();
        }

        MvxCommand _cancelCommand;
        /// <summary>
        /// Created on first read and cached, so bindings always get the same command instance; the
        /// other commands in this class follow the same pattern.
        /// </summary>
        public ICommand CancelCommand { get { _cancelCommand = _cancelCommand ?? new MvxCommand(Cancel); return _cancelCommand; } }
        void Cancel()
        {
            // Closes this view model through the MvvmCross close call.
            this.Close(this);
        }

        MvxCommand _signOutCommand;
        public ICommand SignOutCommand { get { _signOutCommand = _signOutCommand ?? new MvxCommand(SignOut); return _signOutCommand; } }

        MvxCommand _showMenuCommand;
        public ICommand ShowMenuCommand { get { _showMenuCommand = _showMenuCommand ?? new MvxCommand(ShowMenu); return _showMenuCommand; } }

        private void ShowMenu()
        {
            // Publishes a toggle-menu message instead of navigating, so the menu is opened by
            // whichever subscriber listens for that message.
            Mvx.Resolve<IMvxMessenger>().Publish(new ToggleMenuMessage(this, true));
        }

        public override void Start()
        {
            base.Start();
            // Logs an analytics event named after the runtime type's full name, so each subclass
            // is reported on its own, e.g. "MelbeTo.Core.ViewModels.LoginViewModel".
            Analytics.TrackEvent(this.GetType().ToString(), null);
        }

        protected void ShowErrorAlert(string exception)
        {
            // Leaves AlertLevel as it was, so a caller that needs a particular level must set it
            // separately.
            AlertTitle = "System Error";
            AlertMessage = exception;
            AlertVisible = true;
        }

        protected void ShowMessageAlert(string title, string message)
        {
            AlertTitle = title;
            AlertMessage = message;
            AlertVisible = true;
        }

        public void ShowSurveyList()
        {
            // Asks the presenter to clear the back stack before showing the host, so the survey
            // list opens as a fresh root.
            ChangePresentation(new ClearBackStackHint());

            Dictionary<string, string> param = new Dictionary<string, string>();

            // Passes the full type name of the survey list view model to the slideout host under
            // the key "0".
            param.Add("0", "MelbeTo.Core.ViewModels.SurveyListViewModel");

            ShowViewModel<SlideoutNavigationViewModel>(new MvxBundle(param));

        }

        public void ChooseLocationView()
        {
            // Resets the context's authorized items for the location before the location picker
            // opens.
            AppContext.GetAppContext().AuthorizedItemsForLocation = null;

            Dictionary<string, string> param = new Dictionary<string, string>();

            param.Add("0", "MelbeTo.Core.ViewModels.ChooseLocationViewModel");

            ShowViewModel<SlideoutNavigationViewModel>(new MvxBundle(param));
        }

        public void SignOut()
        {
            // Both deletes take the UserId from the context's UserSettings, so they must run
            // before UserSettings is set to null below.
            UserSurveyRepo.DeleteSurveyListData(AppContext.GetAppContext().UserSettings.UserId);
            UserLocationRepo.DeleteUserLocationListData(AppContext.GetAppContext().UserSettings.UserId);

            AppContext.GetAppContext().LocationList = null;

            // Removes the stored settings record and then drops the context's in-memory copy. The
            // UserSettings property loaded by the base constructor on existing view models is not
            // changed.
            SettingsRepo.Delete(AppContext.GetAppContext().UserSettings);
            AppContext.GetAppContext().UserSettings = null;

            // Navigates to the login screen once the user's data has been removed.
            ShowViewModel<LoginViewModel>();
        }
    }
}
