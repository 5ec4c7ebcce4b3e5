/*
 * Works through the Product Checks survey on the device, answering follow-ups, temperatures and
 * media. It then reads the stored packets from the shared session state to check what was kept.
 * Each test opens a new run with Open, which starts the survey through SurveyTests.Start and taps
 * Next up to the wanted question. Each test ends with Discard, which exits the survey and drops
 * the run, so the next test starts clean. The pager view model's Id is the key under which the
 * session state holds a run's packets for each question.
 */
using System.Linq;
using Android;
using MelbeTo.Common;
using MelbeTo.Core.ViewModels;
using MelbeTo.Droid;
using MelbeTo.Droid.Activities;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using Xunit;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Tests
{
    /// <summary>
    /// Product follow-ups, temperatures and media in the seed's Product Checks survey at the
    /// Chicago store: 1101 products with follow-ups, 1106 product temperatures (1107), 1108 the
    /// store's temperature, 1109 equipment temperatures, 1110 a comment.
    /// </summary>
    public class SurveyMediaTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public SurveyMediaTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ProductFollowUpIsPickedAndStored()
        {
            var pager = Open(0);
            Device.Tap("addProduct");
            Device.WaitFor(() => Device.CurrentActivity is MultipleSelectFollowUpListActivity);
            Device.Tap("productName");
            Device.WaitFor(() => Device.CurrentActivity is ProductListActivity);
            // Partial text filters the product list, and "ched" leaves a single match.
            Device.Type("SearchView", "ched");
            Assert.Equal(new[] { "Cheddar Block" }, Device.Rows("productList"));
            Device.Pick("productList", 0);
            Device.WaitFor(() => Device.Text("productName") == "Cheddar Block");
            // The answer fields of the follow-ups: 1103 facings, 1104 price, 1105 expiry date.
            Device.Type("editCommentText", "6");
            Device.Type("editCommentText#2", "4.99");
            // The expiry field opens a date picker instead of taking typed text; pressing OK
            // closes it and fills the field.
            Device.Tap("editCommentText#3");
            Device.Type("DatePicker", "2027-01-20");
            Device.PressDialogButton("OK");
            Device.Tap("next");
            // The follow-up row shows the product name, then the three answers in question order,
            // with the date as month/day/year.
            Device.WaitFor(() => Device.Rows("followUpList").SequenceEqual(new[] { "Cheddar Block | 6, 4.99, 01/20/2027" }));
            Device.Tap("next");

            // Leaving the question saves its packets, so the store is read only after the progress
            // shows the second question.
            Device.WaitFor(() => Device.Text("progress") == "2 of 5");
            var packet = Packets(pager, "1101").Single();
            // Exactly one answer carries a product id, the picked product's; each follow-up entry
            // is found by its question id.
            Assert.Equal("7003", packet.Answers.Single(a => a.ProductId != null).ProductId);
            Assert.Equal(new[] { "6", "4.99", "01/20/2027" }, new[] { "1103", "1104", "1105" }.Select(q => packet.UserEntryAnswers.Single(a => a.QuestionId == q).Answer));
            Discard();
        }

        [Fact]
        public void DraggedProductRowIsTheOneSwipedAway()
        {
            var pager = Open(0);
            // Adds two products the same way, each with one facings value, and waits for each new
            // row before adding the next.
            foreach (var product in new[] { "Cheddar Block", "Whole Milk" })
            {
                Device.Tap("addProduct");
                Device.WaitFor(() => Device.CurrentActivity is MultipleSelectFollowUpListActivity);
                Device.Tap("productName");
                Device.WaitFor(() => Device.CurrentActivity is ProductListActivity);
                Device.Type("SearchView", product);
                Device.Pick("productList", 0);
                Device.WaitFor(() => Device.Text("productName") == product);
                Device.Type("editCommentText", "6");
                Device.Tap("next");
                Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity && Device.Rows("followUpList").Contains(product + " | 6"));
            }
            // The rows are listed in the order added, as their answers are kept.
            Device.WaitFor(() => Device.Rows("followUpList").SequenceEqual(new[] { "Cheddar Block | 6", "Whole Milk | 6" }));

            // Moves row 1 above row 0, so the two rows change places.
            Device.Drag("followUpList", 1, 0);
            Device.WaitFor(() => Device.Rows("followUpList").SequenceEqual(new[] { "Whole Milk | 6", "Cheddar Block | 6" }));
            // Swipes away the row now at index 1, which after the drag is the one added first.
            Device.Swipe("followUpList", 1);
            Device.WaitFor(() => Device.Rows("followUpList").SequenceEqual(new[] { "Whole Milk | 6" }));
            Device.Tap("next");
            Device.WaitFor(() => Device.Text("progress") == "2 of 5");
            // After leaving the question, only one product answer must remain: the one for the row
            // that was not swiped.
            Assert.Equal("7001", Packets(pager, "1101").Single().Answers.Single(a => a.ProductId != null).ProductId);
            Discard();
        }

        [Fact]
        public void TemperaturesAreStoredAndAnOverrideNeedsANote()
        {
            // Index 1 is the product temperatures question, whose list comes filled with the two
            // products.
            var pager = Open(1);
            Assert.Equal(new[] { "Chicken Breast", "Frozen Peas" }, Device.Rows("followUpList"));
            Device.Pick("followUpList", 0);
            Device.WaitFor(() => Device.CurrentActivity is MultipleSelectFollowUpListActivity);
            // The note of an override outlasts a save that the missing reading stops.
            Device.Tap("notes");
            Device.WaitFor(() => Device.CurrentActivity is AddNotesQuestionActivity);
            Device.PressDialogButton("NO");
            Device.Type("feedback", "Probe recalibrated");
            Device.Tap("done");
            Device.WaitFor(() => Device.CurrentActivity is MultipleSelectFollowUpListActivity);
            Device.Tap("tempOverride");
            // A reading of only a space is not kept, and the field stays empty.
            Device.Type("tempAnswer", " ");
            Assert.Equal("", Device.Text("tempAnswer"));
            // Saving with no reading raises this alert; the reading 3 is then entered and saved.
            Device.Tap("next");
            Assert.Equal("No Temperature reading found. Please record temperature.", TestApp.Alert());
            Device.PressDialogButton("OK");
            Device.Type("tempAnswer", "3");
            Device.Tap("next");
            Device.WaitFor(() => Device.Rows("followUpList")[0].StartsWith("Chicken Breast | 3 |"));

            // Moves on to the store's temperature, whose field already holds a reading.
            Device.Tap("next");
            Device.WaitFor(() => Device.Text("tempAnswer") == "21");
            // Override with no note is refused here. Tapping override again turns it off, so the
            // store packet is saved without it.
            Device.Tap("tempOverride");
            Device.Tap("next");
            Assert.Equal("The temperature was overriden or marked not applicable and no note was entered explaining why", TestApp.Alert());
            Device.PressDialogButton("OK");
            Device.Tap("tempOverride");
            Device.Type("tempAnswer", "5");
            Device.Tap("next");

            // The store's sensors by name: Dairy Case, Walk-in Cooler (0 to 4).
            Device.WaitFor(() => Device.Rows("followUpList").Count == 2);
            Device.Pick("followUpList", 1);
            Device.WaitFor(() => Device.CurrentActivity is MultipleSelectFollowUpListActivity);
            Device.Type("tempAnswer", "2");
            // With a reading present and the override on, the alert text differs from the one
            // above, which also mentions not applicable.
            Device.Tap("tempOverride");
            Device.Tap("next");
            Assert.Equal("The temperature was overriden and no note was entered explaining why", TestApp.Alert());
            Device.PressDialogButton("OK");
            Device.Tap("tempOverride");
            // Out of range, then corrected.
            Device.Type("tempAnswer", "12");
            Device.Tap("next");
            Assert.StartsWith("Walk-in Cooler is above the recommended temp", TestApp.Alert());
            Device.PressDialogButton("OK");
            Device.Type("tempAnswer", "2");
            Device.Tap("next");
            // A reading of 2 lies inside the sensor's range, so the row is marked IN RANGE.
            Device.WaitFor(() => Device.Rows("followUpList")[1] == "Walk-in Cooler | 2 | IN RANGE");
            Device.Tap("next");

            // Saving the equipment question moves to the last one; by then all three temperature
            // questions are stored.
            Device.WaitFor(() => Device.Text("progress") == "5 of 5");
            var product = Packets(pager, "1106").Single();
            Assert.Equal("7006", product.Answers.Single().ProductId);
            // The note typed before the reading was entered is kept on the product packet together
            // with the reading 3.
            Assert.Equal(("3", "Probe recalibrated"), (product.UserEntryAnswers.Single(a => a.QuestionId == "1107").Answer, product.FeedbackText));
            var store = Packets(pager, "1108").Single();
            Assert.Equal("5", store.UserEntryAnswers.Single().Answer);
            // The override was switched off again before the reading 5 was saved.
            Assert.False(store.TempOverride);
            var equipment = Packets(pager, "1109").Single();
            Assert.Equal("9001", equipment.Answers.Single().ProductId);
            Assert.Equal("2", equipment.UserEntryAnswers.Single().Answer);
            Discard();
        }

        [Fact]
        public void PhotoIsTakenListedAndDeleted()
        {
            Open(0);
            Device.Tap("addProduct");
            Device.WaitFor(() => Device.CurrentActivity is MultipleSelectFollowUpListActivity);
            // Takes a photo; the uploads list then holds one entry, which is the photo's path in
            // the app's file store.
            Device.Tap("TakePictureIconubQuestion");
            Device.Tap("uploads");
            Device.WaitFor(() => Device.Rows("Images").Count == 1);
            var photo = Device.Rows("Images")[0];
            var files = Mvx.Resolve<IMvxFileStore>();
            Assert.True(files.Exists(photo));

            Device.Pick("Images", 0);
            Device.WaitFor(() => Device.CurrentActivity is DetailImagesActivity);
            // The detail screen lists the same single file and shows it as one of one.
            Assert.Equal(new[] { photo }, Device.Rows("images"));
            Assert.Equal("1 of 1", Device.Text("imagesCount"));
            Device.Tap("deleteImage");
            Device.WaitFor(() => Device.Text("imagesCount") == "No Images");
            // Deleting removes the file from storage, and the delete button disappears once no
            // images are left.
            Assert.False(files.Exists(photo));
            Assert.DoesNotContain("deleteImage", Device.Screen());

            Device.Tap("back");
            Device.WaitFor(() => Device.CurrentActivity is MultipleSelectFollowUpListActivity);
            // Back on the follow-up screen, the uploads list no longer holds the deleted photo.
            Device.Tap("uploads");
            Assert.Empty(Device.Rows("Images"));
            // Closes the follow-up screen so that Discard finds the pager.
            Device.Tap("back");
            Discard();
        }

        [Fact]
        public void VideoIsRecordedAndPlayed()
        {
            Open(0);
            Device.Tap("addProduct");
            Device.WaitFor(() => Device.CurrentActivity is MultipleSelectFollowUpListActivity);
            Device.Tap("TakeVideoIconubQuestion");
            // Waits for the capture to settle, so any permission dialog is already open before it
            // is checked.
            Device.WaitIdle();
            // The device asks for the camera permissions the first time only.
            if (Device.OpenDialogs.Count > 0)
                Device.PressDialogButton("ALLOW");
            Device.Tap("uploads");
            Device.WaitFor(() => Device.Rows("Images").Count == 1);
            var video = Device.Rows("Images")[0];
            // Recorded videos are stored under a .mov name.
            Assert.EndsWith(".mov", video);

            Device.Pick("Images", 0);
            Device.WaitFor(() => Device.CurrentActivity is VideoActivity);
            var path = Mvx.Resolve<IMvxFileStore>().NativePath(video);
            // The player shows the file by its native path, with its controls visible.
            Device.WaitFor(() => Device.Screen().Contains("video " + path + " (controls shown)"));
            // The first back leaves the player and the second leaves the follow-up screen, so
            // Discard finds the pager.
            Device.Back();
            Device.Tap("back");
            Discard();
        }

        [Fact]
        public void ReferenceImagesAreListed()
        {
            Open(1);
            Device.Tap("references");
            Device.WaitFor(() => Device.Rows("images").Count == 1);
            Device.Pick("images", 0);
            Device.WaitFor(() => Device.CurrentActivity is DetailImagesActivity);

            var image = "Survey11_1106_ReferenceImages/probe_placement.png";
            // The question's one reference image must be listed, exist in the file store, and
            // offer no delete button.
            Assert.Equal(new[] { image }, Device.Rows("images"));
            Assert.Equal("1 of 1", Device.Text("imagesCount"));
            Assert.True(Mvx.Resolve<IMvxFileStore>().Exists(image));
            Assert.DoesNotContain("deleteImage", Device.Screen());
            Device.Tap("back");
            Discard();
        }

        /// <summary>
        /// Product Checks at the Chicago store on a new run (a run left over is discarded first),
        /// moved on to the question at this index; returns the pager's view model.
        /// </summary>
        private BaseQuestionViewModel Open(int index)
        {
            var pager = SurveyTests.Start(_server.Seed, "Market Street Grocery", "Product Checks");
            // Taps Next index times and waits each time for the progress text; e.g. Open(1) taps
            // once and waits for "2 of 5".
            for (var i = 1; i <= index; i++)
            {
                Device.Tap("next");
                Device.WaitFor(() => Device.Text("progress") == (i + 1) + " of 5");
            }
            return pager;
        }

        private static System.Collections.Generic.IList<Packet> Packets(BaseQuestionViewModel pager, string questionId)
        {
            // A question with no packets yet gives null here; the empty array lets callers use
            // Single and fail with a clear assertion.
            return AppContext.GetAppContext().UserSessionState.GetPackets(pager.Id, questionId) ?? new Packet[0];
        }

        /// <summary>Leaves the survey from the pager, discarding the run.</summary>
        private static void Discard()
        {
            // Waits for the pager, since the survey is exited from there; DISCARD drops the run,
            // and the app returns to the main navigation screen.
            Device.WaitFor(() => Device.CurrentActivity is BaseQuestionActivity);
            Device.Tap("exitSurvey");
            Device.PressDialogButton("DISCARD");
            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity);
        }
    }
}
