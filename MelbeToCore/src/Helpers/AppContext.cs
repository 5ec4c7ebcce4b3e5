/*
 * Holds one shared, in-memory set of state for the signed-in user: stored settings, hierarchy
 * settings, subscription, session state, the chosen location and location lists, coordinates,
 * persisted answers and a temperature read timeout. The instance returned by GetAppContext is
 * built during type initialization, and its constructor pulls every repository from the MvvmCross
 * container, so those registrations must exist first. Refresh then loads the per-user records,
 * creating and storing default hierarchy and session records when none exist. Most other members
 * are plain accessors. The answer helpers search or save the PersistedAnswers list, which callers
 * must assign before calling SetPersistedAnswer or SavePersistedAnswers.
 */
using MelbeTo.Common;
using MelbeTo.Common.Entities;

using System;
using System.Collections.Generic;
using MvvmCross.Platform;
using MelbeTo.Core.Repositories;
using System.Linq;
using Microsoft.AppCenter.Crashes;

namespace MelbeTo.Core.Helpers
{
	public class AppContext
	{
		/// <summary>
		/// The shared instance. Its constructor, and so every container lookup, runs during type
		/// initialization, before GetAppContext can return it.
		/// </summary>
		private static readonly AppContext _appContext = new AppContext();
		private UserSessionState _userSessionState;
		private HierarchySettings _hierarchySettings;
		private Subscription _subscriptionSettings;
		private MelbeTo.Common.Entities.Settings _userSettings;

		private ISubscriptionRepository _subscriptionRepo;
		private IHierarchySettingsRepository _hierarchySettingsRepo;
		private IUserLocationRepository _userLocationRepo;
		private ISettingsRepository _settingsRepo;
		private IEquipmentSensorRepository _equipmentRepo;
		private IPersistedAnswerRepository _persistedAnswerRepo;
		private IMaintenanceNotesRepository _maintenanceNoteRepo;

		/// <summary>
		/// Becomes true only when the constructor finds stored maintenance notes, or when the
		/// MaintenanceNote setter assigns it.
		/// </summary>
		private bool _maintenanceNotes = false;

		private UserLocation _userLocation;
		private IList<UserSurveyDetails> _allSurveys;
		private IList<UserLocation> _locationList;

		private double _lng;
		private double _lat;

		private IList<PersistedAnswer> _persistedAnswers;
		private IDictionary<string, UserProductDetails> _authorizedItemsForLocation;
		private Packet _multiSelectFollowUpPacket;
		public static AppContext GetAppContext()
		{
			return _appContext;
		}
		// Default temperature reading time out to 15 seconds.
		int TemperatureTimeOut = 15;

		/// <summary>
		/// Settings are read before the other repositories are resolved. Maintenance notes are
		/// checked only when settings exist, and the flag turns true only for a non-empty result.
		/// An exception from that note lookup is caught and leaves the flag false, so it does not
		/// stop construction.
		/// </summary>
		public AppContext()
		{

			_settingsRepo = Mvx.Resolve<ISettingsRepository>();
			_userSettings = _settingsRepo.GetSettings();
			_hierarchySettingsRepo = Mvx.Resolve<IHierarchySettingsRepository>();
			_userLocationRepo = Mvx.Resolve<IUserLocationRepository>();
			_persistedAnswerRepo = Mvx.Resolve<IPersistedAnswerRepository>();
			_subscriptionRepo = Mvx.Resolve<ISubscriptionRepository>();
            _equipmentRepo = Mvx.Resolve<IEquipmentSensorRepository>();
            _maintenanceNoteRepo = Mvx.Resolve<IMaintenanceNotesRepository>();

            try
            {
                if (_userSettings != null)
                {
                    var MaintNotes = _maintenanceNoteRepo.GetMaintenanceNotes();
                    if (MaintNotes.Count > 0)
                    {
                        _maintenanceNotes = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

		public MelbeTo.Common.Entities.Settings UserSettings
		{
			get
			{
				// The repository is queried again whenever the cached value is null, so a null
				// result is retried on every read rather than kept.
				if (_userSettings == null)
				{
					_userSettings = _settingsRepo.GetSettings();
				}
				return _userSettings;
			}
			set
			{
				_userSettings = value;
			}
		}

		/// <summary>
		/// Requires GetSettings to return a non-null record, because UserId is read from it at
		/// once. Hierarchy settings, session state and subscription are all looked up by that
		/// UserId. The first two get new records saved when the lookup returns null, while a
		/// missing subscription just leaves Subscription null.
		/// </summary>
		public void Refresh()
		{
			// The call to the Db is failing when creating the app context on mobile and causing the 
			// app not launch.  Since we only need this info when we need it not as 
			// this is being created create it but load it when we are asking for it.
			_userSettings = _settingsRepo.GetSettings();

			if (_hierarchySettingsRepo == null)
			{
				_hierarchySettingsRepo = Mvx.Resolve<IHierarchySettingsRepository>();
			}
			_hierarchySettings = _hierarchySettingsRepo.GetHierarchySettings(_userSettings.UserId);

			if (_hierarchySettings == null)
			{
				// The new hierarchy record holds only the user id and the company id the location
				// repository reports for that user, and it is inserted as soon as it is built.
				_hierarchySettings = new HierarchySettings();
				_hierarchySettings.UserId = _userSettings.UserId;
				_hierarchySettings.CompanyId = _userLocationRepo.GetUserCompanyID(_userSettings.UserId);
				_hierarchySettingsRepo.Insert(_hierarchySettings);

			}

			UserSessionStateManager userSessionStateManager = UserSessionStateManager.Instance;
			_userSessionState = userSessionStateManager.GetUserSessionState(_userSettings.UserId);
			if (_userSessionState == null)
			{
				_userSessionState = new UserSessionState();
				_userSessionState.UserId = _userSettings.UserId;
				userSessionStateManager.SaveUserSessionState(_userSessionState, JsonObjectType.UserSessionState);
			}
			Subscription = _subscriptionRepo.GetSubscription(_userSettings.UserId);
		}

		public HierarchySettings HierarchySettings
		{
			get { return _hierarchySettings; }
			set { _hierarchySettings = value; }
		}
		public Subscription Subscription
		{
			get { return _subscriptionSettings; }
			set { _subscriptionSettings = value; }
		}

		public bool MaintenanceNote
		{
			get { return _maintenanceNotes; }
			set { _maintenanceNotes = value; }
		}
		public UserLocation UserLocation
		{
			get { return _userLocation; }
			set { _userLocation = value; }
		}
		public IList<UserSurveyDetails> AllSurveys
		{
			get { return _allSurveys; }
			set { _allSurveys = value; }
		}
		public IList<UserLocation> LocationList
		{
			get { return _locationList; }
			set { _locationList = value; }
		}

		public double Lng
		{
			get { return _lng; }
			set { _lng = value; }
		}
		public double Lat
		{
			get { return _lat; }
			set { _lat = value; }
		}
		public IList<PersistedAnswer> PersistedAnswers
        {
			get { return _persistedAnswers; }
			set { _persistedAnswers = value; }
		}

		public IDictionary<string, UserProductDetails> AuthorizedItemsForLocation
		{
			get
			{

				return _authorizedItemsForLocation;
			}
			set
			{
				_authorizedItemsForLocation = value;
			}
		}
		public Packet MultiSelectPacket
		{
			get { return _multiSelectFollowUpPacket; }
			set { _multiSelectFollowUpPacket = value; }
		}

		public UserSessionState UserSessionState
		{
			get { return _userSessionState; }
			set { _userSessionState = value; }
		}

		public void SaveUserSession()
		{
			UserSessionStateManager userSessionStateManager = UserSessionStateManager.Instance;
			userSessionStateManager.SaveUserSessionState(_userSessionState, JsonObjectType.UserSessionState);
		}

		public void DeleteUserSession()
		{
			UserSessionStateManager userSessionStateManager = UserSessionStateManager.Instance;
			userSessionStateManager.DeleteUserSessionState(_userSessionState);
		}

		/// <summary>
		/// Returns the first entry matching all four keys, or null when the list is unassigned,
		/// empty or has no match.
		/// </summary>
		public PersistedAnswer GetPersistedAnswer(long locationId, long territoryId, String surveyId, String questionId)
		{
			PersistedAnswer answer = null;
			if (PersistedAnswers != null && PersistedAnswers.Count > 0)
			{
				answer = PersistedAnswers.FirstOrDefault(s => s.LocationId == locationId
																   && s.TerritoryId == territoryId
																   && s.SurveyId == surveyId
																   && s.QuestionId == questionId);
			}
			return answer;
		}

		// This returns a subset of the persisted answers which is only used for the MultiSelectFollowUp scenario.
		public IList<PersistedAnswer> GetPersistedAnswers(long locationId, long territoryId, String surveyId, String questionId)
		{
			// A missing or empty list gives null, but a filled list with no matches gives an empty
			// list, so callers must handle both results.
			IList<PersistedAnswer> answer = null;
			if (PersistedAnswers != null && PersistedAnswers.Count > 0)
			{
				answer = PersistedAnswers.Where(s => s.LocationId == locationId
															   && s.TerritoryId == territoryId
															   && s.SurveyId == surveyId
															   && s.QuestionId == questionId).ToList();
			}
			return answer;
		}

		public Boolean SubscriptionAccess(String sf)
		{
			// True only when a subscription is loaded, its UserId equals the current settings'
			// UserId by ordinal comparison, and Features.Contains(sf) holds. Reading UserSettings
			// here may reload settings from the repository if they were null.
			return Subscription != null && string.Equals(UserSettings.UserId, Subscription.UserId) && Subscription.Features.Contains(sf);
		}

		public void SetPersistedAnswer(PersistedAnswer pa)
		{
			// Removing an entry the list treats as equal keeps the answer from being listed twice.
			// The new answer then goes to the end of the list and is saved at once through the
			// repository.
			if (PersistedAnswers.Contains(pa))
			{
				PersistedAnswers.Remove(pa);
			}

			PersistedAnswers.Add(pa);
			_persistedAnswerRepo.Save(pa);
		}

		public void SavePersistedAnswers()
		{
			// Answers are saved one at a time, so an exception from one save ends the loop before
			// the later answers are written.
			foreach (PersistedAnswer pa in PersistedAnswers)
			{
				_persistedAnswerRepo.Save(pa);
			}
		}

		public int GetTemperatureTimeOut()
		{
			return this.TemperatureTimeOut;
		}
		/// <summary>
		/// No range check is applied, so zero or negative values are stored as given.
		/// </summary>
		public void SetTemperatureTimeOut(int timeOut)
		{
			this.TemperatureTimeOut = timeOut;
		}

		/// <summary>
		/// Both equipment lookups go straight to the repository on every call, and nothing is
		/// cached in this context.
		/// </summary>
		public IList<EquipmentSensor> GetEquipments(long locationId)
		{
			return _equipmentRepo.GetEquipmentSensors(locationId);
		}


		public EquipmentSensor GetEquipment(int sensorId)
		{
			return _equipmentRepo.GetEquipmentSensor(sensorId);
		}
	}

	/// <summary>
	/// Pairs a file name with a selected index. Both are public fields and can change after
	/// construction.
	/// </summary>
	public class PictureParameterObject
	{
		public PictureParameterObject(string fileName, int selectedIndex)
		{
			RandomFileName = fileName;
			CurrentSelectedIndex = selectedIndex;
		}

		public int CurrentSelectedIndex;
		public string RandomFileName;
	}
}
