/*
 * Drives the location list shown after sign-in and checks it against the server's seed data.
 * Typing in the search box must leave only the names that contain the text. Picking a location
 * must show its name and the surveys tied to it, either directly or through its tags. Expected
 * lists are built from the seed and sorted by name, so the screen must list them in that order.
 */
using System.Linq;
using Android;
using Xunit;

namespace MelbeTo.Tests
{
    /// <summary>
    /// Location choice on the stand-in device after sign-in: search, then a picked location's
    /// surveys.
    /// </summary>
    public class LocationChoiceTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public LocationChoiceTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SearchNarrowsTheList()
        {
            var names = TestApp.AtLocationList(_server.Seed);

            Device.Type("searchText", "market");

            var found = names.Where(n => n.ToLower().Contains("market")).OrderBy(n => n).ToList();
            // Wait until the row count matches before comparing the names, so the comparison is
            // not made against a list still being filtered.
            Device.WaitFor(() => Device.Rows("locationList").Count == found.Count);
            Assert.Equal(found, TestApp.Names("locationList"));
        }

        [Fact]
        public void PickedLocationShowsItsSurveys()
        {
            TestApp.AtLocationList(_server.Seed);
            // The location that has a survey of its own besides the ones its tags give it.
            var id = (long)_server.Seed["Surveys"].SelectMany(s => s["Locations"] ?? Enumerable.Empty<Newtonsoft.Json.Linq.JToken>()).First()["LocationId"];
            var location = _server.Seed["Locations"].First(l => (long)l["LocationId"] == id);
            // TagLists is a list of lists; flattening it gives every tag id the location carries,
            // which a survey's Tags are matched against below.
            var tags = location["TagLists"].SelectMany(t => t).Select(t => (long)t).ToList();

            Device.Pick("locationList", Device.Rows("locationList").ToList().FindIndex(r => r.StartsWith((string)location["Name"] + " |")));

            var surveys = _server.Seed["Surveys"]
                .Where(s => (s["Locations"]?.Any(l => (long)l["LocationId"] == id) ?? false) || (s["Tags"]?.Any(t => tags.Contains((long)t)) ?? false))
                .Select(s => (string)s["SurveyName"]).OrderBy(n => n).ToList();
            Device.WaitFor(() => Device.Rows("surveyList").Count == surveys.Count);
            Assert.Equal(surveys, TestApp.Names("surveyList"));
            Assert.Equal((string)location["Name"], Device.Text("locationName"));
        }
    }
}
