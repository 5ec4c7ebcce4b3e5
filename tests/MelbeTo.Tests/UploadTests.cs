using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android;
using MelbeTo.Droid;
using Xunit;
using Settings = MelbeTo.Core.Helpers.Settings;

namespace MelbeTo.Tests
{
    /// <summary>
    /// A survey completed on the stand-in device is uploaded to the mobile API stand-in; History,
    /// opened from the menu, shows how it went. "Server down" is the Server preference pointing
    /// at a closed port.
    /// </summary>
    public class UploadTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public UploadTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void CompletedSurveyReachesTheServerAndHistoryShowsComplete()
        {
            var id = Answered("Dock clear of pallets");
            Submit();

            OpenHistory();
            Device.WaitFor(() => Status(id) == "COMPLETE", 30000);
            Assert.Contains("Dock clear of pallets", ServerPacket(id));
        }

        [Fact]
        public void TheUploadTimerGoesOnAfterARunThatFails()
        {
            var runs = 0;
            using (new MelbeTo.Core.Timer(_ => { if (Interlocked.Increment(ref runs) == 1) throw new IOException(); }, null, 0, 10))
                SpinWait.SpinUntil(() => Volatile.Read(ref runs) >= 2, 5000);
            Assert.True(runs >= 2);
        }

        [Fact]
        public void FailedSurveyUploadShowsErrorAndResendCompletesIt()
        {
            var id = Answered("Door sign missing");
            Settings.ServerSettings = "127.0.0.1:" + ServerFixture.FreePort();
            try
            {
                Submit();
                OpenHistory();
                Device.WaitFor(() => Status(id) == "ERROR", 30000);
                // History retries failed uploads when it opens; that try ends first.
                Device.WaitIdle();
            }
            finally
            {
                Settings.ServerSettings = "127.0.0.1:" + _server.Port;
            }

            Device.Pick("historyListView", Row(id));
            Device.Tap("RESEND");
            Device.WaitFor(() => Status(id) == "COMPLETE", 30000);
            Assert.Contains("Door sign missing", ServerPacket(id));
        }

        /// <summary>Opens Harbor Visit at Harbor Mart, answers its first (text) question and goes to the completion page.</summary>
        private Guid Answered(string answer)
        {
            var survey = SurveyTests.Start(_server.Seed, "Harbor Mart", "Harbor Visit");
            Device.Tap("editCommentText");
            Device.Type("editComment", answer);
            Device.Tap("next");
            Device.WaitFor(() => Device.Text("questionText") == "Rate the store's overall readiness.");
            Device.Tap("next");
            Device.WaitFor(() => Device.Text("sendSurveyButton") != null);
            return survey.Id;
        }

        /// <summary>Sends the survey, accepting that its second question is unanswered.</summary>
        private static void Submit()
        {
            Device.Tap("sendSurveyButton");
            Device.Tap("SUBMIT");
            Device.WaitFor(() => Device.CurrentActivity is MelbeTo.Droid.Activities.SlideoutNavigationActivity);
        }

        private static void OpenHistory()
        {
            Device.Tap("toolbar");
            Device.Tap("menuHistory");
            Device.WaitFor(() => Device.CurrentActivity is HistoryActivity);
        }

        /// <summary>The History row of the survey session.</summary>
        private static int Row(Guid id)
        {
            return Device.Invoke(() => ((HistoryActivity)Device.CurrentActivity).ViewModel.HistoryViewItems.ToList().FindIndex(r => r.Id == id));
        }

        private static string Status(Guid id)
        {
            return Device.Rows("historyListView")[Row(id)].Split(" | ").Last();
        }

        private string ServerPacket(Guid id)
        {
            return File.ReadAllText(Path.Combine(_server.DataDir, "packets", id + ".json"));
        }
    }
}
