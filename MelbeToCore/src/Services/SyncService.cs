using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.Services
{
	/// <summary>
	/// Uploads completed surveys (the packet JSON and media of the survey folder, zipped) and the
	/// note and contact queue. Works on worker threads, on request through the messenger and from
	/// the background timer, and reports survey outcomes with UploadFinishedMessage or
	/// UploadFailedMessage.
	/// </summary>
	public class SyncService : ISyncService
	{
		private const int TimerPeriod = 60000;

		private readonly IMvxMessenger _messenger;
		private readonly IMvxFileStore _fileStore;
		private readonly IAccountItemQueueRepository _accountItemQueueRepo;
		private readonly IUserLocationRepository _userLocationRepo;

		// The messenger holds handlers weakly, so the tokens are kept for the service's life.
		private readonly MvxSubscriptionToken _surveyReadyToken;
		private readonly MvxSubscriptionToken _startBackgroundToken;
		private readonly MvxSubscriptionToken _noteToken;
		private readonly MvxSubscriptionToken _contactToken;

		/// <summary>
		/// Packets (by Id) and queue items (by "Q" + ID) being sent right now; a second request for
		/// one of them is dropped.
		/// </summary>
		private readonly HashSet<string> _sending = new HashSet<string>();
		private Timer _timer;
		private int _ticking;

		public SyncService(IMvxMessenger messenger, IMvxFileStore fileStore, IAccountItemQueueRepository accountItemQueueRepo, IUserLocationRepository userLocationRepo)
		{
			MvxTrace.Trace("SyncService()");
			_messenger = messenger;
			_fileStore = fileStore;
			_accountItemQueueRepo = accountItemQueueRepo;
			_userLocationRepo = userLocationRepo;

			_surveyReadyToken = messenger.Subscribe<SurveyReadyForUpload>(SurveyReadyForUploadHandler);
			_startBackgroundToken = messenger.Subscribe<StartBackgroundMessage>(StartBackgroundHandler);
			_noteToken = messenger.Subscribe<NoteUpdatedMessage>(NoteUpdatedHandler);
			_contactToken = messenger.Subscribe<ContactUpdatedMessage>(ContactUpdatedHandler);
		}

		#region Message handlers

		private void SurveyReadyForUploadHandler(SurveyReadyForUpload message)
		{
			Task.Run(() => CreateAndQueueZipForUpload(message.SurveyId, message.Id));
		}

		/// <summary>
		/// RunContinuous starts the timer (first pass at once) unless it runs already; otherwise one
		/// pass is made.
		/// </summary>
		private void StartBackgroundHandler(StartBackgroundMessage message)
		{
			lock (_sending)
			{
				if (message.RunContinuous && _timer == null)
				{
					_timer = new Timer(OnTick, null, 0, TimerPeriod);
					return;
				}
			}
			Task.Run(() => OnTick(null));
		}

		private void NoteUpdatedHandler(NoteUpdatedMessage message)
		{
			Task.Run(() => CreateUpdateNote(message.Note, message.AccountQueueItem));
		}

		private void ContactUpdatedHandler(ContactUpdatedMessage message)
		{
			Task.Run(() => CreateUpdateContact(message.Contact, message.AccountQueueItem));
		}

		#endregion

		#region Surveys

		/// <summary>
		/// Writes the packet file, zips it with the survey's media into the upload folder and sends
		/// the zip. The packet is ProcessingUpload while sending, then Uploaded or Error; the session
		/// is saved at each step. Never throws.
		/// </summary>
		public async Task CreateAndQueueZipForUpload(string surveyId, Guid id)
		{
			var key = id.ToString();
			if (!BeginSending(key))
			{
				return;
			}

			var context = AppContext.GetAppContext();
			string error = null;
			string zipFile = null;
			try
			{
				var timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
				if (!CommonService.CreateUploadPacketFileForSurvey(surveyId, id, timestamp))
				{
					// The packet is unknown or was not waiting; CommonService has set it to Error.
					error = "Survey " + surveyId + " is not waiting to be uploaded";
				}
				else
				{
					context.SaveUserSession();

					var folder = Constants.SurveyFolderName(surveyId, id);
					var packetFile = Constants.SurveyFileName(surveyId, id, timestamp);
					_fileStore.EnsureFolderExists(Constants.UploadDirectoryName);
					zipFile = _fileStore.PathCombine(Constants.UploadDirectoryName, Constants.SurveyZipFileName(surveyId, id, timestamp));
					if (_fileStore.Exists(zipFile))
					{
						_fileStore.DeleteFile(zipFile);
					}

					using (var zip = ZipFile.Open(_fileStore.NativePath(zipFile), ZipArchiveMode.Create))
					{
						foreach (var file in Directory.GetFiles(_fileStore.NativePath(folder)))
						{
							var name = Path.GetFileName(file);
							// Packet files of earlier attempts are dropped; only this one is sent.
							if (name.StartsWith(folder + "-") && name != packetFile)
							{
								File.Delete(file);
								continue;
							}
							zip.CreateEntryFromFile(file, name);
						}
					}

					var url = Constants.MELBETO_UPLOAD_PACKET_URL.Replace("SERVER_URL", Helpers.Settings.ServerSettings);
					var body = BuildMultipartBody(Path.GetFileName(zipFile), File.ReadAllBytes(_fileStore.NativePath(zipFile)));
					await WebRequestHelper.ExecuteWebRequest(url, string.Empty, null, context.UserSettings.UserToken, body).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
				Crashes.TrackError(ex, new Dictionary<string, string> { { "Severity", "Warning" } });
			}

			try
			{
				var spl = context.UserSessionState.GetSurveyPacketList(id);
				if (spl != null)
				{
					spl.SurveyUploadStatus = error == null ? UploadState.Uploaded : UploadState.Error;
				}
				context.SaveUserSession();
				if (zipFile != null && _fileStore.Exists(zipFile))
				{
					_fileStore.DeleteFile(zipFile);
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
			finally
			{
				EndSending(key);
			}

			if (error == null)
			{
				_messenger.Publish(new UploadFinishedMessage(this, surveyId, id));
			}
			else
			{
				_messenger.Publish(new UploadFailedMessage(this, surveyId, id, error));
			}
		}

		/// <summary>
		/// Asks the server for the packet's receipt: its status there, or PendingUpload when the
		/// server does not have it.
		/// </summary>
		public async Task<UploadState> GetUpdatedStatus(SurveyPacketList spl)
		{
			var url = Constants.MELBETO_PACKET_URL.Replace("SERVER_URL", Helpers.Settings.ServerSettings);
			try
			{
				var result = await WebRequestHelper.ExecuteWebRequest(url, "GET", spl.Id.ToString(), null, AppContext.GetAppContext().UserSettings.UserToken).ConfigureAwait(false);
				return JsonConvert.DeserializeObject<SurveyPacketList>(result).SurveyUploadStatus;
			}
			catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
			{
				return UploadState.PendingUpload;
			}
		}

		/// <summary>
		/// One multipart/form-data part named "file" holding the zip.
		/// </summary>
		private static byte[] BuildMultipartBody(string fileName, byte[] zip)
		{
			var head = Encoding.UTF8.GetBytes("--" + WebRequestHelper.Boundary + "\r\n" +
				"Content-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n" +
				"Content-Type: application/zip\r\n\r\n");
			var tail = Encoding.UTF8.GetBytes("\r\n--" + WebRequestHelper.Boundary + "--\r\n");
			return head.Concat(zip).Concat(tail).ToArray();
		}

		#endregion

		#region Background pass

		/// <summary>
		/// One pass over what has not reached the server: packets PendingUpload or Error are sent
		/// again, packets left in ProcessingUpload (not being sent now) take the server's status, and
		/// queue items not Uploaded are sent again. A pass still running makes this one return.
		/// </summary>
		public void OnTick(object args)
		{
			if (Interlocked.Exchange(ref _ticking, 1) == 1)
			{
				return;
			}
			try
			{
				var context = AppContext.GetAppContext();
				if (context.UserSettings == null || context.UserSessionState == null)
				{
					return;
				}

				foreach (var spl in context.UserSessionState.CurrentAnswerList.Values.ToList())
				{
					try
					{
						if (spl.SurveyUploadStatus == UploadState.PendingUpload || spl.SurveyUploadStatus == UploadState.Error)
						{
							CreateAndQueueZipForUpload(spl.SurveyId, spl.Id).Wait();
						}
						else if (spl.SurveyUploadStatus == UploadState.ProcessingUpload && !IsSending(spl.Id.ToString()))
						{
							spl.SurveyUploadStatus = GetUpdatedStatus(spl).Result;
							context.SaveUserSession();
							if (spl.SurveyUploadStatus == UploadState.Uploaded)
							{
								_messenger.Publish(new UploadFinishedMessage(this, spl.SurveyId, spl.Id));
							}
							else
							{
								// Not an error: the row goes back to WAITING TO SYNC and the next pass sends it.
								_messenger.Publish(new UploadFailedMessage(this, spl.SurveyId, spl.Id, string.Empty, false));
							}
						}
					}
					catch (Exception ex)
					{
						Crashes.TrackError(ex);
					}
				}

				foreach (var item in _accountItemQueueRepo.GetPendingAndFailedLocationAccountQueueItems(context.UserSettings.UserId))
				{
					if (item.ItemType == LocationAccountItemType.Note)
					{
						CreateUpdateNote(JsonConvert.DeserializeObject<UserLocationNote>(item.AccountItem), item).Wait();
					}
					else if (item.ItemType == LocationAccountItemType.Contact)
					{
						CreateUpdateContact(JsonConvert.DeserializeObject<UserLocationContact>(item.AccountItem), item).Wait();
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
			finally
			{
				Interlocked.Exchange(ref _ticking, 0);
			}
		}

		#endregion

		#region Notes and contacts

		/// <summary>
		/// Queues the note (a new queue item, or the given one on resend) and sends it to the
		/// server; the NoteId the server gives is written back. Never throws.
		/// </summary>
		public Task CreateUpdateNote(UserLocationNote note, LocationAccountQueueItem noteQueueItem)
		{
			return SendAccountItem(note, noteQueueItem, LocationAccountItemType.Note, "Note", note.LocationId, note.Title,
				n => n.NoteId, (n, id) => n.NoteId = id, l => l.NoteList);
		}

		private Task CreateUpdateContact(UserLocationContact contact, LocationAccountQueueItem contactQueueItem)
		{
			return SendAccountItem(contact, contactQueueItem, LocationAccountItemType.Contact, "Contact", contact.LocationId, contact.FullName,
				c => c.ContactId, (c, id) => c.ContactId = id, l => l.ContactList);
		}

		/// <summary>
		/// The queue item is saved PendingUpload with the entity as JSON, then Uploaded (with the
		/// server's id in the JSON) or Error.
		/// </summary>
		private async Task SendAccountItem<T>(T entity, LocationAccountQueueItem item, LocationAccountItemType type, string route, long locationId, string name,
			Func<T, long> getId, Action<T, long> setId, Func<UserLocation, IList<T>> listOf)
		{
			string key = null;
			try
			{
				var context = AppContext.GetAppContext();
				var sent = JsonConvert.SerializeObject(entity);
				item = item ?? new LocationAccountQueueItem { LocationName = FindLocations(locationId).Select(l => l.Name).FirstOrDefault() };
				item.UploadState = UploadState.PendingUpload;
				item.AccountItem = sent;
				item.LocationId = locationId;
				item.ItemType = type;
				item.UserId = context.UserSettings.UserId;
				item.AccountItemName = name;
				item.CreatedModifiedDateTime = DateTime.Now;
				_accountItemQueueRepo.SaveLocationAccountQueueItem(item);

				if (!BeginSending("Q" + item.ID))
				{
					return;
				}
				key = "Q" + item.ID;

				try
				{
					var url = Constants.MELBETO_LOCATION_URL.Replace("SERVER_URL", Helpers.Settings.ServerSettings);
					var result = await WebRequestHelper.ExecuteWebRequest(url, "POST", route, null, context.UserSettings.UserToken, sent).ConfigureAwait(false);
					var id = getId(JsonConvert.DeserializeObject<T>(result));

					// The copy as sent still has the old id, so it finds the same item in the lists.
					WriteBackId(locationId, JsonConvert.DeserializeObject<T>(sent), id, setId, listOf);
					setId(entity, id);
					item.AccountItem = JsonConvert.SerializeObject(entity);
					item.UploadState = UploadState.Uploaded;
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex, new Dictionary<string, string> { { "Severity", "Warning" } });
					item.UploadState = UploadState.Error;
				}
				_accountItemQueueRepo.SaveLocationAccountQueueItem(item);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
			finally
			{
				if (key != null)
				{
					EndSending(key);
				}
			}
		}

		/// <summary>
		/// Sets the server's id on the item in the location's lists: the current location and the
		/// location list in memory, and the stored location list.
		/// </summary>
		private void WriteBackId<T>(long locationId, T sent, long id, Action<T, long> setId, Func<UserLocation, IList<T>> listOf)
		{
			bool SetIn(UserLocation location)
			{
				var list = location == null ? null : listOf(location);
				var index = list == null ? -1 : list.IndexOf(sent);
				if (index >= 0)
				{
					setId(list[index], id);
				}
				return index >= 0;
			}

			foreach (var location in FindLocations(locationId))
			{
				SetIn(location);
			}

			var userId = AppContext.GetAppContext().UserSettings.UserId;
			var stored = _userLocationRepo.GetUserLocations(userId);
			if (stored != null && SetIn(stored.FirstOrDefault(l => l.LocationId == locationId)))
			{
				_userLocationRepo.SaveUserLocationListData(userId, stored, JsonObjectType.UserLocationList);
			}
		}

		/// <summary>
		/// The in-memory locations with this id: the current one and those in the location list.
		/// </summary>
		private static IEnumerable<UserLocation> FindLocations(long locationId)
		{
			var context = AppContext.GetAppContext();
			var locations = new List<UserLocation> { context.UserLocation };
			if (context.LocationList != null)
			{
				locations.AddRange(context.LocationList);
			}
			return locations.Where(l => l != null && l.LocationId == locationId);
		}

		#endregion

		private bool BeginSending(string key)
		{
			lock (_sending)
			{
				return _sending.Add(key);
			}
		}

		private bool IsSending(string key)
		{
			lock (_sending)
			{
				return _sending.Contains(key);
			}
		}

		private void EndSending(string key)
		{
			lock (_sending)
			{
				_sending.Remove(key);
			}
		}
	}
}
