/*
 * Fetches the signed-in user's data from the import endpoint on a worker thread, writes each
 * returned list to its repository, saves every survey's questions and downloads their reference
 * images. The request carries the time of the last successful load kept in SyncData. That time is
 * replaced only after every step has succeeded, so after a failed load the next request sends the
 * same earlier time. Success or failure reaches callers only through messenger messages, since
 * GetUserData returns before any work is done.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using MelbeTo.Core.ViewModels;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.Services
{
	/// <summary>
	/// Loads the signed-in user's data from the server in the background, stores every list in its
	/// repository, downloads the questions' reference images, and reports the outcome through the
	/// messenger (UserDataLoadingCompleteMessage or DataFailedToLoadMessage).
	/// </summary>
	public class InitDataService : IInitDataService
	{
		/// <summary>
		/// SyncData name under which the time of the last successful load is kept.
		/// </summary>
		private const string SyncDateName = "InitDataSyncDate";

		private readonly IMvxMessenger _messenger;
		private readonly IMvxFileStore _fileStore;
		private readonly ISettingsRepository _settingsRepository;
		private readonly ISyncDataRepository _syncDataRepository;
		private readonly IUserLocationRepository _userLocationRepository;
		private readonly IUserSurveyRepository _userSurveyRepository;
		private readonly IQuestionRepository _questionRepository;
		private readonly IUserProductRepository _userProductRepository;
		private readonly IUserCategoryRepository _userCategoryRepository;
		private readonly IUserContactTypeRepository _userContactTypeRepository;
		private readonly IUserEventTypeRepository _userEventTypeRepository;
		private readonly ISubscriptionRepository _subscriptionRepository;
		private readonly IMaintenanceNotesRepository _maintenanceNotesRepository;
		private readonly IEquipmentSensorRepository _equipmentSensorRepository;

		public InitDataService(IMvxMessenger messenger, IMvxFileStore fileStore, ISettingsRepository settingsRepository, ISyncDataRepository syncDataRepository,
			IUserLocationRepository userLocationRepository, IUserSurveyRepository userSurveyRepository, IQuestionRepository questionRepository,
			IUserProductRepository userProductRepository, IUserCategoryRepository userCategoryRepository, IUserContactTypeRepository userContactTypeRepository,
			IUserEventTypeRepository userEventTypeRepository, ISubscriptionRepository subscriptionRepository, IMaintenanceNotesRepository maintenanceNotesRepository,
			IEquipmentSensorRepository equipmentSensorRepository)
		{
			MvxTrace.Trace("InitDataService()");
			_messenger = messenger;
			_fileStore = fileStore;
			_settingsRepository = settingsRepository;
			_syncDataRepository = syncDataRepository;
			_userLocationRepository = userLocationRepository;
			_userSurveyRepository = userSurveyRepository;
			_questionRepository = questionRepository;
			_userProductRepository = userProductRepository;
			_userCategoryRepository = userCategoryRepository;
			_userContactTypeRepository = userContactTypeRepository;
			_userEventTypeRepository = userEventTypeRepository;
			_subscriptionRepository = subscriptionRepository;
			_maintenanceNotesRepository = maintenanceNotesRepository;
			_equipmentSensorRepository = equipmentSensorRepository;
		}

		/// <summary>
		/// Returns at once; the load runs on a worker thread and ends with a message.
		/// </summary>
		public void GetUserData(string userName, string userToken, BaseViewModel viewModel)
		{
			// The task is not awaited; LoadUserData catches its own exceptions and turns them into
			// messages.
			Task.Run(() => LoadUserData(userName, userToken));
		}

		private async Task LoadUserData(string userName, string userToken)
		{
			try
			{
				// The user id comes from the stored settings, not from the arguments, and must be
				// numeric: otherwise Convert.ToInt32 below throws and the load ends in the general
				// catch.
				var userId = _settingsRepository.GetSettings().UserId;
				var lastSync = _syncDataRepository.GetSyncDataByUserId(userId, SyncDateName);
				// On the first load there is no SyncData row yet, so an empty SynedDate is sent.
				var postData = new InitPostData
				{
					Id = Convert.ToInt32(userId),
					SynedDate = lastSync == null ? string.Empty : lastSync.Value,
					DBCorruption = "false"
				};

				// The URL constant holds a SERVER_URL placeholder that is replaced by the
				// configured server.
				var requestUrl = Constants.MELBETO_IMPORTDATA_URL.Replace("SERVER_URL", Helpers.Settings.ServerSettings);
				// ConfigureAwait(false) keeps the rest of the method on the thread pool, so the
				// repository writes and downloads below stay off the UI thread.
				var result = await WebRequestHelper.ExecuteWebRequest(requestUrl, "POST", string.Empty, null, userToken, JsonConvert.SerializeObject(postData)).ConfigureAwait(false);
				var data = JsonConvert.DeserializeObject<UserTaggingInitData>(result);

				// Location, survey, product, category, contact type, event type and subscription
				// data are stored under the user id; maintenance notes and equipment sensors are
				// stored without it.
				_userLocationRepository.SaveUserLocationListData(userId, data.LocationList, JsonObjectType.UserLocationList);
				_userSurveyRepository.SaveSurveyListData(userId, data.SurveyList, JsonObjectType.UserSurveyList);
				_userProductRepository.SaveProductListData(userId, data.ProductList, JsonObjectType.UserProductList);
				_userCategoryRepository.SaveCategoryListData(userId, data.CategoryList, JsonObjectType.UserCategoryList);
				_userContactTypeRepository.SaveUserContactTypeListData(userId, data.ContactTypeList, JsonObjectType.UserContactTypeList);
				_userEventTypeRepository.SaveUserEventTypeListData(userId, data.EventTypeList, JsonObjectType.UserEventTypeList);
				_subscriptionRepository.SaveSubscription(userId, data.Subscription, JsonObjectType.Subscription);
				_maintenanceNotesRepository.SaveMaintenanceNotesData(data.MaintenanceNotes, JsonObjectType.MaintenanceNotes);
				_equipmentSensorRepository.SaveEquipmentSensors(data.EquipmentSensors, JsonObjectType.EquipmentSensor);

				// One client serves every image download of this load and is disposed once all
				// surveys are done; TryAddWithoutValidation sends the token as the Authorization
				// value without checking its format.
				using (var client = new HttpClient())
				{
					client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", userToken);
					foreach (var survey in data.SurveyList)
					{
						// The survey id is stored as text because QuestionRepository keys its rows
						// by that string.
						_questionRepository.SaveQuestions(new QuestionAnswersInitData
						{
							SurveyId = survey.SurveyId.ToString(),
							SyncTopDate = survey.ToDate.ToString(),
							QuestionList = survey.Questions
						}, JsonObjectType.QuestionAnswersInitData);

						foreach (var question in survey.Questions)
						{
							// Images are fetched one at a time. A failed download ends the whole
							// load before the sync time is written, and because HttpClient raises
							// HttpRequestException rather than WebException, it lands in the
							// general catch.
							await DownloadReferenceImages(question, client).ConfigureAwait(false);
						}
					}
				}

				// The flag is true when the server sent at least one maintenance note.
				AppContext.GetAppContext().MaintenanceNote = data.MaintenanceNotes.Count > 0;
				// Without a timer value from the server, the previous timeout is kept.
				if (data.TemperatureTimer.HasValue)
				{
					AppContext.GetAppContext().SetTemperatureTimeOut(data.TemperatureTimer.Value);
				}

				// Deleting before inserting leaves a single row for this user and name; the new
				// time is stored in UTC.
				_syncDataRepository.Delete(userId, SyncDateName);
				_syncDataRepository.Insert(new SyncData
				{
					UserId = userId,
					UserName = userName,
					Name = SyncDateName,
					Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
					DateCreated = DateTime.Now,
					DateUpdated = DateTime.Now
				});

				_messenger.Publish(new UserDataLoadingCompleteMessage(this));
			}
			catch (WebException we)
			{
				// Network failures give the user a message they can act on and are not sent to
				// crash reporting.
				MvxTrace.Trace(we.Message);
				_messenger.Publish(new DataFailedToLoadMessage(this, "Unable to retrieve data at this time.  Please try again when you have a better connection"));
			}
			catch (Exception ex)
			{
				// Any other failure, such as unreadable JSON, a non-numeric user id or a failed
				// image download, goes to crash reporting and is published with an empty message.
				MvxTrace.Trace(ex.Message);
				Crashes.TrackError(ex, new Dictionary<string, string> { { "Sevirity", "Error" } });
				_messenger.Publish(new DataFailedToLoadMessage(this, string.Empty));
			}
		}

		/// <summary>
		/// Stores each image under the question's reference image folder by the part of its name
		/// after the last '/', which is where the question screens look for it.
		/// </summary>
		private async Task DownloadReferenceImages(Question question, HttpClient client)
		{
			// Each survey and question pair has its own folder.
			var folder = Constants.ReferenceImagesFolderName(question.SurveyId, question.QuestionId);
			foreach (var image in question.ImageList)
			{
				// Images flagged for deletion are skipped; a file already saved for one of them is
				// left in place.
				if (image.DeleteFlag)
				{
					continue;
				}
				// The folder is created only when there is an image to write.
				_fileStore.EnsureFolderExists(folder);
				// Only the part after the last '/' is kept: "img/a/photo.jpg" gives "photo.jpg". A
				// name with no '/' has LastIndexOf -1, so the substring starts at 0 and keeps the
				// whole name.
				var fileName = image.ImageName.Substring(image.ImageName.LastIndexOf("/") + 1);
				var bytes = await client.GetByteArrayAsync(image.ImageFullPath).ConfigureAwait(false);
				// WriteAllBytes replaces a file of the same name, so a reload refreshes images in
				// place.
				System.IO.File.WriteAllBytes(_fileStore.NativePath(_fileStore.PathCombine(folder, fileName)), bytes);
			}
		}
	}
}
