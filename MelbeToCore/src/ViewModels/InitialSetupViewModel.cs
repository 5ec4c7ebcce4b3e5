/*
 * Runs the first data load for a signed-in user while showing a busy state and a countdown, then
 * navigates on success or closes on failure. Init stores the three mode flags and starts
 * RefreshUserData, which asks the init data service to fetch user data and, unless running in
 * background, starts a one-second timer. The outcome arrives as messenger messages:
 * UserDataLoadingCompleteMessage goes to UserDataLoaded, and DataFailedToLoadMessage goes to
 * DataFailedToLoad. When the countdown reaches zero, ExecuteTimeOut publishes its own
 * DataFailedToLoadMessage, so a timeout ends in the same failure handler. The shared _timer field
 * is disposed and nulled by whichever path finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MvvmCross.Platform;
using System.Threading.Tasks;
using MvvmCross.Platform.Platform;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using MelbeTo.Common;
using MelbeTo.Core.Services;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
	public class InitialSetupViewModel: BaseViewModel
	{
		protected readonly IInitDataService _initDataService;
		protected readonly ISyncService _syncService;
		protected ISettingsRepository _settingsRepository;
		protected ISubscriptionRepository _subscriptionRepository;

		private readonly MvxSubscriptionToken _userDataLoaded;
		private readonly MvxSubscriptionToken _dataFailedToLoad;
		/// <summary>
		/// Null whenever no countdown is running; RefreshUserData checks it so it never creates a
		/// second timer.
		/// </summary>
		private Timer _timer;

		private bool _login;
		private bool _background;
		private bool _initialLaunch;
        private bool _timeout;

		/// <summary>
		/// Default countdown of 20 minutes, which is 1200 one-second ticks before a timeout.
		/// </summary>
		TimeSpan timeLeft = new TimeSpan (0, 20, 0);

		public bool Login {
			get {
				return _login;
			}
			set { 
				_login = value;
				RaisePropertyChanged(() => Login);
			}
		}

		public bool Background {
			get {
				return _background;
			}
			set { 
				_background = value;
				RaisePropertyChanged(() => Background);
			}
		}

		public bool InitialLaunch {
			get {
				return _initialLaunch;
			}
			set { 
				_initialLaunch = value;
				RaisePropertyChanged(() => InitialLaunch);
			}
		}

        /// <summary>
        /// Set only by ExecuteTimeOut; UserDataLoaded reads it so data arriving after a timeout
        /// does not navigate.
        /// </summary>
        public bool Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
                RaisePropertyChanged(() => Timeout);
            }
        }


		public TimeSpan TimeLeft {
			get {
				return timeLeft;
			}
			set {
				timeLeft = value;
			}
		}

		#region Constructor
		public InitialSetupViewModel(IInitDataService initDataService, ISettingsRepository settingsRepository, ISyncService syncService, ISubscriptionRepository subscriptionRepository)
		{
			MvxTrace.Trace ("InitialSetupViewModel()");

			_syncService = syncService;
			_initDataService = initDataService;
			_settingsRepository = settingsRepository;
			_subscriptionRepository = subscriptionRepository;
			var messenger = Mvx.Resolve<IMvxMessenger>();
			// Keeping the tokens keeps the subscriptions alive; disposing a token unsubscribes
			// that handler.
			_userDataLoaded = messenger.Subscribe<UserDataLoadingCompleteMessage>(UserDataLoaded);
			_dataFailedToLoad = messenger.Subscribe<DataFailedToLoadMessage>(DataFailedToLoad);
		}

		/// <summary>
		/// Must run before any result message is expected, since it is what starts the load and the
		/// timer.
		/// </summary>
		public void Init(bool login, bool background, bool initialLaunch = false)
		{
			Login = login;
			Background = background;
			InitialLaunch = initialLaunch;

			var userSettings = _settingsRepository.GetSettings ();
			RefreshUserData (userSettings);
		}
		#endregion


		/// <summary>
		/// A busy or login error is shown as an alert, but the timer or navigation below still runs
		/// afterwards.
		/// </summary>
		async void RefreshUserData(MelbeTo.Common.Entities.Settings userSettings)
		{
			InvokeOnMainThread(() => ProgressTitle = "Loading Surveys...");
			IsBusy = true;

			try
			{
				// Passes this view model so the service can report back; the result comes later
				// through the messenger handlers.
				_initDataService.GetUserData(userSettings.UserName, userSettings.UserToken, this);			
			}
			catch (Exception ex)
			{
				MvxTrace.Trace (ex.Message);

				AlertMessage = "Unable to load surveys. Error has been reported. Contact Support.";
				AlertLevel = AlertLevel.Critical;
				AlertVisible = true;

                Crashes.TrackError(ex, new Dictionary<string, string> { { "Sevirity", "Error" } });
            }

            // In background mode there is no countdown, and the location view is opened at once
            // without waiting for data.
            if (Background)
			{
				ChooseLocationView();
			}
			else
            {
                Mvx.Trace("Starting timer");

                // Only a login resets the budget to 20 minutes; other foreground runs keep
                // whatever TimeLeft already holds.
                if (Login)
                {
                    TimeLeft = new TimeSpan(0, 20, 0);
                }
                //We always need a timer
                if (_timer == null)
                {
                    _timer = new Timer(OnTick, null, 1000, 1000);
                }
            }

			if (InitialLaunch)
            {
                try
                {
                    // Only the first launch asks for the background uploader to be started, off
                    // the calling thread.
                    await Task.Run(() => StartBackgroundUploadProcess());
                }
                catch (Exception ex)
                {
                    MvxTrace.Trace(ex.Message);

                    AlertMessage = "Unable to start background process for updating submitted packets.";
                    AlertLevel = AlertLevel.Critical;
                    AlertVisible = true;

                    Crashes.TrackError(ex, new Dictionary<string, string> { { "Sevirity", "Error" } });
                }
            }
		}

		private async void StartBackgroundUploadProcess()
		{		
			var messenger = Mvx.Resolve<IMvxMessenger>();
			var startMessage = new StartBackgroundMessage(this, true);
			// The true flag is passed through to StartBackgroundMessage unchanged.
			messenger.Publish(startMessage);
		}

		private void DataFailedToLoad(DataFailedToLoadMessage message)
		{
			// A missing reason falls back to a generic message; timeouts always supply one of two
			// reasons.
			if (String.IsNullOrEmpty(message.ErrorReason))
			{
				AlertMessage = "Unable to initalize data. Error has been reported. Contact Support.";
			}
			else {
				AlertMessage = message.ErrorReason;
			}				

			AlertLevel = AlertLevel.Critical;
			AlertVisible = true;

			var messenger = Mvx.Resolve<IMvxMessenger>();
			var messageBackp = new BackgroundProcessingComplete(this);
			// Signals completion even on failure, so listeners waiting on background processing
			// are released.
			messenger.Publish(messageBackp);

			// Failure is handled once; later failure messages no longer reach this instance before
			// it closes, and the countdown stops.
			_dataFailedToLoad.Dispose();
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}

			Close(this);
		}

		/// <summary>
		/// Success path: stops the countdown, refreshes app state and saves the session before
		/// navigating.
		/// </summary>
		private void UserDataLoaded(UserDataLoadingCompleteMessage message)
		{
            try
            {
                //Restore the time out
                TimeLeft = new TimeSpan(0, 1, 0);
                // Null when the run was in background or the timer was already cleared.
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                IsBusy = false;

                // A login refreshes the whole app context, while a plain refresh reloads only the
                // subscription for the current user.
                if (Login) {
                    AppContext.GetAppContext().Refresh();    
                } else {
                    AppContext.GetAppContext().Subscription = _subscriptionRepository.GetSubscription(UserSettings.UserId);
                }

                //update refresh time
                var userSessionState = AppContext.GetAppContext().UserSessionState;
                // Sets the last refresh time before CleanupHistory and SaveUserSession, so the
                // saved session carries the new time.
                userSessionState.LastRefresh = DateTime.Now;
                userSessionState.CleanupHistory();

                AppContext.GetAppContext().SaveUserSession();

                // Cached location and survey lists are cleared so later screens rebuild them from
                // the refreshed data.
                AppContext.GetAppContext().LocationList = null;
                AppContext.GetAppContext().AllSurveys = null;

                var messenger = Mvx.Resolve<IMvxMessenger>();
                var messageBackp = new BackgroundProcessingComplete(this);
                messenger.Publish(messageBackp);

                // A background run has already navigated, and a timed-out run has shown a failure,
                // so neither navigates again.
                if ((!Background) && (!Timeout))
                {
                    ChooseLocationView();
                }

                // Unsubscribes from completion messages so this instance handles a single success.
                Dispose();
            }
            catch (Exception ex)
            {
                MvxTrace.Trace(ex.Message);

                AlertMessage = "Unable to load data. Error has been reported. Contact Support.";
                AlertLevel = AlertLevel.Critical;
                AlertVisible = true;

                Crashes.TrackError(ex, new Dictionary<string, string> { { "Sevirity", "Error" } });
            }
        }


        /// <summary>
        /// Turns a countdown that reached zero into a failure message, choosing stricter wording
        /// when the user is logging in.
        /// </summary>
        private void ExecuteTimeOut()
        {
            Mvx.Trace("Refresh timed out");
            Timeout = true;

            if (Login)
            {
                var messenger = Mvx.Resolve<IMvxMessenger>();
                var messageBackp = new DataFailedToLoadMessage(this, "Unable to retrieve data at this time.  Please try again when you have a better connection");
                messenger.Publish(messageBackp);
            }
            else 
            {
                var messenger = Mvx.Resolve<IMvxMessenger>();
                var messageBackp = new DataFailedToLoadMessage(this, "Sorry we haven't been able to update your data yet, but we will keep trying in the background.  Check the history page to see the last refreshed date.");
                messenger.Publish(messageBackp);
            }

            // Sets the countdown to one minute, as UserDataLoaded does, and stops the timer if the
            // failure handler has not already cleared it.
            TimeLeft = new TimeSpan(0, 1, 0);
            if (_timer == null)
            {
                return;
            }
            _timer.Dispose();
            _timer = null;
        }


        #region Exit and destructor
        /// <summary>
        /// Releases only the completion subscription; the failure subscription is released in
        /// DataFailedToLoad.
        /// </summary>
        public void Dispose()
		{
			_userDataLoaded.Dispose ();
		}
		#endregion




		#region Timer

		/// <summary>
		/// Runs once a second after an initial one-second delay, taking one second off the
		/// countdown.
		/// </summary>
		public void OnTick(object args)
		{
			TimeLeft = timeLeft.Subtract(new TimeSpan(0,0,1));
			// Whole seconds are subtracted from a whole-second start, so the value lands exactly
			// on zero; for example, 00:20:00 reaches zero on tick 1200.
			if (timeLeft.TotalSeconds == 0)
			{
				ExecuteTimeOut();
			}
		}
		#endregion
    }
}
