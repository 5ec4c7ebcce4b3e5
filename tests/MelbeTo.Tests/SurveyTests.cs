/*
 * Drives the Android app through a scripted device, one survey per test, and checks both what the
 * screens show and the packets the session keeps for each question ID. Every test begins with
 * Start, which signs in through TestApp, picks a location and opens the named survey. Start
 * discards any draft first, so the pager begins with no answers, and it returns the pager's view
 * model, whose Id keys the session lookups. Jump, AddNote and Next each tap and then wait for a
 * screen or a progress label, so the next step never acts on a screen that is still changing.
 * Packet reads the in-memory session and Stored reads the persisted one, both on the device
 * through Device.Invoke.
 */
using System;
using System.Globalization;
using System.Linq;
using Android;
using MelbeTo.Common;
using MelbeTo.Core;
using MelbeTo.Core.ViewModels;
using MelbeTo.Droid;
using MelbeTo.Droid.Activities;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using Newtonsoft.Json.Linq;
using Xunit;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Tests
{
    /// <summary>
    /// Taking a survey on the stand-in device: the pager, the question screens and their checks,
    /// notes, the question list, leaving and completing. Store Conditions at Market Street Grocery
    /// has a question of each type these screens answer (1001 text needing a picture, 1002 date,
    /// 1003 currency, 1004 numeric, 1005/1006/1007 single choice, 1008 multiple select).
    /// </summary>
    public class SurveyTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Shared by every test in the class through the xUnit class fixture; its Seed is passed to
        /// Start to sign in and choose the location.
        /// </summary>
        private readonly ServerFixture _server;

        public SurveyTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void TextAnswerNeedsAPictureOrANote()
        {
            // Starts at question 1 of 8 with an empty draft; survey.Id keys the packets read back
            // at the end.
            var survey = Start();

            Device.Tap("editCommentText");
            Device.Type("editComment", "Entrance swept");
            // With text but no picture, next is refused with an alert, and the pager stays on
            // question 1.
            Device.Tap("next");
            Assert.StartsWith("This question requires a picture.", TestApp.Alert());
            Device.PressDialogButton("OK");

            // A note takes the place of the missing picture: once it is added, next reaches
            // question 2.
            AddNote("Camera broken");
            // Reopening notes shows the saved text, and cancel returns to the question without
            // changing it.
            Device.Tap("notes");
            Device.WaitFor(() => Device.CurrentActivity is AddNotesQuestionActivity && Device.Text("feedback") == "Camera broken");
            Device.Tap("cancel");
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity);
            Next("2 of 8");

            var packet = Packet(survey, "1001");
            // The text answer and the note end up in the same packet, the one for question 1001.
            Assert.Equal(("Entrance swept", "Camera broken"), (packet.UserEntryAnswers[0].Answer, packet.FeedbackText));
        }

        [Fact]
        public void TypedAnswersAreCheckedAndStored()
        {
            var survey = Start();
            // Question list rows are zero-based, so row 1 is the second question, 1002.
            Jump(1, "2 of 8");

            // On a day-first device the date is written, read back and picked again as month/day/year.
            var culture = Device.Invoke(() => CultureInfo.CurrentCulture);
            var dayFirst = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            dayFirst.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            Device.Invoke(() => CultureInfo.CurrentCulture = dayFirst);
            try
            {
                Device.Tap("editCommentText");
                // The picker takes ISO input, yet the field later reads 03/05/2025, month first,
                // even under the dd/MM/yyyy pattern set above.
                Device.Type("DatePicker", "2025-03-05");
                Device.PressDialogButton("OK");
                // Saving and reopening checks that the stored date round-trips: the field must
                // read back 03/05/2025, and the picker must reopen on 2025-03-05.
                Device.Tap("exitSurvey");
                Device.PressDialogButton("SAVE");
                Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity && Device.Rows("surveyList").Count > 0);
                Device.Pick("surveyList", Device.Rows("surveyList").ToList().FindIndex(r => r.StartsWith("Store Conditions")));
                Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity);
                Jump(1, "2 of 8");
                Assert.Equal("03/05/2025", Device.Text("editCommentText"));
                Device.Tap("editCommentText");
                Assert.Contains("DatePicker 2025-03-05", Device.Screen());
                Device.PressDialogButton("CANCEL");
            }
            finally
            {
                Device.Invoke(() => CultureInfo.CurrentCulture = culture);
            }
            Next("3 of 8");

            // Question 1003 rejects non-numeric text with an alert; 4.25 is then accepted and kept
            // as typed.
            Device.Type("editCommentText", "abc");
            Assert.Equal("Not a valid number", TestApp.Alert());
            Device.PressDialogButton("OK");
            Device.Type("editCommentText", "4.25");
            Next("4 of 8");

            // Blank reads as empty; "1.0" keeps its zero on the way to "1.05".
            Device.Type("editCommentText", " ");
            Assert.Equal("", Device.Text("editCommentText"));
            Device.Type("editCommentText", "1.0");
            Assert.Equal("1.0", Device.Text("editCommentText"));
            // After the alert for 12ab, only the leading digits stay in the field, which reads 12.
            Device.Type("editCommentText", "12ab");
            Assert.Equal("Not a valid number", TestApp.Alert());
            Device.PressDialogButton("OK");
            Assert.Equal("12", Device.Text("editCommentText"));
            Next("5 of 8");
            // Going back to question 4 shows 12 again, so the value survived leaving the screen.
            Device.Tap("previous");
            Device.WaitFor(() => Device.Text("progress") == "4 of 8" && Device.Text("editCommentText") == "12");

            // The packets for 1002, 1003 and 1004 hold the entered values as text, with the date
            // month first.
            Assert.Equal(new[] { "03/05/2025", "4.25", "12" }, new[] { "1002", "1003", "1004" }.Select(q => Packet(survey, q).UserEntryAnswers[0].Answer));
        }

        [Fact]
        public void ChoicesArePickedFromTheirLists()
        {
            var survey = Start();
            // Row 4 is question 5 (1005), the first single-choice question.
            Jump(4, "5 of 8");

            // Row 0 of the question's answerList opens the choice list, and picking No returns
            // with No shown as the answer.
            Device.Pick("answerList", 0);
            Device.WaitFor(() => Device.CurrentActivity is MultipleChoiceListActivity);
            Device.Pick("answerList", Device.Rows("answerList").IndexOf("No"));
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity && Device.Rows("answerList")[0] == "No");
            Next("6 of 8");

            // On question 6, a note without a choice blocks next with an alert; picking Extended
            // 8-foot then lets the pager move on.
            AddNote("Layout changed last week");
            Device.Tap("next");
            Assert.StartsWith("You have added a note, picture, and/or video, but did not answer", TestApp.Alert());
            Device.PressDialogButton("OK");
            Device.Pick("answerList", 0);
            Device.WaitFor(() => Device.CurrentActivity is MultipleChoiceListActivity);
            Device.Pick("answerList", Device.Rows("answerList").IndexOf("Extended 8-foot"));
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity && Device.Rows("answerList")[0] == "Extended 8-foot");
            Next("7 of 8");

            // Row 7 jumps past question 7 straight to the multiple-select question 1008.
            Jump(7, "8 of 8");
            Device.Pick("answerList", 0);
            Device.WaitFor(() => Device.CurrentActivity is MultipleSelectListActivity);
            // Two products are ticked, and done returns to the question.
            Device.Pick("listView", Device.Rows("listView").IndexOf("Whole Milk"));
            Device.Pick("listView", Device.Rows("listView").IndexOf("Greek Yogurt"));
            Device.Tap("done");
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity && Device.Text("questionText").StartsWith("Which products"));
            Next("8 of 8");

            Device.Tap("questionList");
            Device.WaitFor(() => Device.CurrentActivity is NavigationQuestionListActivity);
            // Question list rows read number | text | answer, and a multi-select row shows one
            // product followed by an ellipsis.
            Assert.Equal("5 | Is the promotional signage in place? | No", Device.Rows("questionList")[4]);
            Assert.Equal("8 | Which products are on display? | Greek Yogurt...", Device.Rows("questionList")[7]);
            Assert.Equal("8002", Packet(survey, "1005").Answers[0].AnswerId);
            Assert.Equal(("8012", "Layout changed last week"), (Packet(survey, "1006").Answers[0].AnswerId, Packet(survey, "1006").FeedbackText));
            // Each ticked product is its own packet for 1008, so GetPackets returns both; they are
            // sorted because their order is not what is being checked.
            var products = Device.Invoke(() => AppContext.GetAppContext().UserSessionState.GetPackets(survey.Id, "1008").Select(p => p.Answers[0].ProductText).OrderBy(n => n).ToList());
            Assert.Equal(new[] { "Greek Yogurt", "Whole Milk" }, products);
        }

        [Fact]
        public void TheMaintenanceNoteOfferedIsTaken()
        {
            // Lakeside Foods has one for question 1108 (the store temperature, third in the survey).
            var note = (string)_server.Seed["MaintenanceNotes"].First(n => (string)n["QuestionId"] == "1108")["Note"];
            Start(_server.Seed, "Lakeside Foods", "Product Checks");
            // Row 2 is the third of five questions, 1108.
            Jump(2, "3 of 5");

            Device.Tap("notes");
            Device.WaitFor(() => Device.CurrentActivity is AddNotesQuestionActivity);
            // Opening notes offers the maintenance note in an alert, and USE copies it into the
            // feedback field.
            Assert.Equal(note, TestApp.Alert());
            Device.PressDialogButton("USE");
            Assert.Equal(note, Device.Text("feedback"));
        }

        [Fact]
        public void LeavingSavesOrDiscardsTheSurvey()
        {
            var survey = Start();
            // Taking a photo raises the uploads badge to 1, and a folder for this session then
            // exists in device storage.
            Device.Tap("photo");
            Device.WaitFor(() => Device.Text("uploadsBadge") == "1");
            Device.Tap("editCommentText");
            Device.Type("editComment", "Entrance swept");
            // The folder name is built from the survey's SurveyId and the session Id, both read
            // from the pager's view model.
            var folder = Constants.SurveyFolderName(survey.SurveyId, survey.Id);
            var files = Mvx.Resolve<IMvxFileStore>();
            Assert.True(files.FolderExists(folder));

            // SAVE returns to the location screens and keeps the answer in memory and in storage.
            Device.Tap("exitSurvey");
            Device.PressDialogButton("SAVE");
            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity && Device.Rows("surveyList").Count > 0);
            // Stored as left, so a restart finds it too.
            Assert.Equal("Entrance swept", Stored().GetPacket(survey.Id, "1001").UserEntryAnswers[0].Answer);
            // Reopening the saved survey brings back the typed text on question 1.
            Device.Pick("surveyList", Device.Rows("surveyList").ToList().FindIndex(r => r.StartsWith("Store Conditions")));
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity && Device.Text("editCommentText") == "Entrance swept");

            // DISCARD removes the session's packets from both the in-memory and the stored
            // session, and deletes the folder holding the picture.
            Device.Tap("exitSurvey");
            Device.PressDialogButton("DISCARD");
            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity && Device.Rows("surveyList").Count > 0);
            Assert.Null(Device.Invoke(() => AppContext.GetAppContext().UserSessionState.GetSurveyPacketList(survey.Id)));
            Assert.Null(Stored().GetSurveyPacketList(survey.Id));
            Assert.False(files.FolderExists(folder));
        }

        [Fact]
        public void AnsweredQuestionWithoutItsPictureStopsCompletion()
        {
            // Question 1 gets text and a photo, so next is allowed.
            Start();
            Device.Tap("editCommentText");
            Device.Type("editComment", "Entrance swept");
            Device.Tap("photo");
            Next("2 of 8");
            Device.Tap("previous");
            Device.WaitFor(() => Device.Text("progress") == "1 of 8");

            // The picture is deleted and the answer cleared, so the question is left with its
            // earlier answer and no picture.
            Device.Tap("uploads");
            // The uploads screen lists the photo; opening it in the detail screen and deleting it
            // leaves no images.
            Device.Pick("images", 0);
            Device.WaitFor(() => Device.CurrentActivity is DetailImagesActivity);
            Device.Pick("images", 0);
            Device.Tap("deleteImage");
            Device.WaitFor(() => Device.Rows("images").Count == 0);
            Device.Tap("back");
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity);
            Device.Tap("editCommentText");
            Device.Type("editComment", "");
            Jump(8, "8 of 8");

            // The send button opens a dialog that lists each question needing a picture, and BACK
            // closes it without completing.
            Device.Tap("sendSurveyButton");
            Device.WaitFor(() => Device.OpenDialogs.Count > 0);
            Assert.Equal("Question 1 requires a picture and does not include one\n", Device.Text("messageTextView"));
            Device.Tap("BACK");
            Assert.Empty(Device.OpenDialogs);
        }

        [Fact]
        public void CompletionAsksAboutUnansweredQuestionsThenStoresTheSurvey()
        {
            // The text and the note meet question 1's picture rule, so completion goes on to the
            // unanswered-questions prompt.
            Start();
            Device.Tap("editCommentText");
            Device.Type("editComment", "Entrance swept");
            AddNote("Camera broken");
            Jump(8, "8 of 8");

            Device.Tap("sendSurveyButton");
            Device.WaitFor(() => Device.OpenDialogs.Count > 0);
            // Questions 1 to 5 hold answers (2 to 5 their defaults).
            Assert.Equal("You have not answered\n 3 of 8 questions", Device.Text("messageTextView"));
            // SUBMIT completes the survey despite the unanswered questions and returns to the
            // list, which shows the done icon and today's date.
            Device.Tap("SUBMIT");

            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity && Device.Rows("surveyList").Count > 0);
            Assert.Contains("<surveys_done_icon> | \"Store Conditions\" | \"Last completed " + DateTime.Today.ToString("M/d/yyy") + "\"", Device.Screen());
            // Market Street Grocery is location 5001; Store Conditions is survey 10.
            var completed = CompletedSurveyManager.Instance.GetCompletedSurveys("5001")[10];
            Assert.Equal(DateTime.Today, completed.CompletionDate);
        }

        /// <summary>
        /// Signs in, picks the location and opens the survey with no answers (a draft left from
        /// before is discarded first); returns the pager's view model.
        /// </summary>
        internal static BaseQuestionViewModel Start(JObject seed, string location, string survey)
        {
            TestApp.AtLocationList(seed);
            Device.Pick("locationList", Device.Rows("locationList").ToList().FindIndex(r => r.StartsWith(location + " |")));
            // The loop runs at most twice. The first pass opens whatever draft exists and discards
            // it, and the second reopens the survey fresh and returns. Because it always discards
            // on the first pass, a test never inherits answers from an earlier one.
            for (var fresh = false; ; fresh = true)
            {
                Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity && TestApp.Names("surveyList").Contains(survey));
                // Matching the first column before " | " picks the exact survey name rather than a
                // prefix match.
                Device.Pick("surveyList", Device.Rows("surveyList").ToList().FindIndex(r => r.Split(" | ")[0] == survey));
                // Waiting on surveyName makes sure this survey's pager is showing, not the
                // previous screen.
                Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity && Device.Text("surveyName") == survey);
                if (fresh)
                    return ((BaseQuestionActivity)Device.CurrentActivity).ViewModel;
                Device.Tap("exitSurvey");
                Device.PressDialogButton("DISCARD");
            }
        }

        private BaseQuestionViewModel Start()
        {
            return Start(_server.Seed, "Market Street Grocery", "Store Conditions");
        }

        /// <summary>Opens the question list and picks a row.</summary>
        private static void Jump(int row, string progress)
        {
            Device.Tap("questionList");
            Device.WaitFor(() => Device.CurrentActivity is NavigationQuestionListActivity);
            // Rows are zero-based, so progress reads row + 1 of the total; waiting on it confirms
            // the jump landed.
            Device.Pick("questionList", row);
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity && Device.Text("progress") == progress);
        }

        /// <summary>Writes a note to the current question.</summary>
        private static void AddNote(string text)
        {
            Device.Tap("notes");
            Device.WaitFor(() => Device.CurrentActivity is AddNotesQuestionActivity);
            Device.Type("feedback", text);
            Device.Tap("done");
            // The active notes-button image is how the question screen shows that a note is
            // attached.
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity && Device.Screen().Contains("question_notes_btn_active"));
        }

        private static void Next(string progress)
        {
            Device.Tap("next");
            // Waits on the progress label rather than the activity, because the activity type
            // stays the same from one question to the next.
            Device.WaitFor(() => Device.Text("progress") == progress);
        }

        /// <summary>The session as stored, which the app reads when it starts again.</summary>
        private static UserSessionState Stored()
        {
            // Reads the session for the signed-in user ID from the manager instead of the app
            // context, so it reflects what was persisted.
            return Device.Invoke(() => UserSessionStateManager.Instance.GetUserSessionState(AppContext.GetAppContext().UserSettings.UserId));
        }

        private static Packet Packet(BaseQuestionViewModel survey, string questionId)
        {
            // Reads the live in-memory session on the device; GetPacket is keyed by the session Id
            // and a question ID.
            return Device.Invoke(() => AppContext.GetAppContext().UserSessionState.GetPacket(survey.Id, questionId));
        }
    }
}
