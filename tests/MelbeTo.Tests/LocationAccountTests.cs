using System;
using System.IO;
using System.Linq;
using Android;
using MelbeTo.Core;
using MelbeTo.Droid;
using MelbeTo.Droid.Activities;
using MvvmCross.Platform;
using MvvmCross.Plugins.Email;
using MvvmCross.Plugins.PhoneCall;
using Xunit;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Tests
{
    /// <summary>
    /// A location's account on the stand-in device (call details, contacts, authorized items) and
    /// the division/team/territory choice of a location with several tag lists.
    /// </summary>
    public class LocationAccountTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Shared by the tests of this class; Seed supplies names and contacts, DataDir the
        /// server's stored files.
        /// </summary>
        private readonly ServerFixture _server;

        public LocationAccountTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void NoteAndContactAreAddedCountedSavedAndUploaded()
        {
            // It has a note and a contact from before; the lists show the newest first.
            var name = "Market Street Grocery";
            AtAccount(name);
            // The seed gives this location one note and one contact, so both counts start at
            // "(1)".
            Assert.Equal(("(1)", "(1)"), (Device.Text("noteCount"), Device.Text("contactCount")));

            Device.Tap("callDetails");
            Device.Tap("addNote");
            Device.Tap("done");
            // Saving an empty note is refused with this alert; OK returns to the form.
            Assert.Equal("Please enter Title, Event and Note", TestApp.Alert());
            Device.PressDialogButton("OK");
            Device.Type("noteTitle", "Planogram reset booked");
            // The second event type, shown in the note row as "Phone Call".
            Device.Pick("eventTypeList", 2);
            Device.Type("noteDescription", "Seen on the visit");
            Device.Tap("done");
            // Two rows and the new note first show it was added at the top of the list.
            Device.WaitFor(() => Device.Rows("noteList").Count == 2 && Device.Rows("noteList")[0].StartsWith("Planogram reset booked | Phone Call |"));
            Device.Tap("back");

            Device.Tap("contacts");
            Device.Tap("addContact");
            Device.Tap("done");
            Assert.Equal("Please enter First Name and Contact Type", TestApp.Alert());
            Device.PressDialogButton("OK");
            Device.Type("firstName", "Rosa");
            Device.Type("lastName", "Lind");
            // The first contact type, shown as "Store Manager".
            Device.Pick("contactTypeList", 1);
            Device.Tap("done");
            Device.WaitFor(() => Device.Rows("contactList").Count == 2 && Device.Rows("contactList")[0] == "Rosa Lind | Store Manager");
            Device.Tap("back");

            // The account's counts must follow the additions.
            Device.WaitFor(() => Device.Text("noteCount") == "(2)" && Device.Text("contactCount") == "(2)");
            // Opening the lists again must keep the newest entries first.
            Device.Tap("callDetails");
            Assert.StartsWith("Planogram reset booked |", Device.Rows("noteList")[0]);
            Device.Tap("back");
            Device.Tap("contacts");
            Assert.Equal("Rosa Lind | Store Manager", Device.Rows("contactList")[0]);
            Device.Tap("back");
            // Leaving with CANCEL after a change saves the stored location list.
            Device.Tap("cancel");
            Device.WaitFor(() => Device.CurrentActivity is SlideoutNavigationActivity);

            // Read directly, not through Device.Invoke.
            var userId = AppContext.GetAppContext().UserSettings.UserId;
            // Waits until the queue is empty and the server's notes.json and contacts.json both
            // contain the new entries; 30000 is the longer limit used for uploads.
            Device.WaitFor(() => Mvx.Resolve<IAccountItemQueueRepository>().GetPendingAndFailedLocationAccountQueueItems(userId).Count == 0
                && File.ReadAllText(Path.Combine(_server.DataDir, "notes.json")).Contains("Planogram reset booked")
                && File.ReadAllText(Path.Combine(_server.DataDir, "contacts.json")).Contains("Rosa"), 30000);
            // In the stored location the new note and contact come last, the reverse of the order
            // on screen.
            var stored = Mvx.Resolve<IUserLocationRepository>().GetUserLocations(userId).First(l => l.Name == name);
            Assert.Equal(("Planogram reset booked", "Rosa Lind"), (stored.NoteList.Last().Title, stored.ContactList.Last().FullName));
        }

        [Fact]
        public void ContactIsCalledAndEmailed()
        {
            // The first seeded contact; its LocationId finds the location whose account lists it.
            var contact = _server.Seed["Contacts"][0];
            AtAccount((string)_server.Seed["Locations"].First(l => (long)l["LocationId"] == (long)contact["LocationId"])["Name"]);

            Device.Tap("contacts");
            // Picks the row starting with the contact's first name and a space.
            Device.Pick("contactList", Device.Rows("contactList").ToList().FindIndex(r => r.StartsWith((string)contact["FirstName"] + " ")));
            Device.Tap("call");
            Device.Tap("sendEmail");

            lock (MvxPhoneCallTask.Calls)
                Assert.Equal((string)contact["Phone"], MvxPhoneCallTask.Calls.Last().Value);
            lock (MvxComposeEmailTask.Composed)
                Assert.Equal((string)contact["Email"], MvxComposeEmailTask.Composed.Last().To);
        }

        [Fact]
        public void AuthorizedItemsAreSearchedByNameAndBySkuAndShowTheirDetail()
        {
            AtAccount((string)_server.Seed["Locations"][0]["Name"]);

            Device.Tap("authorizedItems");
            // Lowercase "yogurt" must find "Greek Yogurt", and "cb-008" below must find "CB-008",
            // so the search must ignore case.
            Device.Type("SearchView", "yogurt");
            Device.WaitFor(() => Device.Rows("itemList").SequenceEqual(new[] { "Greek Yogurt | GY-032" }));
            Device.Type("SearchView", "cb-008");
            Device.WaitFor(() => Device.Rows("itemList").SequenceEqual(new[] { "Cheddar Block | CB-008" }));

            // Opens the detail of the single remaining item.
            Device.Pick("itemList", 0);
            Device.WaitFor(() => Device.Text("productName") == "Cheddar Block");
            Assert.Equal(("8 oz", "041234500035", "Dairy"), (Device.Text("size"), Device.Text("upc"), Device.Text("categories")));
        }

        [Fact]
        public void LocationWithTwoTagListsWalksDivisionTeamTerritoryToItsSurveys()
        {
            TestApp.AtLocationList(_server.Seed);
            // No company known yet, as when the user's first location names none in its first tag list.
            Device.Invoke(() => AppContext.GetAppContext().HierarchySettings.CompanyId = 0);
            // This location has two tag lists, so the division must be chosen first.
            Device.Pick("locationList", Device.Rows("locationList").ToList().FindIndex(r => r.StartsWith("Public Square Provisions |")));

            Device.WaitFor(() => Device.CurrentActivity is ChooseTagsActivity);
            Assert.Equal("Select a Division", Device.Text("selectTag"));
            // Both divisions are offered, in this order.
            Assert.Equal(new[] { "Coastal Division", "East Division" }, TestApp.Names("tagList"));
            Device.Pick("tagList", Device.Rows("tagList").IndexOf("Coastal Division"));

            // That division's tag list has one team and one territory: they are taken without asking.
            Device.WaitFor(() => Device.Rows("surveyList").Count == 2);
            Assert.Equal(new[] { "Product Checks", "Store Conditions" }, TestApp.Names("surveyList"));
            // The walk's choices are read back from the session's hierarchy settings.
            var hierarchy = AppContext.GetAppContext().HierarchySettings;
            Assert.Equal(("Harbor Team", "New England"), (hierarchy.TeamName, hierarchy.TerritoryName));
            // Its first tag list has no COMPANY tag: the walk takes the company from the second,
            // and the location's own company id (first list only) is 0.
            Assert.Equal("Bluefield Provisions", hierarchy.CompanyName);
            Assert.Equal(0, AppContext.GetAppContext().UserLocation.GetCompanyId());
        }

        /// <summary>Signs in, picks the location and opens its account from the survey list.</summary>
        private void AtAccount(string location)
        {
            // Signs in and waits for the location list.
            TestApp.AtLocationList(_server.Seed);
            Device.Pick("locationList", Device.Rows("locationList").ToList().FindIndex(r => r.StartsWith(location + " |")));
            // The survey list of that location is showing.
            Device.WaitFor(() => Device.Text("locationName") == location);
            Device.Tap("locationAccount");
            Device.WaitFor(() => Device.CurrentActivity is LocationAccountActivity);
        }

        /// <summary>Goes back to the screen the next sign-in starts from.</summary>
        public void Dispose()
        {
            // At most eight Back presses, each followed by WaitIdle, stopping at the location
            // screen or the login screen.
            for (var i = 0; i < 8 && !(Device.CurrentActivity is SlideoutNavigationActivity || Device.CurrentActivity is LoginActivity); i++)
            {
                Device.Back();
                Device.WaitIdle();
            }
        }
    }
}
