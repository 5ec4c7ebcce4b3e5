/*
 * Checks the app's local repositories and session state against small data sets saved within each
 * test. Each test calls TestApp.EnsureStarted, resolves a repository from the MvvmCross container,
 * saves rows under ids used only by that test, then reads them back through the query under test.
 * The rules checked cover which upload states count as not yet sent and that a save replaces an
 * earlier one with the same key. They also cover that returned lists are not shared between calls,
 * how surveys are filtered by hierarchy, location and dates, and which old session runs are
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core;
using MvvmCross.Platform;
using Newtonsoft.Json.Linq;
using Xunit;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Tests
{
    public class AccountItemQueueRepositoryTests
    {
        [Fact]
        public void PendingAndFailedAreTheUsersItemsNotUploaded()
        {
            TestApp.EnsureStarted();
            var repo = Mvx.Resolve<IAccountItemQueueRepository>();
            foreach (var state in new[] { UploadState.PendingUpload, UploadState.Error, UploadState.Uploaded, UploadState.ProcessingUpload })
                repo.SaveLocationAccountQueueItem(new LocationAccountQueueItem { UserId = "queue-1", LocationId = 5, UploadState = state });
            // A failed row under another user id: its state alone would match, so only the user
            // filter keeps it out.
            repo.SaveLocationAccountQueueItem(new LocationAccountQueueItem { UserId = "queue-2", LocationId = 5, UploadState = UploadState.Error });

            var items = repo.GetPendingAndFailedLocationAccountQueueItems("queue-1");

            // Uploaded is the only state left out; ProcessingUpload counts as not uploaded. The
            // expected array is in the enum's numeric order because the actual states are sorted
            // by value.
            Assert.Equal(new[] { UploadState.PendingUpload, UploadState.ProcessingUpload, UploadState.Error },
                items.Select(i => i.UploadState).OrderBy(s => s));
        }
    }

    public class PersistedAnswerRepositoryTests
    {
        [Fact]
        public void SaveReplacesTheAnswerOfTheSameQuestionAndLookupIsBySurvey()
        {
            TestApp.EnsureStarted();
            var repo = Mvx.Resolve<IPersistedAnswerRepository>();
            repo.Save(Answer("pa-1", "q1", "first"));
            // Same survey and question as the save above, so this save must replace that answer
            // rather than add a second one.
            repo.Save(Answer("pa-1", "q1", "second"));
            repo.Save(Answer("pa-1", "q2", "other question"));
            // Same question under another survey id, which the lookup by survey must not return.
            repo.Save(Answer("pa-2", "q1", "other survey"));

            var answers = repo.PersistedAnswersBySurveyId(7, 8, "pa-1");

            // Single requires exactly one packet per answer, so the text shown is the surviving
            // one: q1 keeps "second", not "first".
            Assert.Equal(new[] { "q1:second", "q2:other question" },
                answers.Select(a => a.QuestionId + ":" + a.Answer.Single().FeedbackText).OrderBy(s => s));
        }

        /// <summary>
        /// Builds an answer at location 7 and territory 8, the pair the lookup passes. Answer is
        /// added to without being created, so a new PersistedAnswer must already hold that
        /// collection.
        /// </summary>
        private static PersistedAnswer Answer(string surveyId, string questionId, string text)
        {
            var answer = new PersistedAnswer { LocationId = 7, TerritoryId = 8, SurveyId = surveyId, QuestionId = questionId };
            answer.Answer.Add(new Packet { FeedbackText = text });
            return answer;
        }
    }

    public class SubscriptionRepositoryTests
    {
        [Fact]
        public void SubscriptionIsKeptPerUserAndNullWhenNone()
        {
            TestApp.EnsureStarted();
            var repo = Mvx.Resolve<ISubscriptionRepository>();
            repo.SaveSubscription("sub-1", new Subscription { UserId = "sub-1", Features = new List<string> { SubscriptionFeature.CRM } }, JsonObjectType.Subscription);

            Assert.Equal(new[] { SubscriptionFeature.CRM }, repo.GetSubscription("sub-1").Features);
            // No subscription was saved for sub-2, so the lookup must give null rather than an
            // empty subscription.
            Assert.Null(repo.GetSubscription("sub-2"));
        }
    }

    public class UserContactTypeRepositoryTests
    {
        [Fact]
        public void ListDoesNotKeepThePlaceholderAnEarlierCallerInserted()
        {
            TestApp.EnsureStarted();
            var repo = Mvx.Resolve<IUserContactTypeRepository>();
            repo.SaveUserContactTypeListData("ct-1", new List<ContactType> { new ContactType { ContactTypeId = 3, Name = "Buyer" } }, JsonObjectType.UserContactTypeList);
            // Changes the returned list in place; the next call must not show this entry, so each
            // call has to return a list not shared with earlier callers.
            repo.GetUserContactTypes("ct-1").Insert(0, new ContactType { ContactTypeId = -1, Name = "SELECT CONTACT TYPE" });

            Assert.Equal(new long[] { 3 }, repo.GetUserContactTypes("ct-1").Select(t => t.ContactTypeId));
        }
    }

    public class UserEventTypeRepositoryTests
    {
        [Fact]
        public void ListDoesNotKeepThePlaceholderAnEarlierCallerInserted()
        {
            TestApp.EnsureStarted();
            var repo = Mvx.Resolve<IUserEventTypeRepository>();
            // Nothing was saved for et-1, so the list starts empty and a fresh call after the
            // insert must still be empty.
            repo.GetUserEventTypes("et-1").Insert(0, new EventType { EventTypeId = -1, Name = "SELECT AN EVENT" });

            Assert.Empty(repo.GetUserEventTypes("et-1"));
        }
    }

    public class UserSurveyRepositoryTests
    {
        /// <summary>
        /// The user's place in the hierarchy; each tag type is compared with the id at its own
        /// level, and location entries with these ids as well.
        /// </summary>
        private static readonly HierarchySettings Hierarchy = new HierarchySettings { CompanyId = 10, DivisionId = 20, TeamId = 30, TerritoryId = 40, LocationId = 50 };

        [Fact]
        public void SurveyTaggedAtAHierarchyLevelWithThatLevelsIdIsShown()
        {
            // Surveys 1 to 4 carry the matching id at their own level. Survey 5 is tagged TEAM
            // with 10, which is the company id, not the team id 30, and survey 6 names another
            // company. Both are hidden, because a tag matches by level and id together.
            var shown = Filter("us-tags",
                Survey(1, "COMPANY", 10), Survey(2, "DIVISION", 20), Survey(3, "TEAM", 30), Survey(4, "TERRITORY", 40),
                Survey(5, "TEAM", 10), Survey(6, "COMPANY", 99));

            Assert.Equal(new long[] { 1, 2, 3, 4 }, shown);
        }

        [Fact]
        public void SurveyForALocationIsShownOnlyWhenLocationTerritoryTeamAndDivisionAllMatch()
        {
            // Survey 1 matches all four ids. Surveys 2 to 5 each differ in exactly one of
            // location, territory, team or division, and each must be hidden.
            var shown = Filter("us-location",
                Survey(1, location: new UserSurveyHasLocation { LocationId = 50, TerritoryTagId = 40, TeamTagId = 30, DivisionTagId = 20 }),
                Survey(2, location: new UserSurveyHasLocation { LocationId = 50, TerritoryTagId = 41, TeamTagId = 30, DivisionTagId = 20 }),
                Survey(3, location: new UserSurveyHasLocation { LocationId = 51, TerritoryTagId = 40, TeamTagId = 30, DivisionTagId = 20 }),
                Survey(4, location: new UserSurveyHasLocation { LocationId = 50, TerritoryTagId = 40, TeamTagId = 31, DivisionTagId = 20 }),
                Survey(5, location: new UserSurveyHasLocation { LocationId = 50, TerritoryTagId = 40, TeamTagId = 30, DivisionTagId = 21 }));

            Assert.Equal(new long[] { 1 }, shown);
            // Comparing a location entry with null must give false rather than throw.
            Assert.False(new UserSurveyHasLocation().Equals(null));
        }

        [Fact]
        public void SurveyIsShownOnlyWithinItsDateWindow()
        {
            // Windows in days from now: survey 1 runs from yesterday to tomorrow, survey 2 starts
            // tomorrow, and survey 3 ended yesterday, so only survey 1 holds the present.
            var shown = Filter("us-dates",
                Survey(1, "COMPANY", 10, -1, 1), Survey(2, "COMPANY", 10, 1, 2), Survey(3, "COMPANY", 10, -2, -1));

            Assert.Equal(new long[] { 1 }, shown);
        }

        /// <summary>
        /// Saves the surveys for the given user and returns the ids GetSurveys keeps for the fixed
        /// hierarchy, in the order it returns them, since the assertions compare order too.
        /// </summary>
        private static IList<long> Filter(string userId, params UserSurveyDetails[] surveys)
        {
            TestApp.EnsureStarted();
            var repo = Mvx.Resolve<IUserSurveyRepository>();
            repo.SaveSurveyListData(userId, surveys, JsonObjectType.UserSurveyList);
            // GetSurveys caches the list in the shared app context; clear it so this user's list is read.
            AppContext.GetAppContext().AllSurveys = null;
            return repo.GetSurveys(userId, Hierarchy).Select(s => s.SurveyId).ToList();
        }

        /// <summary>
        /// Builds a survey with at most one tag and one location entry, where empty lists, not
        /// null, mean none. The default window, from a day ago to a day ahead, keeps the survey in
        /// date unless a test moves it.
        /// </summary>
        private static UserSurveyDetails Survey(long id, string tagType = null, long tagId = 0, int fromDays = -1, int toDays = 1, UserSurveyHasLocation location = null)
        {
            return new UserSurveyDetails
            {
                SurveyId = id,
                FromDate = DateTime.Now.AddDays(fromDays),
                ToDate = DateTime.Now.AddDays(toDays),
                Tags = tagType == null ? new List<UserSurveyHasTag>() : new List<UserSurveyHasTag> { new UserSurveyHasTag { TagType = tagType, TagId = tagId } },
                Locations = location == null ? new List<UserSurveyHasLocation>() : new List<UserSurveyHasLocation> { location }
            };
        }
    }

    public class CompletedSurveyRepositoryTests
    {
        [Fact]
        public void TheLatestCompletionOfASurveyIsKept()
        {
            TestApp.EnsureStarted();
            var repo = Mvx.Resolve<ICompletedSurveyRepository>();
            repo.SaveCompletedSurvey(new CompletedSurvey { SurveyID = 71, LocationId = "cs-1", CompletionDate = DateTime.Today.AddDays(-3) });
            // A later completion of the same survey at the same location; only this one, dated
            // today, may be kept.
            repo.SaveCompletedSurvey(new CompletedSurvey { SurveyID = 71, LocationId = "cs-1", CompletionDate = DateTime.Today });

            var completed = repo.GetCompletedSurveys("cs-1");

            // Single fails if both completions were kept; the entry's Value is the completion
            // record.
            Assert.Equal(DateTime.Today, Assert.Single(completed).Value.CompletionDate);
        }
    }

    public class UserSessionStateTests
    {
        [Fact]
        public void ASurveyStartedAndLeftIsFoundAgainAsPending()
        {
            TestApp.EnsureStarted();
            var session = new UserSessionState { UserId = "session-1" };
            // Two runs of the same survey at the same location: one completed and waiting to
            // upload, and one still a draft.
            var completed = new SurveyPacketList { SurveyId = "81", LocationId = "50", SurveyUploadStatus = UploadState.PendingUpload };
            var started = new SurveyPacketList { SurveyId = "81", LocationId = "50", SurveyUploadStatus = UploadState.Draft };
            session.SetSurveyPacketList(completed.Id, completed);
            session.SetSurveyPacketList(started.Id, started);
            // Saved and read back through the manager, so the check covers what survives storage
            // and not just the object in memory.
            UserSessionStateManager.Instance.SaveUserSessionState(session, JsonObjectType.UserSessionState);

            var reloaded = UserSessionStateManager.Instance.GetUserSessionState("session-1");

            // Of the two runs, the pending lookup must return the draft, not the one already
            // waiting to upload.
            Assert.Equal(started.Id, reloaded.GetPendingSurveyPacketList("81", "50").Id);
        }

        [Fact]
        public void CleanupRemovesOnlyOldRunsThatWereUploaded()
        {
            var session = new UserSessionState { UserId = "session-2" };
            foreach (var state in new[] { UploadState.Draft, UploadState.PendingUpload, UploadState.Uploaded, UploadState.Error })
            {
                // All four runs are 20 days old, so age alone does not decide; only the Uploaded
                // run may be removed.
                var run = new SurveyPacketList { SurveyId = "82", SurveyUploadStatus = state, CreateDateTime = DateTime.Now.AddDays(-20) };
                session.SetSurveyPacketList(run.Id, run);
            }

            session.CleanupHistory();

            // Draft, pending and failed runs stay even when old; the expected order follows the
            // enum's values because the actual states are sorted.
            Assert.Equal(new[] { UploadState.Draft, UploadState.PendingUpload, UploadState.Error },
                session.CurrentAnswerList.Values.Select(r => r.SurveyUploadStatus).OrderBy(s => s));
        }
    }

    public class QuestionTests
    {
        [Fact]
        public void ANullDefaultAnswerFlagLoadsAsFalse()
        {
            // Every string and list property is given a value, so the serialized object is
            // complete and only the flag is unusual.
            var json = JObject.FromObject(new Question
            {
                SurveyId = "", QuestionId = "", QuestionText = "", AdditionalText = "", InstructionText = "", FromDate = "", ToDate = "",
                AnswerTypeName = "", ImageURL = "", AnswerList = new List<QuestionHasAnswer>(), ProductList = new List<QuestionHasProduct>(), ImageList = new List<QuestionHasImage>()
            });
            // Replaces the flag with JSON null; loading must then give false instead of failing.
            json["DefaultAnswerFlag"] = JValue.CreateNull();

            Assert.False(json.ToObject<Question>().DefaultAnswerFlag);
        }
    }
}
