using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android;
using MelbeTo.Common.Entities;
using MelbeTo.Core;
using MelbeTo.Core.Services;
using MelbeTo.Core.ViewModels;
using MelbeTo.Droid;
using MelbeTo.Droid.Activities;
using MvvmCross.Platform;
using MvvmCross.Plugins.Email;
using MvvmCross.Plugins.PhoneCall;
using Xunit;
using AppContext = MelbeTo.Core.Helpers.AppContext;
using Settings = MelbeTo.Core.Helpers.Settings;

namespace MelbeTo.Tests
{
    /// <summary>
    /// History, the uploads queue and the side menu on the stand-in device. Surveys and notes are
    /// taken at Lakeside Foods, which the other tests leave alone; "server down" is the Server
    /// preference pointing at a closed port.
    /// </summary>
    public class HistoryMenuTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Rows are matched as the survey or note name, then " | " and this name, so any row text
        /// that puts a different location in that place never matches.
        /// </summary>
        private const string Location = "Lakeside Foods";
        /// <summary>
        /// Shared by every test in the class; it supplies Seed for signing in, Port for ServerUp
        /// and DataDir for reading what the server stored.
        /// </summary>
        private readonly ServerFixture _server;

        public HistoryMenuTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The survey is first left with exit and SAVE, which keeps it as INCOMPLETE. GO TO must
        /// then reopen that same survey, checked by the question screen's view model Id. DELETE
        /// must remove it both from the list and from the session's CurrentAnswerList.
        /// </summary>
        [Fact]
        public void HistoryGoesToAnIncompleteSurveyAndDeletesIt()
        {
            var survey = SurveyTests.Start(_server.Seed, Location, "Product Checks");
            Device.Tap("exitSurvey");
            Device.PressDialogButton("SAVE");

            Menu("menuHistory");
            Device.Pick("historyListView", HistoryRow("Product Checks", "INCOMPLETE"));
            Device.Tap("GO TO");
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity);
            Assert.Equal(survey.Id, ((BaseQuestionActivity)Device.CurrentActivity).ViewModel.Id);
            Device.Tap("exitSurvey");
            Device.PressDialogButton("SAVE");

            Menu("menuHistory");
            Device.Pick("historyListView", HistoryRow("Product Checks", "INCOMPLETE"));
            Device.Tap("DELETE");
            // HistoryRow gives -1 once no row matches, so this waits until the list no longer
            // shows the survey.
            Device.WaitFor(() => HistoryRow("Product Checks", "INCOMPLETE") < 0);
            // App state is read through Device.Invoke here, not directly.
            Assert.False(Device.Invoke(() => AppContext.GetAppContext().UserSessionState.CurrentAnswerList.ContainsKey(survey.Id)));
        }

        /// <summary>
        /// With the server down, both notes fail and land in the queue as Error. ServerUp sits in
        /// finally so that a failure inside SaveNotes cannot leave later tests pointed at a closed
        /// port.
        /// </summary>
        [Fact]
        public void FailedNotesAreListedInUploadsAndResentOrDeleted()
        {
            TestApp.AtLocationList(_server.Seed);
            // The trailing " |" limits the match to rows whose location name is exactly Lakeside
            // Foods.
            Device.Pick("locationList", Device.Rows("locationList").ToList().FindIndex(r => r.StartsWith(Location + " |")));
            ServerDown();
            try
            {
                SaveNotes("Shelf tag missing", "Back door blocked");
            }
            finally
            {
                ServerUp();
            }

            Menu("menuUploads");
            Device.Pick("AccountHistoryList", UploadRow("Shelf tag missing | " + Location));
            Device.Tap("RESEND");
            // 30000 is passed as the limit, as for the other waits on an upload; the note must
            // reach the server's notes.json and also leave the pending-and-failed queue.
            Device.WaitFor(() => ServerFile("notes.json").Contains("Shelf tag missing") && !Queue().Any(i => i.AccountItemName == "Shelf tag missing"), 30000);

            Device.Pick("AccountHistoryList", UploadRow("Back door blocked | " + Location + " |"));
            Device.Tap("DELETE");
            Device.WaitFor(() => UploadRow("Back door blocked") < 0);
            Assert.DoesNotContain(Queue(), i => i.AccountItemName == "Back door blocked");
            // The Uploads list is left and opened again, so the check below runs on a freshly
            // built list rather than on the one just edited.
            Device.Tap("back");
            Menu("menuUploads");
            Assert.DoesNotContain(Device.Rows("AccountHistoryList"), r => r.StartsWith("Shelf tag missing") || r.StartsWith("Back door blocked"));
        }

        /// <summary>
        /// A completed survey and a note both fail while the server is down. The History badge must
        /// show the failed survey count and the Uploads badge the queue's row count, and reset must
        /// be refused. Once the server is back, one sync pass sends both and the badges disappear.
        /// With nothing pending, reset then clears the session, including the page each saved
        /// survey was left on.
        /// </summary>
        [Fact]
        public void PendingUploadsShowInTheBadgesAndBlockResetUntilSentInTheBackground()
        {
            var survey = SurveyTests.Start(_server.Seed, Location, "Store Conditions");
            ServerDown();
            try
            {
                // The last view model of the started survey is taken to be the completion screen,
                // and its command is run directly instead of through a tap.
                Device.Invoke(() => ((CompleteSurveyViewModel)survey.ViewModels.Last()).CompleteSurveyCommand.Execute(null));
                // Waits both for the survey list to be back and for this survey's packet to be
                // marked Error, so the badges below are read after the failure is recorded.
                Device.WaitFor(() => Device.Rows("surveyList").Count > 0
                    && AppContext.GetAppContext().UserSessionState.GetSurveyPacketList(survey.Id).SurveyUploadStatus == UploadState.Error);
                SaveNotes("Cooler light out");

                // Counts every Error packet in the session, not only this survey's, because the
                // badge is compared against that total.
                var failed = Device.Invoke(() => AppContext.GetAppContext().UserSessionState.CurrentAnswerList.Values.Count(p => p.SurveyUploadStatus == UploadState.Error));
                Menu(null);
                Assert.Equal(failed.ToString(), Device.Text("historyBadge"));
                // The badge text is kept and compared with the number of rows the Uploads list
                // then shows.
                var queued = Device.Text("uploadsBadge");
                Menu("menuUploads");
                Assert.Equal(queued, Device.Rows("AccountHistoryList").Count.ToString());
                Assert.Contains(Device.Rows("AccountHistoryList"), r => r.StartsWith("Cooler light out | " + Location + " |") && r.EndsWith("ERROR"));
                Device.Tap("back");

                // Refused each time it is asked for.
                for (var i = 0; i < 2; i++)
                {
                    // Menu waits until no dialog is open, so each OK below has to close the alert
                    // before the next pass.
                    Menu("menuResetSession");
                    Assert.Equal("Some of the surveys have not been uploaded yet. Please try again when all surveys are uploaded.", TestApp.Alert());
                    Device.PressDialogButton("OK");
                }
            }
            finally
            {
                ServerUp();
            }

            // The timer's next pass sends what is pending; the menu reads its badges each time it opens.
            Device.Back();
            // Runs one pass of the sync service directly, with a null argument, instead of waiting
            // for its timer.
            Mvx.Resolve<ISyncService>().OnTick(null);
            // The server stores each uploaded survey as packets/<survey id>.json under DataDir.
            Device.WaitFor(() => File.Exists(Path.Combine(_server.DataDir, "packets", survey.Id + ".json")) && ServerFile("notes.json").Contains("Cooler light out"), 30000);
            Device.WaitFor(() => !Queue().Any(i => i.AccountItemName == "Cooler light out"));
            Menu(null);
            // Once nothing is pending, the badges are absent from the screen text altogether, not
            // shown as zero.
            Device.WaitFor(() => !Device.Screen().Contains("historyBadge") && !Device.Screen().Contains("uploadsBadge"));
            // History shows it sent.
            Device.Tap("menuHistory");
            Device.WaitFor(() => HistoryRow("Store Conditions", "COMPLETE") >= 0);
            Device.Tap("back");

            // With nothing pending, reset clears the session, also where each survey was left.
            SurveyTests.Start(_server.Seed, Location, "Product Checks");
            // One Next moves the survey from "1 of 5" to "2 of 5", so the saved survey has a page
            // to forget.
            Device.Tap("next");
            Device.WaitFor(() => Device.Text("progress") == "2 of 5");
            Device.Tap("exitSurvey");
            Device.PressDialogButton("SAVE");
            // Reset is allowed now because the only unsent item is the INCOMPLETE survey just
            // saved.
            Menu("menuResetSession");
            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity && Device.Rows("locationList").Count > 0);
            Device.Pick("locationList", Device.Rows("locationList").ToList().FindIndex(r => r.StartsWith(Location + " |")));
            Device.WaitFor(() => TestApp.Names("surveyList").Contains("Product Checks"));
            Device.Pick("surveyList", Device.Rows("surveyList").ToList().FindIndex(r => r.StartsWith("Product Checks")));
            // Reopening starts at "1 of 5" again, which shows the reset also dropped the saved
            // page.
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity && Device.Text("progress") == "1 of 5");
        }

        /// <summary>
        /// Support entries are checked against the stub plugins' static lists, as counts taken
        /// before and after, since earlier tests have already added entries. Refresh must rebuild
        /// the location screen and change the last refresh date. A server that does not answer must
        /// be refused in Settings with the old value kept, while the fixture's server is accepted.
        /// Sign-out must leave no stored settings.
        /// </summary>
        [Fact]
        public void MenuReachesSupportRefreshesDataKeepsOnlyAnAnsweringServerAndSignsOut()
        {
            TestApp.AtLocationList(_server.Seed);
            int emails, calls;
            lock (MvxComposeEmailTask.Composed)
                emails = MvxComposeEmailTask.Composed.Count;
            lock (MvxPhoneCallTask.Calls)
                calls = MvxPhoneCallTask.Calls.Count;
            Menu("menuEmailSupport");
            Menu("menuPhoneSupport");
            // Compares the subject of the newest mail and the growth of the list in one assert.
            lock (MvxComposeEmailTask.Composed)
                Assert.Equal(("Support Request", emails + 1), (MvxComposeEmailTask.Composed.Last().Subject, MvxComposeEmailTask.Composed.Count));
            lock (MvxPhoneCallTask.Calls)
                Assert.Equal(calls + 1, MvxPhoneCallTask.Calls.Count);

            var refreshed = Device.Text("lastRefreshDate");
            var shown = Device.CurrentActivity;
            // Leaves at least a second between the last refresh and this one, so the shown refresh
            // date can differ.
            Thread.Sleep(1000);
            Device.Tap("menuRefresh");
            // Waits for a new location screen instance, not the one captured before the tap, with
            // its list filled again.
            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity && Device.CurrentActivity != shown && Device.Rows("locationList").Count > 0);
            Menu("menuAbout");
            Device.WaitFor(() => Device.CurrentActivity is AboutActivity);
            Assert.Contains("melbeTo version", Device.Text("deviceInfo"));
            Device.Tap("back");
            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity);
            Assert.NotEqual(refreshed, Device.Text("lastRefreshDate"));

            var server = Settings.ServerSettings;
            Menu("menuSettings");
            // The same kind of port ServerDown uses; nothing answers there, so saving must not
            // change the setting.
            Device.Type("server", "127.0.0.1:" + ServerFixture.FreePort());
            Device.Tap("save");
            // The field is expected to go back to the previously saved server.
            Device.WaitFor(() => Device.Text("server") == server);
            Assert.Equal(server, Settings.ServerSettings);
            // This is accepted, and the app returns to the location screen.
            Device.Type("server", "localhost:" + _server.Port);
            Device.Tap("save");
            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity);
            Assert.Equal("localhost:" + _server.Port, Settings.ServerSettings);
            ServerUp();

            Menu("menuSignOut");
            Device.WaitFor(() => Device.CurrentActivity is LoginActivity);
            // Sign-out must have cleared the stored settings, so the repository returns null.
            Assert.Null(Mvx.Resolve<ISettingsRepository>().GetSettings());
        }

        /// <summary>Opens the side menu of the location screens (unless it is open) and taps the entry, if any.</summary>
        private static void Menu(string entry)
        {
            // Entries exist only on the location screens, and a tap is not attempted while a
            // dialog is open.
            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity && Device.OpenDialogs.Count == 0);
            // "menuSignOut" on screen is taken to mean the menu is already open; otherwise tapping
            // the toolbar opens it.
            if (!Device.Screen().Contains("menuSignOut"))
                Device.Tap("toolbar");
            if (entry != null)
                Device.Tap(entry);
        }

        /// <summary>From the location's survey list: saves notes in its account, then comes back.</summary>
        private static void SaveNotes(params string[] titles)
        {
            // Expects the survey list of Location to be showing.
            Device.WaitFor(() => Device.Text("locationName") == Location);
            Device.Tap("locationAccount");
            Device.Tap("callDetails");
            foreach (var title in titles)
            {
                Device.Tap("addNote");
                Device.Type("noteTitle", title);
                // The first event type is used for every note.
                Device.Pick("eventTypeList", 1);
                Device.Type("noteDescription", "Seen on the visit");
                Device.Tap("done");
                // Each note must reach the queue as Error, so this helper is only of use while the
                // server is down.
                Device.WaitFor(() => Queue().Any(i => i.AccountItemName == title && i.UploadState == UploadState.Error));
            }
            // Leaves the notes screen, then the account, back to the location's survey list.
            Device.Tap("back");
            Device.Back();
        }

        /// <summary>The History row of the survey at the location with this status, or -1.</summary>
        private static int HistoryRow(string survey, string status)
        {
            // For example, "Product Checks | Lakeside Foods | … INCOMPLETE" matches
            // HistoryRow("Product Checks", "INCOMPLETE").
            return Device.Rows("historyListView").ToList().FindIndex(r => r.StartsWith(survey + " | " + Location + " |") && r.EndsWith(status));
        }

        /// <summary>
        /// Index of the first Uploads row starting with start, or -1; callers add Location to tell
        /// apart notes with similar titles.
        /// </summary>
        private static int UploadRow(string start)
        {
            return Device.Rows("AccountHistoryList").ToList().FindIndex(r => r.StartsWith(start));
        }

        private static IList<LocationAccountQueueItem> Queue()
        {
            // Items still to send or failed for the signed-in user, read from the repository
            // rather than from the screen.
            return Mvx.Resolve<IAccountItemQueueRepository>().GetPendingAndFailedLocationAccountQueueItems(AppContext.GetAppContext().UserSettings.UserId);
        }

        private string ServerFile(string name)
        {
            var path = Path.Combine(_server.DataDir, name);
            // An empty string while the file is missing lets the waits' Contains checks keep
            // returning false until the server writes it.
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        private static void ServerDown()
        {
            // A free port has no listener, so every upload fails until ServerUp.
            Settings.ServerSettings = "127.0.0.1:" + ServerFixture.FreePort();
        }

        private void ServerUp()
        {
            // Uses the fixture's port, so it also reverts any other server value a test has saved.
            Settings.ServerSettings = "127.0.0.1:" + _server.Port;
        }

        /// <summary>Goes back to the screen the next sign-in starts from, with the menu closed.</summary>
        public void Dispose()
        {
            // Run first, so no test leaves later ones without a server.
            ServerUp();
            // At most eight Back presses, each followed by WaitIdle, to reach the location screen
            // or the login screen.
            for (var i = 0; i < 8 && !(Device.CurrentActivity is SlideoutNavigationActivity || Device.CurrentActivity is LoginActivity); i++)
            {
                Device.Back();
                Device.WaitIdle();
            }
            // Back closes the side menu when it was left open.
            if (Device.Screen().Contains("menuSignOut"))
                Device.Back();
        }
    }
}
