using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android;
using Android.App;
using MelbeTo.Droid;
using MelbeTo.Droid.Activities;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeTo.Tests
{
    /// <summary>
    /// Starts the app once per test run the way Android does, on the stand-in device: device
    /// storage in a fresh temp folder, the application (which runs Setup), then the launcher,
    /// which shows the login screen. The other helpers are what a person does on the device.
    /// </summary>
    public static class TestApp
    {
        private static readonly object _lock = new object();
        private static bool _started;

        public static void EnsureStarted()
        {
            lock (_lock)
            {
                if (_started)
                    return;
                var home = Path.Combine(Path.GetTempPath(), "melbeto-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("HOME", home);
                Device.Launch(typeof(Setup).Assembly);
                Device.WaitFor(() => Device.CurrentActivity is LoginActivity);
                _started = true;
            }
        }

        /// <summary>
        /// The login screen or the location screens, whichever shows. A screen an earlier test left
        /// open is left with back (a survey is discarded).
        /// </summary>
        private static Activity Current()
        {
            EnsureStarted();
            Device.WaitIdle();
            for (var i = 0; i < 10 && !(Device.CurrentActivity is LoginActivity || Device.CurrentActivity is SlideoutNavigationActivity); i++)
            {
                if (Device.OpenDialogs.Count > 0)
                    Device.Back();
                else if (Device.CurrentActivity is BaseQuestionActivity)
                {
                    Device.Tap("exitSurvey");
                    Device.PressDialogButton("DISCARD");
                }
                else
                    Device.Back();
                Device.WaitIdle();
            }
            Device.WaitFor(() => Device.CurrentActivity is LoginActivity || Device.CurrentActivity is SlideoutNavigationActivity);
            return Device.CurrentActivity;
        }

        /// <summary>Types the name and password on the login screen (signing out first) and taps sign-in.</summary>
        public static void SignIn(string userName, string password)
        {
            if (Current() is SlideoutNavigationActivity)
            {
                // The menu may still be open from an earlier test.
                if (!Device.Screen().Contains("menuSignOut"))
                    Device.Tap("toolbar");
                Device.Tap("menuSignOut");
                Device.WaitFor(() => Device.CurrentActivity is LoginActivity);
            }
            while (Device.OpenDialogs.Count > 0)
                Device.Back();
            Device.Type("userName", userName);
            Device.Type("password", password);
            Device.Tap("login");
        }

        /// <summary>The location list after the first seed user signs in; returns its location names.</summary>
        public static IList<string> AtLocationList(JObject seed)
        {
            var user = seed["Users"][0];
            SignIn((string)user["UserName"], (string)user["Password"]);
            var names = LocationNames(seed);
            Device.WaitFor(() => Device.Rows("locationList").Count == names.Count);
            return names;
        }

        /// <summary>The names of the first seed user's locations, sorted.</summary>
        public static IList<string> LocationNames(JObject seed)
        {
            return seed["Users"][0]["Locations"].Select(id => (string)seed["Locations"].First(l => (long)l["LocationId"] == (long)id)["Name"]).OrderBy(n => n).ToList();
        }

        /// <summary>The first text of each row of a shown list.</summary>
        public static IEnumerable<string> Names(string listId)
        {
            return Device.Rows(listId).Select(row => row.Split(" | ")[0]).OrderBy(n => n);
        }

        /// <summary>The message of the alert that opens on the current screen.</summary>
        public static string Alert()
        {
            Device.WaitFor(() => Device.OpenDialogs.Count > 0);
            return ((AlertDialog)Device.OpenDialogs.Last()).Message;
        }
    }
}
