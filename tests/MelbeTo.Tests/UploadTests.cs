using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelbeTo.Common.Entities;
using MelbeTo.Core;
using MelbeTo.Core.ViewModels;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;
using Settings = MelbeTo.Core.Helpers.Settings;

namespace MelbeTo.Tests
{
    /// <summary>
    /// Upload jobs (completed surveys, notes, contacts) against the mobile API stand-in, through
    /// the app's own view models. "Server down" is the Server preference pointing at a closed port.
    /// </summary>
    public class UploadTests : IClassFixture<ServerFixture>
    {
        static readonly RecordingPresenter Presenter = new RecordingPresenter();
        private readonly ServerFixture _server;

        public UploadTests(ServerFixture server)
        {
            _server = server;
            Mvx.RegisterSingleton<IMvxViewPresenter>(Presenter);
        }

        [Fact]
        public async Task CompletedSurveyReachesTheServerAndHistoryShowsComplete()
        {
            var id = Complete(await AnsweredSurvey("Entrance swept and lit"));

            var history = Open<HistoryViewModel>();
            await Until(() => Status(history, id) == "COMPLETE");
            Assert.Contains("Entrance swept and lit", ServerFile("packets", id + ".json"));
        }

        [Fact]
        public async Task FailedSurveyUploadShowsErrorAndResendCompletesIt()
        {
            var survey = await AnsweredSurvey("Door sign missing");
            HistoryViewModel history;
            ServerDown();
            try
            {
                Complete(survey);
                history = Open<HistoryViewModel>();
                await Until(() => Status(history, survey.Id) == "ERROR");
            }
            finally
            {
                ServerUp();
            }

            history.ChooseResendCommand.Execute(history.HistoryViewItems.IndexOf(history.HistoryViewItems.First(r => r.Id == survey.Id)));
            await Until(() => Status(history, survey.Id) == "COMPLETE");
            Assert.Contains("Door sign missing", ServerFile("packets", survey.Id + ".json"));
        }

        [Fact]
        public async Task SavedNoteAndContactReachTheServerAndLeaveTheQueueEmpty()
        {
            await AtLocation();
            var note = SaveNote("Planogram reset booked");
            var contact = Open<LocationContactViewModel>(new { contactId = -1, index = -1 });
            contact.Contact.FirstName = "Dana";
            contact.ContactType = contact.ContactTypeList[1];
            contact.DoneCommand.Execute(null);

            await Until(() => note.NoteId > 0 && contact.Contact.ContactId > 0 && Queue().Count == 0);
            Assert.Contains("Planogram reset booked", ServerFile("notes.json"));
            Assert.Contains("Dana", ServerFile("contacts.json"));
            Assert.Empty(Open<AccountHistoryViewModel>().HistoryViewItems);
        }

        [Fact]
        public async Task FailedNoteIsListedInTheQueueAndResendUploadsIt()
        {
            await AtLocation();
            ServerDown();
            try
            {
                SaveNote("Cooler door hinge broken");
                await Until(() => Queue().Any(i => i.UploadState == UploadState.Error));
            }
            finally
            {
                ServerUp();
            }

            var uploads = Open<AccountHistoryViewModel>();
            var row = Assert.Single(uploads.HistoryViewItems);
            Assert.Equal(("Cooler door hinge broken", "ERROR"), (row.AccountItemName, row.Status));
            uploads.ChooseResendCommand.Execute(0);
            await Until(() => Queue().Count == 0);
            Assert.Contains("Cooler door hinge broken", ServerFile("notes.json"));
        }

        /// <summary>Signs in as the first seed user and picks the first seed location.</summary>
        private async Task AtLocation()
        {
            var user = _server.Seed["Users"][0];
            SignIn((string)user["UserName"], (string)user["Password"]);
            new MvxViewModelLoader().LoadViewModel(await Presenter.WaitFor(typeof(InitialSetupViewModel)));
            await Presenter.WaitFor(typeof(SlideoutNavigationViewModel));

            var locations = Open<ChooseLocationViewModel>();
            await Until(() => locations.Items != null);
            locations.ChooseLocationCommand.Execute(locations.Items.First(l => l.LocationId == (long)_server.Seed["Locations"][0]["LocationId"]));
        }

        /// <summary>Starts the first seed survey and answers its first (text) question.</summary>
        private async Task<BaseQuestionViewModel> AnsweredSurvey(string answer)
        {
            await AtLocation();
            var surveys = Open<SurveyListViewModel>();
            surveys.ChooseSurveyCommand.Execute(surveys.SurveyVOList.First(s => s.SurveyId == (string)_server.Seed["Surveys"][0]["SurveyId"]));
            var survey = (BaseQuestionViewModel)new MvxViewModelLoader().LoadViewModel(await Presenter.WaitFor(typeof(BaseQuestionViewModel)));
            var question = (GeneralQuestionViewModel)survey.ViewModels[0];
            question.Answer = answer;
            question.SaveData();
            return survey;
        }

        private static Guid Complete(BaseQuestionViewModel survey)
        {
            ((CompleteSurveyViewModel)survey.ViewModels.Last()).CompleteSurveyCommand.Execute(null);
            return survey.Id;
        }

        private static UserLocationNote SaveNote(string title)
        {
            var editor = Open<LocationNoteViewModel>(new { noteId = -1, index = -1 });
            editor.Note.Title = title;
            editor.Note.Description = "Seen on the visit";
            editor.EventType = editor.EventTypeList[1];
            editor.DoneCommand.Execute(null);
            return editor.Note;
        }

        private static T Open<T>(object values = null) where T : IMvxViewModel
        {
            var request = new MvxViewModelRequest(typeof(T), values == null ? null : MvxBundle.FromObject(values), null, null);
            return (T)new MvxViewModelLoader().LoadViewModel(request);
        }

        private static string Status(HistoryViewModel history, Guid id)
        {
            return history.HistoryViewItems.FirstOrDefault(r => r.Id == id)?.Status;
        }

        private static IList<LocationAccountQueueItem> Queue()
        {
            return Mvx.Resolve<IAccountItemQueueRepository>().GetPendingAndFailedLocationAccountQueueItems(Core.Helpers.AppContext.GetAppContext().UserSettings.UserId);
        }

        private string ServerFile(params string[] path)
        {
            return File.ReadAllText(Path.Combine(new[] { _server.DataDir }.Concat(path).ToArray()));
        }

        private static void ServerDown()
        {
            Settings.ServerSettings = "127.0.0.1:" + ServerFixture.FreePort();
        }

        private void ServerUp()
        {
            Settings.ServerSettings = "127.0.0.1:" + _server.Port;
        }

        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 300 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition());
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
