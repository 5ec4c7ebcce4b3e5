/*
 * Finishes a survey run. Init loads the survey name and question list for the current survey and
 * location from the shared user session. The complete command goes back to the survey list, marks
 * the session packet keyed by Id as pending upload, and clears that survey's question state. It
 * then saves answers and the session, records a completed-survey entry, and publishes a
 * ready-for-upload message from a background task. The count and picture getters read the same
 * session packet so a view can summarize it.
 */
using System;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Threading.Tasks;
using System.Windows.Input;
using MelbeTo.Core.Helpers;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
	public class CompleteSurveyViewModel : BaseChildQuestionViewModel
    {
        private MvxCommand _completeSurveyCommand;
        private MvxCommand _showSurveyListCommand;

        public CompleteSurveyViewModel ()
        {
            MvvmCross.Platform.Platform.MvxTrace.Trace ("CompleteSurveyViewModel()");
        }

        /// <summary>
        /// SurveyId and Id are set first because GetSurvey, GetQuestions and every later
        /// CurrentAnswerList lookup key on them; LocationId is only read here, so it must already
        /// hold the location. When GetQuestions returns null, QuestionList keeps its previous
        /// value.
        /// </summary>
        public void Init (string stringSurveyId, Guid id)
        {
            this.SurveyId = stringSurveyId;
            this.Id = id;

            UserSessionState us = AppContext.GetAppContext ().UserSessionState;
            this.SurveyName = us.GetSurvey (stringSurveyId, this.LocationId).SurveyName;

            QuestionAnswersInitData surveyAndQuestions = us.GetQuestions (this.SurveyId, this.LocationId);
            if (surveyAndQuestions != null) {
                QuestionList = surveyAndQuestions.QuestionList;
            }
        }

        public ICommand CompleteSurveyCommand {
            get {
                _completeSurveyCommand = _completeSurveyCommand ?? new MvxCommand(CompleteSurvey);
                return _completeSurveyCommand;
            }
        }

        public ICommand ShowSurveyListCommand {
            get {
                _showSurveyListCommand = _showSurveyListCommand ?? new MvxCommand(ShowSurveyList);
                return _showSurveyListCommand;
            }
        }

        private async void CompleteSurvey()
        {
            // Navigation to the survey list is dispatched to the main thread before the session is
            // changed.
            this.InvokeOnMainThread(() => {
                ShowSurveyList();
            });

            UserSessionState us = AppContext.GetAppContext().UserSessionState;

            SurveyPacketList spaList = us.CurrentAnswerList[Id];
            // Status and completion time are set before SaveUserSession, so the saved session
            // already holds the packet as PendingUpload.
            spaList.SurveyUploadStatus = UploadState.PendingUpload;
            spaList.SurveyCompleteDateTime = DateTime.Now;

            // The question index and cached questions for this survey and location are removed
            // before SaveUserSession, so the saved session no longer holds them.
            us.RemoveCurrentSurveyQuestionIndex(SurveyId, LocationId);
            us.RemoveSurveyAndQuestions(SurveyId, LocationId);

            SaveAllPersistedAnswers();

            AppContext.GetAppContext().SaveUserSession();


            // SurveyId is parsed with Convert.ToInt64, so a non-numeric id throws here after the
            // session has already been saved. CompletionDate keeps only the date, while the
            // packet's SurveyCompleteDateTime keeps the full time.
            CompletedSurvey cs = new CompletedSurvey()
            {
                SurveyID = Convert.ToInt64(this.SurveyId),
                LocationId = this.LocationId.ToString(),
                CompletionDate = DateTime.Today,
                SurveyName = this.SurveyName
            };

            CompletedSurveyManager.Instance.SaveCompletedSurvey(cs);

            // The upload message is published on a thread-pool task, which completes once Publish
            // returns.
            await Task.Run(() => SendPacketForUpload());
        }

        private void SendPacketForUpload()
        {
            var messenger = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
            var message = new SurveyReadyForUpload(this, SurveyId, Id);
            messenger.Publish(message);
        }

        /// <summary>
        /// Returns 0 when the session holds a null packet for Id.
        /// </summary>
        public int GetNumberOfQuestionsAnswered()
        {
            UserSessionState us = AppContext.GetAppContext().UserSessionState;

            SurveyPacketList spaList = us.CurrentAnswerList[Id];

            if (spaList != null) {
                return spaList.GetNumberOfQuestionsAnswered();
            }

            return 0;
        }

        public int GetNumberOfQuestions()
        {
            UserSessionState us = AppContext.GetAppContext().UserSessionState;

            SurveyPacketList spaList = us.CurrentAnswerList[Id];

            if (spaList != null) {
                return spaList.NumberOfQuestions;
            }

            return 0;
        }

        /// <summary>
        /// Delegates to the session, keyed by survey, location and packet id.
        /// </summary>
        public string GetValidatedPictures()
        {
            UserSessionState us = AppContext.GetAppContext().UserSessionState;
            return us.GetValidatedPicturesForSurvey(SurveyId, LocationId, Id);
        }
    }
}
