/*
 * Configures the MvvmCross core application and chooses the first screen at launch. Initialize
 * registers services and repositories by name, then hands startup to CustomAppStart, whose Start
 * reads the shared AppContext. With no stored user settings, Start shows login. Otherwise it
 * refreshes the context. If the last refresh was before today and the server answers, it runs the
 * initial setup screen. If not, it publishes a background-start message and opens the slide-out
 * navigation on the location chooser.
 */
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Common;
using Newtonsoft.Json;
using MelbeTo.Core.Helpers;
using MelbeTo.Core.Services;
using MelbeTo.Core.ViewModels;
using Xamarin;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;


namespace MelbeTo.Core
{
	public class App : MvxApplication
	{
		public string UserToken {
			get;
			set;
		}

		/// <summary>
		/// Registration by name suffix covers SettingsRepository and SurveyRepository. Lazy
		/// singletons are built on the first Resolve, so each repository opens its database
		/// connection only when first requested.
		/// </summary>
		public override void Initialize ()
		{
			// register repositories as lazy singletons
			this.CreatableTypes ()
			    .EndingWith ("Repository")
			    .AsInterfaces ()
			    .RegisterAsLazySingleton ();

			// register services as lazy singletons
			this.CreatableTypes ()
			    .EndingWith ("Service")
			    .AsInterfaces ()
			    .RegisterAsLazySingleton ();


			SetUpAnalytics ();

			// Must come after registration, since Start resolves IReachabilityService and
			// ISyncService from the container.
			RegisterAppStart (new CustomAppStart ());

		}

		private void SetUpAnalytics ()
		{
		}
	}

	/// <summary>
	/// Custom app start.
	/// </summary>
	public class CustomAppStart : MvxNavigatingObject, IMvxAppStart
	{
		IReachabilityService _reachabilityService;
		ISyncService _syncService;

		public CustomAppStart ()
		{
			MvvmCross.Platform.Platform.MvxTrace.Trace ("LaunchScreenViewModel()");
		}

		public void Start (object hint = null)
		{
			_reachabilityService = Mvx.Resolve<IReachabilityService> ();
			_syncService = Mvx.Resolve<ISyncService> ();
			// Runs before the branch below so that the server setting is non-empty when the
			// reachability URL is built from it.
			SetupPreferences ();

			// Without stored user settings, login is the first screen and nothing else in Start
			// runs.
			if (AppContext.GetAppContext ().UserSettings == null) {
				ShowViewModel<LoginViewModel> ();
			} else {
				_reachabilityService = Mvx.Resolve<IReachabilityService> ();
				AppContext.GetAppContext ().Refresh ();
				Insights.Identify (
					AppContext.GetAppContext ().UserSettings.UserName, new System.Collections.Generic.Dictionary<string, string> ());
					
				// If LastRefresh falls on an earlier calendar date and the host answers, setup is
				// shown and Start returns before the background upload and the location view. An
				// unreachable host falls through to the normal path, even on a new day.
				if (AppContext.GetAppContext ().UserSessionState.LastRefresh.Date != System.DateTime.Today && _reachabilityService.IsHostReachable ($"http://{Settings.ServerSettings}/")) {
					ShowViewModel<InitialSetupViewModel> (new { login = false, background = false, initialLaunch = true });
					return;
				}
				try {
					// Publishing happens on a thread-pool thread, so the navigation below does not
					// wait for it.
					System.Threading.Tasks.Task.Run (() => StartBackgroundUploadProcess ());
				} catch (System.Exception ex) {
					MvvmCross.Platform.Platform.MvxTrace.Trace (ex.Message);
				}

				ChooseLocationView ();
			}
		}

		public void SetupPreferences ()
		{
			// Supplies a default host when none is stored. The version setting is overwritten on
			// every launch with the installed app version.
			if (string.IsNullOrEmpty (Settings.ServerSettings))
				Settings.ServerSettings = "www.melbeto.com";
			Settings.VersionSettings = Acr.DeviceInfo.DeviceInfo.App.Version;
		}

		private async void StartBackgroundUploadProcess ()
		{
			var _messenger = Mvx.Resolve<IMvxMessenger> ();
			var message = new StartBackgroundMessage (this, true);
			_messenger.Publish (message);
		}

		public void ChooseLocationView ()
		{
			// If home page = survey list
			var bundle = new MvxBundle (new System.Collections.Generic.Dictionary<string, string> () {
				{ "0", "MelbeTo.Core.ViewModels.ChooseLocationViewModel" }
	
			});

			// The bundle passes the full type name of ChooseLocationViewModel under key "0" to the
			// slide-out navigation view model.
			ShowViewModel<SlideoutNavigationViewModel> (bundle);
		}
	}
}
