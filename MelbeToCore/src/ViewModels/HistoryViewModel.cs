/*
 * Builds and maintains a history list of the survey packets held in the user session. Init
 * rebuilds HistoryViewItems from CurrentAnswerList, newest start first, and then publishes a
 * start-background message. The messenger subscriptions made in the constructor update a row's
 * status when an upload fails or finishes, swapping the row at its index. Commands act on rows by
 * index: resend republishes one packet, sync resends error, waiting and syncing rows, delete drops
 * a packet from the session, and incomplete reopens the question flow. Status text comes from
 * SetUploadStatus, and the index getters map it back for views.
 */
using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MelbeTo.Core.Helpers;
using System.Linq;
using System.Collections.Generic;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Common;
using System.Collections.ObjectModel;
using MvvmCross.Plugins.Email;
using MvvmCross.Platform;
using MelbeTo.Common.Entities;
using Newtonsoft.Json;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
	public class HistoryViewModel : BaseViewModel
    {
		readonly IUserSurveyRepository _userSurveyRepository;
        /// <summary>
        /// The subscription tokens are held as fields because the messenger drops a subscription
        /// once its token is collected; Dispose releases both.
        /// </summary>
        MvxSubscriptionToken _surveyFailedToLoad;
        MvxSubscriptionToken _surveyCompletedToLoad;

		ObservableCollection<HistoryVO> _historyViewList;
        private MvxCommand<int> _chooseResendCommand;
        private MvxCommand<int> _chooseEmailCommand;
        private MvxCommand _showBackCommand;
        private MvxCommand _showLocationListCommand;
        private MvxCommand _syncCommand;
        private MvxCommand<int> _deleteCommand;
        private MvxCommand<int> _incompleteCommand;
        /// <summary>
        /// Starts true so Sync runs once; Sync sets it false and nothing in this class sets it
        /// back.
        /// </summary>
        bool _syncVisible = true;

        public HistoryViewModel(IUserSurveyRepository userSurveyRepository)
        {
            MvvmCross.Platform.Platform.MvxTrace.Trace("HistoryViewModel()");
			this._userSurveyRepository = userSurveyRepository;

            var messenger = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
            _surveyFailedToLoad = messenger.Subscribe<UploadFailedMessage>(SurveyFailedToLoadHandler);
            _surveyCompletedToLoad = messenger.Subscribe<UploadFinishedMessage>(SurveyCompletedToLoadHandler);
        }

        /// <summary>
        /// The new empty collection is replaced by LoadHistoryData, which raises the property
        /// change.
        /// </summary>
        public void Init()
        {
			this._historyViewList = new ObservableCollection<HistoryVO>();
            this.LoadHistoryData();
            this.StartBackgroundUploadProcess();
        }

        public ObservableCollection<HistoryVO> HistoryViewItems
        {
            get
            {
                return _historyViewList;
            }

            set
            {
                _historyViewList = value;
                this.RaisePropertyChanged(() => HistoryViewItems);
            }
        }

        public bool SyncVisible
        {
            get
            {
                return _syncVisible;
            }

            set
            {
                _syncVisible = value;
                this.RaisePropertyChanged(() => SyncVisible);
            }
        }

		public ICommand ChooseResendCommand
        {
            get
            {
				_chooseResendCommand = _chooseResendCommand ?? new MvxCommand<int>(ResendItem);
				return _chooseResendCommand;                
            }
        }

		public ICommand ChooseEmailCommand
        {
            get
            {
				_chooseEmailCommand = _chooseEmailCommand ?? new MvxCommand<int>(EmailSupport);
				return _chooseEmailCommand;                
            }
        }

        public ICommand ChooseBackCommand
        {
            get
            {
                _showBackCommand = _showBackCommand ?? new MvxCommand(ChooseBack);
                return _showBackCommand;
            }
        }

        public ICommand ShowLocationListCommand
        {
            get
            {
                _showLocationListCommand = _showLocationListCommand ?? new MvxCommand(ChooseLocView);
                return _showLocationListCommand;
            }
        }

        public ICommand SyncCommand
        {
            get
            {
                _syncCommand = _syncCommand ?? new MvxCommand(Sync);
                return _syncCommand;
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                _deleteCommand = _deleteCommand ?? new MvxCommand<int>(Delete);
                return _deleteCommand;
            }
        }

        public ICommand IncompleteCommand
        {
            get
            {
                _incompleteCommand = _incompleteCommand ?? new MvxCommand<int>(ChooseIncompleteSurvey);
                return _incompleteCommand;
            }
        }

        /// <summary>
        /// The matching row is removed and reinserted at the same index so the collection raises
        /// remove and add events and the view redraws the new status. An error message gives Error,
        /// any other gives PendingUpload. With no match, FirstOrDefault gives null and
        /// IndexOf(null) gives -1, so no row changes. RaiseAllPropertiesChanged runs in every case.
        /// </summary>
        private void SurveyFailedToLoadHandler(UploadFailedMessage message)
        {
            if (this.HistoryViewItems != null && this.HistoryViewItems.Count > 0)
            {
                HistoryVO item = this.HistoryViewItems.FirstOrDefault(x => x.Id == message.Id);

                int index = this.HistoryViewItems.IndexOf(item);
                if (index >= 0) {
                    this.HistoryViewItems.RemoveAt(index);

                    if (item != null) {
                        if (message.IsError) {
                            this.SetUploadStatus(UploadState.Error, item);
                        } else {
                            this.SetUploadStatus(UploadState.PendingUpload, item);
                        }
                    }
                    this.HistoryViewItems.Insert(index, item);

                }

            }

            this.RaiseAllPropertiesChanged ();
        }

        /// <summary>
        /// Same remove-and-reinsert pattern as the failure handler, setting Uploaded; the index is
        /// found from an item taken from the list, so it is never -1 here.
        /// </summary>
        private void SurveyCompletedToLoadHandler(UploadFinishedMessage message)
        {
            if (this.HistoryViewItems != null && this.HistoryViewItems.Count > 0)
            {
                HistoryVO item = this.HistoryViewItems.FirstOrDefault(x => x.Id == message.Id);

                if (item != null) {
                    int index = this.HistoryViewItems.IndexOf(item);
                    if (index >= 0) {
                        this.HistoryViewItems.RemoveAt(index);
                    }

                    this.SetUploadStatus(UploadState.Uploaded, item);
                    this.HistoryViewItems.Insert(index, item);
                }

            }

            this.RaiseAllPropertiesChanged ();
        }

        private void ChooseLocView()
        {
            this.ChooseLocationView();
        }

        /// <summary>
        /// The index must be within the list. The row and its packet are removed, the question
        /// index and cached questions for the packet's survey and location are cleared, and the
        /// session is saved. LocationId is stored as a string and converted with Convert.ToInt64.
        /// </summary>
        private void Delete(int index)
        {
            if (this.HistoryViewItems != null)
            {
                HistoryVO item = this.HistoryViewItems [index];
                this.HistoryViewItems.RemoveAt(index);

                UserSessionState us = AppContext.GetAppContext().UserSessionState;
                us.CurrentAnswerList.Remove(item.Id);

                us.RemoveCurrentSurveyQuestionIndex(item.SurveyId, Convert.ToInt64(item.SurveyPacketList.LocationId));
                us.RemoveSurveyAndQuestions(item.SurveyId, Convert.ToInt64(item.SurveyPacketList.LocationId));

                AppContext.GetAppContext().SaveUserSession();
            }
        }

        /// <summary>
        /// The inherited location, company, division, team and territory ids are set from the
        /// packet's string fields, each parsed with Convert.ToInt64, before navigating. The
        /// anonymous object's property names stringSurveyId and id are the names navigation passes
        /// on as parameters.
        /// </summary>
        private void ChooseIncompleteSurvey(int index)
        {
            if (this.HistoryViewItems != null) {
                HistoryVO item = this.HistoryViewItems [index];

                this.LocationId = Convert.ToInt64(item.SurveyPacketList.LocationId);
                this.LocationName = item.SurveyPacketList.LocationName;
                this.CompanyId = Convert.ToInt64(item.SurveyPacketList.CompanyId);
                this.DivisionId = Convert.ToInt64(item.SurveyPacketList.DivisionId);
                this.TeamId = Convert.ToInt64(item.SurveyPacketList.TeamId);
                this.TerritoryId = Convert.ToInt64(item.SurveyPacketList.TerritoryId);

                this.ShowViewModel<BaseQuestionViewModel>(
                    new { stringSurveyId = item.SurveyPacketList.SurveyId, id = item.SurveyPacketList.Id });
            }

        }

        private void ChooseBack()
        {
            this.Close(this);
        }

        /// <summary>
        /// Indices are collected first and resent afterwards, because ResendItem removes and
        /// reinserts rows and changing the collection inside the foreach would throw. For rows
        /// COMPLETE, ERROR, WAITING TO SYNC the list is [1, 2]. LoadHistoryData then rebuilds every
        /// row from the status stored in each packet, since ResendItem only changes the row.
        /// </summary>
        private void Sync()
        {
            if (SyncVisible)
            {
                IList<int> items = new List<int>();

                if (HistoryViewItems != null)
                {
                    int index = 0;
                    foreach (HistoryVO row in HistoryViewItems)
                    {
                        if (string.Equals(row.Status, "ERROR") || string.Equals(row.Status, "WAITING TO SYNC") || string.Equals(row.Status, "SYNCING"))
                        {
                            items.Add(index);
                        }
                        index++;
                    }

                    foreach (int i in items)
                    {
                        ResendItem(i);
                    }

                    LoadHistoryData();
					SyncVisible = false;

                }
            }
        }

        /// <summary>
        /// True for ERROR and WAITING TO SYNC; SYNCING, COMPLETE and INCOMPLETE give false.
        /// </summary>
        public bool IsError(int index) {
            HistoryVO item = this.HistoryViewItems [index];

            if (item != null) {
                if (string.Equals(item.Status, "ERROR") || string.Equals(item.Status, "WAITING TO SYNC"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps status text to a code: ERROR 0, WAITING TO SYNC 1, INCOMPLETE 2, and -1 for
        /// SYNCING, COMPLETE or anything else.
        /// </summary>
        public int GetStatus(int index) {
            HistoryVO item = this.HistoryViewItems [index];

            if (string.Equals(item.Status, "ERROR"))
            {
                return 0;
            }
            else if (string.Equals(item.Status, "WAITING TO SYNC"))
            {
                return 1;
            }
            else if (string.Equals(item.Status, "INCOMPLETE"))
            {
                return 2;
            }

            return -1;
        }

        public string GetSurveyName(int index) {
            HistoryVO item = this.HistoryViewItems [index];

            if (item != null) {
                return item.SurveyName;
            }

            return string.Empty;
        }

		public void Dispose()
		{
            this._surveyFailedToLoad.Dispose ();
            this._surveyCompletedToLoad.Dispose ();
		}

        /// <summary>
        /// Publishes StartBackgroundMessage with false as its flag; nothing here waits for a reply.
        /// </summary>
        async void StartBackgroundUploadProcess()
        {
            var messenger = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
            var message = new StartBackgroundMessage(this, false);
            messenger.Publish(message);
        }

		/// <summary>
		/// The row is marked SYNCING and reinserted at the same index so the view redraws it. The
		/// upload message carries the packet's survey id and packet id. Only the row changes; the
		/// packet's stored SurveyUploadStatus is untouched.
		/// </summary>
		private void ResendItem(int index)
		{
			HistoryVO item = this.HistoryViewItems[index];

			this.HistoryViewItems.RemoveAt(index);

			this.SetUploadStatus(UploadState.ProcessingUpload, item);

			if (item != null) {
    			var messenger = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
                var message = new SurveyReadyForUpload(this, item.SurveyPacketList.SurveyId, item.SurveyPacketList.Id);
                messenger.Publish(message); 
            }

			this.HistoryViewItems.Insert(index, item);
            this.RaisePropertyChanged(() => HistoryViewItems);
		}

		/// <summary>
		/// The packet is serialized to JSON. The body is the zip file name, built from survey id,
		/// packet id and the current time as yyyyMMddHHmmss, followed by that JSON. The subject is
		/// the company id plus a failure note, and the final true marks the body as HTML.
		/// </summary>
		private void EmailSupport(int index)
		{
			HistoryVO item = this.HistoryViewItems[index];

			var serializedClass = Newtonsoft.Json.JsonConvert.SerializeObject (item.SurveyPacketList);

			var zipFilename = Constants.SurveyZipFileName (item.SurveyPacketList.SurveyId, item.SurveyPacketList.Id, DateTime.Now.ToString ("yyyyMMddHHmmss"));

            var emailTask = Mvx.Resolve<IMvxComposeEmailTask>();
            emailTask.ComposeEmail("support@surveyhelp.example", string.Empty, item.SurveyPacketList.CompanyId + " - Packet failure", (zipFilename + " - " + serializedClass), true);
		}

        /// <summary>
        /// The backing field is replaced directly and HistoryViewItems is raised once at the end,
        /// so the view sees one change. With no session or no packets the list stays empty but the
        /// change is still raised. Null packets are skipped.
        /// </summary>
        private void LoadHistoryData()
        {
            this._historyViewList = new ObservableCollection<HistoryVO>();

            UserSessionState us = AppContext.GetAppContext().UserSessionState;

            if (us != null && us.CurrentAnswerList != null && us.CurrentAnswerList.Count > 0) {
                
                foreach (SurveyPacketList spl in us.CurrentAnswerList.Values) {

                    HistoryVO item = new HistoryVO ();

                    if (spl != null) {

                        SetUploadStatus (spl.SurveyUploadStatus, item);

                        item.SurveyId = spl.SurveyId;
                        item.Id = spl.Id;
                        item.SurveyName = spl.SurveyName;
                        item.NumberOfQuestionsAnswered = spl.GetNumberOfQuestionsAnswered () + " / " + spl.NumberOfQuestions;
				        item.NumberOfPhotoAttachments = spl.GetPhotoNumberOfAttachments();
				        item.NumberOfVideoAttachments = spl.GetVideoNumberOfAttachments();
				        item.LocationName = spl.LocationName;
                        item.SurveyPacketList = spl;

                        // The start time is cut at the first '.', so a value ending 12:30:05.123
                        // becomes 12:30:05 before Convert.ToDateTime parses it with the current
                        // culture. A '.' at position 0 is not cut.
                        int decimalIndex = spl.SurveyStartDateTime.IndexOf ('.');
                        string cleaned = spl.SurveyStartDateTime;
                        if (decimalIndex > 0) {
                            cleaned = spl.SurveyStartDateTime.Substring (0, decimalIndex);
                        }

                        DateTime dt = Convert.ToDateTime(cleaned);

                        item.SurveyStartDateTime = dt;
                        item.SurveyStartDateTimeString = dt.ToString ();

                        item.DeviceInformation = spl.GetDeviceInformation ();

                        if (this._historyViewList != null) {
                            this._historyViewList.Add (item);
                        }

                    }
                }

                // Rows are ordered by parsed start time, newest first.
                _historyViewList = new ObservableCollection<HistoryVO>(_historyViewList.OrderByDescending (s => s.SurveyStartDateTime));
            }
            this.RaisePropertyChanged(() => HistoryViewItems);
        }


        /// <summary>
        /// ErrorImage is cleared first so only the fall-through sets it. Any state other than
        /// Draft, PendingUpload, ProcessingUpload or Uploaded shows ERROR with the error image.
        /// </summary>
        private void SetUploadStatus(UploadState sus, HistoryVO item)
        {
            item.ErrorImage = string.Empty;

            if (sus == UploadState.Draft) {
                item.Status = "INCOMPLETE";
            } else if (sus == UploadState.PendingUpload) {
                item.Status = "WAITING TO SYNC";
            } else if (sus == UploadState.ProcessingUpload) {
                item.Status = "SYNCING";
            } else if (sus == UploadState.Uploaded) {
                item.Status = "COMPLETE";
            } else {
                item.ErrorImage = "res:history_error";
                item.Status = "ERROR";
            }
        }
    }
}
