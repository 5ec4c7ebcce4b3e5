/*
 * Backs a side menu. Its badge properties count answers in the shared session state whose upload
 * ended in Error, and pending or failed queue items for the current user. Its commands open other
 * view models, close the menu through a messenger message, start a support email or call, and
 * reset the session. Both services are resolved from the Mvx container in the constructor, so they
 * must be registered before the menu is built. Problems are shown through the inherited
 * AlertMessage, AlertLevel and AlertVisible properties, which are set together each time.
 */
using System;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MelbeTo.Core.Helpers;
using MelbeTo.Common;
using MelbeTo.Common.Entities;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Plugins.Email;
using MvvmCross.Plugins.PhoneCall;
using MvvmCross.Plugins.Messenger;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Checked only by RefreshData, before it navigates to setup.
        /// </summary>
        private readonly MelbeTo.Core.Services.IReachabilityService _reachabilityService;
        /// <summary>
        /// Read by both upload badge getters, filtered by the current user's id.
        /// </summary>
        private readonly IAccountItemQueueRepository _accountItemQueueRepo;

        public MenuViewModel()
        {
            _reachabilityService = Mvx.Resolve<MelbeTo.Core.Services.IReachabilityService>();
            _accountItemQueueRepo = Mvx.Resolve<IAccountItemQueueRepository>();
        }

        public string LastRefreshDate
        {
            get
            {
                // Uses the default ToString of LastRefresh, so the text follows the current
                // culture, then wraps it in parentheses for display.
                return "(" + AppContext.GetAppContext().UserSessionState.LastRefresh.ToString() + ")";
            }
        }

        #region Historu Badge

        public bool IsHistoryViewBadgeViewHidden
        {
            get
            {
                var list = AppContext.GetAppContext().UserSessionState.CurrentAnswerList.Values;

                // Hidden when there is no value collection or no answer has failed to submit; only
                // Error counts, not pending uploads.
                if (list == null || list.Where(x => x.SurveyUploadStatus == UploadState.Error).Count() == 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Derived from the Hidden property, so both bindings always agree and the answer list is
        /// scanned once per read.
        /// </summary>
        public bool IsHistoryViewBadgeViewVisible
        {
            get
            {
                return !IsHistoryViewBadgeViewHidden;
            }
        }

        public int HistoryViewBadgeCount
        {
            get
            {
                var list = AppContext.GetAppContext().UserSessionState.CurrentAnswerList.Values;

                if (list == null)
                {
                    return 0;
                }

                // Counts the same Error filter used by IsHistoryViewBadgeViewHidden, so the
                // badge is shown exactly when this is above zero.
                return list.Where(x => x.SurveyUploadStatus == UploadState.Error).Count();
            }
        }
        #endregion



        #region Uploads Badge

        public bool IsUploadViewBadgeViewHidden
        {
            get
            {
                // Queries the repository on every read, with nothing cached. A view bound to
                // Hidden, Visible and Count makes a separate query for each.
                var list = _accountItemQueueRepo.GetPendingAndFailedLocationAccountQueueItems(AppContext.GetAppContext().UserSettings.UserId);

                // Count() enumerates the whole result just to test for emptiness, so an empty or
                // null result hides the badge.
                if (list == null || list.Count() == 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsUploadViewBadgeViewVisible
        {
            get
            {
                return !IsUploadViewBadgeViewHidden;
            }
        }

        /// <summary>
        /// Returns 0 for a null result, matching the Hidden rule, so the badge shows only when this
        /// is at least 1.
        /// </summary>
        public int UploadViewBadgeCount
        {
            get
            {
                var list = _accountItemQueueRepo.GetPendingAndFailedLocationAccountQueueItems(AppContext.GetAppContext().UserSettings.UserId);

                if (list == null)
                {
                    return 0;
                }

                return list.Count();
            }
        }
        #endregion



        #region Commands

        private MvxCommand<int> _chooseEmailCommand;
        public ICommand ChooseEmailCommand
        {
            get
            {
                // Each command is built on first read and then reused, so bindings keep getting
                // the same instance. The int argument is passed on but ignored by both support
                // methods.
                _chooseEmailCommand = _chooseEmailCommand ?? new MvxCommand<int>(EmailSupport);
                return _chooseEmailCommand;
            }
        }

        private MvxCommand<int> _choosePhoneCommand;
        public ICommand ChoosePhoneCommand
        {
            get
            {
                _choosePhoneCommand = _choosePhoneCommand ?? new MvxCommand<int>(PhoneSupport);
                return _choosePhoneCommand;
            }
        }

        private MvxCommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                _closeCommand = _closeCommand ?? new MvxCommand(Close);
                return _closeCommand;
            }
        }

        private MvxCommand _resetSessionCommand;
        public ICommand ResetSessionCommand
        {
            get
            {
                _resetSessionCommand = _resetSessionCommand ?? new MvxCommand(ClearSession);
                return _resetSessionCommand;
            }
        }

        /// <summary>
        /// Closes the menu by publishing a ToggleMenuMessage with false, with this view model as
        /// sender. Whoever subscribes to that message does the actual hiding.
        /// </summary>
        private void Close()
        {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            var toggleMenuMessage = new ToggleMenuMessage(this, false);
            messenger.Publish(toggleMenuMessage);
        }

        private MvxCommand _showHistoryCommand;
        public ICommand HistoryCommand
        {
            get
            {
                _showHistoryCommand = _showHistoryCommand ?? new MvxCommand(ShowHistory);
                return _showHistoryCommand;
            }
        }

        private MvxCommand _showAboutCommand;
        public ICommand AboutCommand
        {
            get
            {
                _showAboutCommand = _showAboutCommand ?? new MvxCommand(ShowAbout);
                return _showAboutCommand;
            }
        }

        private MvxCommand _showUploadsCommand;
        public ICommand UploadsCommand
        {
            get
            {
                _showUploadsCommand = _showUploadsCommand ?? new MvxCommand(ShowUploads);
                return _showUploadsCommand;
            }
        }

        private void ShowAbout()
        {
            ShowViewModel<AboutViewModel>();
        }

        private void ShowHistory()
        {
            ShowViewModel<HistoryViewModel>();
        }


        /// <summary>
        /// Refuses to reset while any survey upload is pending and raises a critical alert instead.
        /// Otherwise it deletes the stored session, empties the four in-memory collections, and
        /// calls RefreshData to reload from setup.
        /// </summary>
        private void ClearSession()
        {
            bool pending = UserSessionStateManager.Instance.CheckforPendingSurveys();

            if (pending)
            {
                AlertMessage = "Some of the surveys have not been uploaded yet. Please try again when all surveys are uploaded.";
                AlertLevel = AlertLevel.Critical;
                AlertVisible = true;
            }
            else
            {
                try
                {
                    // The stored session is deleted before the in-memory lists are cleared. If any
                    // step throws, the steps after it are skipped.
                    AppContext.GetAppContext().DeleteUserSession();

                    AppContext.GetAppContext().UserSessionState.CurrentAnswerList.Clear();
                    AppContext.GetAppContext().UserSessionState.CurrentQuestionList.Clear();
                    AppContext.GetAppContext().UserSessionState.CurrentSurveyList.Clear();
                    AppContext.GetAppContext().UserSessionState.LastQuestionCollection.Clear();

                    RefreshData();
                }
                catch (Exception ex)
                {
                    // The error is only reported to App Center Crashes and then swallowed, so the
                    // user gets no alert and stays on the menu.
                    Crashes.TrackError(ex);
                }
            }
        }
        private void ShowUploads()
        {
            ShowViewModel<AccountHistoryViewModel>();
        }

        private void EmailSupport(int index)
        {
            // Uses the MvvmCross email plugin's ComposeEmail(to, cc, subject, body, isHtml) with
            // an empty cc and body. The final true marks the body as HTML.
            Mvx.Resolve<IMvxComposeEmailTask>().ComposeEmail("support@helpdesk.example", string.Empty, "Support Request", string.Empty, true);
        }

        private void PhoneSupport(int index)
        {
            // On tablets the number is shown in a critical alert rather than dialled. On other
            // devices the call is started directly.
            if (this.IsTablet)
            {
                AlertMessage = "Support\nPlease call\n1-555-010-0100";
                AlertLevel = AlertLevel.Critical;
                AlertVisible = true;
            }
            else
            {
                // The first argument is the display name, left empty, and the second is the digits
                // to dial.
                Mvx.Resolve<IMvxPhoneCallTask>().MakePhoneCall(String.Empty, "15550100100");
            }
        }

        private MvxCommand _showSettingsCommand;
        public ICommand ShowSettingsCommand
        {
            get
            {
                _showSettingsCommand = _showSettingsCommand ?? new MvxCommand(ShowSettings);
                return _showSettingsCommand;
            }
        }

        private void ShowSettings()
        {
            ShowViewModel<SettingsViewModel>();
        }

        private MvxCommand _showSupportCommand;
        public ICommand ShowSupportCommand
        {
            get
            {
                _showSupportCommand = _showSupportCommand ?? new MvxCommand(ShowSupport);
                return _showSupportCommand;
            }
        }

        private void ShowSupport()
        {
        }


        private MvxCommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                _refreshCommand = _refreshCommand ?? new MvxCommand(RefreshData);
                return _refreshCommand;
            }
        }

        /// <summary>
        /// Shared by RefreshCommand and by ClearSession after a reset. Nothing is reloaded unless
        /// the host in Settings.ServerSettings answers the reachability check.
        /// </summary>
        private void RefreshData()
        {
            bool canConnect = _reachabilityService.IsHostReachable(Helpers.Settings.ServerSettings);

            // Setup is opened as neither a login nor a background load: it reloads the data and
            // then goes on to location choice.
            if (canConnect)
            {
                //connected, reset session to initial data.
                ShowViewModel<InitialSetupViewModel>(new { login = false, background = false });
            }
            else
            {
                // Setting AlertVisible last lets message and level be in place before the alert
                // shows. The session stays unchanged when the server is unreachable.
                AlertMessage = "Unable to connect to the service.  Please verify you are connected to the internet.";
                AlertLevel = AlertLevel.Critical;
                AlertVisible = true;
            }
        }
        #endregion

        /// <summary>
        /// Navigates to a view model chosen by Type at run time instead of through a generic
        /// argument, with every optional navigation argument null.
        /// </summary>
        public void ShowViewModelAndroid(Type viewModel)
        {
            ShowViewModel(viewModel, null, null, null);
        }

    }
}
