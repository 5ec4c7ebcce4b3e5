using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelbeTo.Core;
using MelbeTo.Core.ViewModels;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace MelbeTo.Tests
{
    /// <summary>
    /// Sign-in jobs against the mobile API stand-in, through the app's own view models.
    /// </summary>
    public class SignInTests : IClassFixture<ServerFixture>
    {
        internal static readonly RecordingPresenter Presenter = new RecordingPresenter();
        private readonly ServerFixture _server;

        public SignInTests(ServerFixture server)
        {
            _server = server;
            Mvx.RegisterSingleton<IMvxViewPresenter>(Presenter);
        }

        [Fact]
        public async Task SignInLoadsTheUsersDataAndGoesToLocationChoice()
        {
            var user = _server.Seed["Users"][0];
            SignIn((string)user["UserName"], (string)user["Password"]);

            new MvxViewModelLoader().LoadViewModel(await Presenter.WaitFor(typeof(InitialSetupViewModel)));
            var slideout = await Presenter.WaitFor(typeof(SlideoutNavigationViewModel));

            Assert.Equal("MelbeTo.Core.ViewModels.ChooseLocationViewModel", slideout.ParameterValues["0"]);
            var userId = (string)user["UserId"];
            Assert.Equal(user["Locations"].Select(l => (long)l).OrderBy(l => l), Mvx.Resolve<IUserLocationRepository>().GetUserLocations(userId).Select(l => l.LocationId).OrderBy(l => l));
            Assert.NotEmpty(Mvx.Resolve<IUserSurveyRepository>().GetSurveys(userId));
        }

        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            var login = SignIn((string)_server.Seed["Users"][0]["UserName"], "not-the-password");
            Assert.Equal("Invalid username or password", await AlertOf(login));
        }

        [Fact]
        public void EmptyFieldsAreRefused()
        {
            var login = SignIn("", " ");
            Assert.Equal("Please enter username and password.", login.AlertMessage);
        }

        [Fact]
        public async Task UnreachableServerIsReported()
        {
            MelbeTo.Core.Helpers.Settings.ServerSettings = "127.0.0.1:" + ServerFixture.FreePort();
            try
            {
                var user = _server.Seed["Users"][0];
                var login = SignIn((string)user["UserName"], (string)user["Password"]);
                Assert.Equal("No network available.  Please try again with a better connection", await AlertOf(login));
            }
            finally
            {
                MelbeTo.Core.Helpers.Settings.ServerSettings = "127.0.0.1:" + _server.Port;
            }
        }

        internal static LoginViewModel SignIn(string userName, string password)
        {
            Presenter.Clear();
            var login = (LoginViewModel)new MvxViewModelLoader().LoadViewModel(new MvxViewModelRequest(typeof(LoginViewModel), null, null, null));
            login.UserName = userName;
            login.Password = password;
            login.LoginCommand.Execute(null);
            return login;
        }

        private static async Task<string> AlertOf(LoginViewModel login)
        {
            for (var i = 0; !login.AlertVisible && i < 300; i++)
                await Task.Delay(100);
            Assert.Empty(Presenter.Shown);
            return login.AlertMessage;
        }

        /// <summary>
        /// Stands where the platform's presenter will be: keeps the navigation requests.
        /// </summary>
        internal sealed class RecordingPresenter : IMvxViewPresenter
        {
            public readonly List<MvxViewModelRequest> Shown = new List<MvxViewModelRequest>();

            public void Show(MvxViewModelRequest request)
            {
                lock (Shown)
                    Shown.Add(request);
            }

            public void Close(IMvxViewModel viewModel)
            {
            }

            public void ChangePresentation(MvxPresentationHint hint)
            {
            }

            public void Clear()
            {
                lock (Shown)
                    Shown.Clear();
            }

            public async Task<MvxViewModelRequest> WaitFor(Type viewModelType)
            {
                for (var i = 0; i < 600; i++)
                {
                    lock (Shown)
                    {
                        var request = Shown.FirstOrDefault(r => r.ViewModelType == viewModelType);
                        if (request != null)
                            return request;
                    }
                    await Task.Delay(100);
                }
                throw new TimeoutException("No navigation to " + viewModelType.Name);
            }
        }
    }
}
