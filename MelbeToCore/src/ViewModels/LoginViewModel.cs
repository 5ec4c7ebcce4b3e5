/*
 * Handles sign-in with a username and password, using the base view model's alert, progress and
 * settings state. The login command validates the fields and calls the authentication service. On
 * success it stores a new settings record holding the user's id, name, token and authentication
 * ticket, then moves to initial setup. Every failure path shows an alert, clears IsBusy and
 * publishes LoginCompleteMessage.
 */
using System;
using System.Net;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using MelbeTo.Core.Services;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform.Platform;
using System.Collections.Generic;
using Xamarin;

namespace MelbeTo.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IReachabilityService _reachabilityService;
        protected readonly ISettingsRepository _settingsRepository;
        private MvxCommand _loginCommand;

        /// <summary>
        /// These services arrive by constructor injection, while the base constructor has already
        /// resolved the repositories and loaded UserSettings from the container.
        /// </summary>
        public LoginViewModel(IAuthenticationService authenticationService, ISettingsRepository settingsRepository, IReachabilityService reachabilityService)
        {
            MvxTrace.Trace("LoginViewModel()");
            _authenticationService = authenticationService;
            _settingsRepository = settingsRepository;
            _reachabilityService = reachabilityService;
        }

        public ICommand LoginCommand { get { _loginCommand = _loginCommand ?? new MvxCommand(Login); return _loginCommand; } }

        /// <summary>
        /// Declared async void, so the command cannot await it; exceptions from the awaited service
        /// call are handled by the catch blocks below.
        /// </summary>
        private async void Login()
        {
            // Hides any alert left from an earlier attempt before validating.
            AlertVisible = false;

            // Whitespace-only input counts as empty, so a user name of "  " stops here without
            // calling the service.
            if (String.IsNullOrWhiteSpace(UserName) || String.IsNullOrWhiteSpace(Password))
            {
                AlertMessage = "Please enter username and password.";
                AlertLevel = AlertLevel.Warning;
                AlertVisible = true;
                return;
            }

            ProgressTitle = "Authenticating...";
            IsBusy = true;

            try
            {
                // Get user token on server
                var user = await _authenticationService.Login(UserName, Password, _reachabilityService);

                // A null user means the service returned without throwing but gave no user; that
                // case falls through to the unsuccessful-login alert below.
                if (user != null)
                {
                    var settings = new MelbeTo.Common.Entities.Settings();
                    UserName = UserName;
                    // The token is derived locally from the user name and password by
                    // WebRequestHelper, not taken from the server's user object.
                    UserToken = WebRequestHelper.GetAuthenticationToken(UserName, Password);
                    IsAuthenticated = true;
                    Insights.Identify(UserName, new Dictionary<string, string>());

                    settings.UserId = user.UserId;
                    settings.UserName = UserName;
                    settings.UserToken = UserToken;
                    settings.AuthenticationTicket = user.AuthenticationTicket;

                    // Saved through the base class's SettingsRepo, and IsBusy is cleared before
                    // navigating away.
                    SettingsRepo.Insert(settings);
                    IsBusy = false;

                    // Passes login = true and background = false to InitialSetupViewModel as
                    // navigation parameters. This success path does not publish
                    // LoginCompleteMessage.
                    ShowViewModel<InitialSetupViewModel>(new { login = true, background = false });
                    return;
                }

                AlertMessage = "Login Unsuccessful...";
                AlertLevel = AlertLevel.Warning;
                AlertVisible = true;
                IsBusy = false;
                Mvx.Resolve<IMvxMessenger>().Publish(new LoginCompleteMessage(this));
            }
            catch (WebException we)
            {
                // Any WebException is shown to the user as a credentials error, whatever its
                // cause, and is also reported to App Center crash tracking.
                MvxTrace.Trace(we.Message);
                AlertMessage = "Invalid username or password";
                AlertLevel = AlertLevel.Critical;
                AlertVisible = true;
                Crashes.TrackError(we, new Dictionary<string, string> {{"Sevirity","Error"}});
                IsBusy = false;
                Mvx.Resolve<IMvxMessenger>().Publish(new LoginCompleteMessage(this));
            }
            catch (Exception e)
            {
                // Handle authentication exceptions here
                MvxTrace.Trace(e.Message);
                // The message of any other exception is shown to the user as it stands.
                AlertMessage = e.Message;
                AlertLevel = AlertLevel.Critical;
                AlertVisible = true;
                Crashes.TrackError(e, new Dictionary<string, string> { { "Sevirity", "Error" } });
                IsBusy = false;
                Mvx.Resolve<IMvxMessenger>().Publish(new LoginCompleteMessage(this));
            }
        }
    }
}
