/*
 * Signs in through the login screen against the mobile API server this class shares, using the
 * first seeded user. A valid sign-in must list that user's locations from the seed and leave no
 * password in the stored settings. A wrong password, blank fields or an unreachable server must
 * each raise its own alert text.
 */
using System.Linq;
using Android;
using MelbeTo.Core;
using MelbeTo.Droid;
using MvvmCross.Platform;
using Xunit;

namespace MelbeTo.Tests
{
    /// <summary>
    /// Sign-in jobs on the login screen of the stand-in device, against the mobile API stand-in.
    /// </summary>
    public class SignInTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public SignInTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SignInLoadsTheUsersDataAndShowsItsLocations()
        {
            var user = _server.Seed["Users"][0];
            TestApp.SignIn((string)user["UserName"], (string)user["Password"]);

            var names = TestApp.LocationNames(_server.Seed);
            // Wait until the location list is filled before comparing it with the names taken from
            // the seed.
            Device.WaitFor(() => Device.Rows("locationList").Count == names.Count);
            Assert.Equal(names, TestApp.Names("locationList"));
            // The password itself is not kept on the device.
            Assert.Null(Mvx.Resolve<ISettingsRepository>().GetSettings().Password);

            // The sign-in screen is not kept under the app.
            Device.Back();
            Device.WaitIdle();
            Assert.False(Device.CurrentActivity is LoginActivity);
            // Back has left the app, so the app is launched again for the tests that follow.
            Device.Launch(typeof(Setup).Assembly);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            TestApp.SignIn((string)_server.Seed["Users"][0]["UserName"], "not-the-password");
            Assert.Equal("Invalid username or password", TestApp.Alert());
        }

        [Fact]
        public void EmptyFieldsAreRefused()
        {
            // A blank name and a password of a single space must both get the empty-fields alert.
            TestApp.SignIn("", " ");
            Assert.Equal("Please enter username and password.", TestApp.Alert());
        }

        [Fact]
        public void UnreachableServerIsReported()
        {
            // A port nothing listens on; the finally block restores the real one, because the
            // setting is shared with every later test.
            MelbeTo.Core.Helpers.Settings.ServerSettings = "127.0.0.1:" + ServerFixture.FreePort();
            try
            {
                var user = _server.Seed["Users"][0];
                TestApp.SignIn((string)user["UserName"], (string)user["Password"]);
                Assert.Equal("No network available.  Please try again with a better connection", TestApp.Alert());
            }
            finally
            {
                MelbeTo.Core.Helpers.Settings.ServerSettings = "127.0.0.1:" + _server.Port;
            }
        }
    }
}
