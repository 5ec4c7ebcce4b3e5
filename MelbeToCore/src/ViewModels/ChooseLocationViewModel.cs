/*
 * Lets the user pick a work location from the list held in AppContext, either by filtering it with
 * a search term or from a short list of nearby locations found from one coarse GPS fix. Setup
 * subscribes to LocationLoadedMessage and starts a background load when no list is cached. The
 * message handler stores the list, clears IsBusy, restarts the location watcher and then
 * unsubscribes. Each fix stores its coordinates in AppContext, rebuilds the nearby list and stops
 * the watcher. Choosing a location copies its id, name and tags into the base view model, then
 * opens division tag selection, opens the survey list or shows a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;

using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;

using Acr.DeviceInfo;

using System.Windows.Input;

using MelbeTo.Core.Helpers;
using MelbeTo.Core.Services;
using MelbeTo.Common;
using MelbeTo.Common.Entities;

using MvvmCross.Plugins.Location;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class ChooseLocationViewModel : BaseViewModel
    {
        private IUserLocationRepository _userLocationRepository;
        private IUserProductRepository _userProductRepository;
        private ILocationService _locationService;
        private IHierarchySettingsRepository _hierarchySettingsRepository;

        /// <summary>
        /// Kept in a field because the MvvmCross messenger's default subscription lasts only while
        /// its token is referenced; Dispose releases it to unsubscribe.
        /// </summary>
        private MvxSubscriptionToken _locationLoaded;

        /// <summary>
        /// The constructor only resolves dependencies from the Mvx container; loading and GPS start
        /// in Init.
        /// </summary>
        public ChooseLocationViewModel()
        {
            MvxTrace.Trace("ChooseLocationViewModel()");
            _hierarchySettingsRepository = Mvx.Resolve<IHierarchySettingsRepository>();
            _userLocationRepository = Mvx.Resolve<IUserLocationRepository>();
            _userProductRepository = Mvx.Resolve<IUserProductRepository>();
            _locationService = Mvx.Resolve<ILocationService>();
            _watcher = Mvx.Resolve<IMvxLocationWatcher>();
        }

        /// <summary>
        /// The bundle's values are not read. Setup always goes through Init, which is private so
        /// that the loader does not run it a second time.
        /// </summary>
        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
            Init();
        }

        /// <summary>
        /// Used by Init and LocationLoaded, both with OnLocation and OnError; OnLocation stops it
        /// after a fix, so each start handles one position.
        /// </summary>
        protected IMvxLocationWatcher _watcher;

        /// <summary>
        /// Subscribes before loading, so a LocationLoadedMessage published while the load runs is
        /// not missed.
        /// </summary>
        private async void Init()
        {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            _locationLoaded = messenger.Subscribe<LocationLoadedMessage>(LocationLoaded);

            // Items reads AppContext.LocationList, so a list already held there is reused and no
            // load starts.
            if (Items == null)
            {

                // In this class only LocationLoaded clears IsBusy, so the watcher start further
                // down runs here only if the list was cached or its message arrived before the
                // await finished.
                IsBusy = true;
                try
                {
                    // The load runs on a thread-pool thread and its result is not used here; the
                    // list reaches this view model through Items or LocationLoadedMessage.
                    await Task.Run(() => _userLocationRepository.LoadUserLocations(AppContext.GetAppContext().UserSettings.UserId));
                }
                catch (Exception ex)
                {
                    Mvx.Trace("Exception getting locations: " + ex.Message);
                    // After navigating to setup, Init still continues below with whatever Items
                    // holds, which may be null.
                    ShowViewModel<InitialSetupViewModel>(new { login = false, background = false });
                }
            }

            Results = Items;

            if (AppContext.GetAppContext().HierarchySettings == null)
            {
                // Cached in AppContext so they are fetched only when absent; ChooseLocation later
                // passes them to GetProducts.
                AppContext.GetAppContext().HierarchySettings = _hierarchySettingsRepository.GetHierarchySettings(AppContext.GetAppContext().UserSettings.UserId);
            }

            if (!IsBusy)
            {
                if (!_watcher.Started)
                {
                    // Authorization is requested before the enabled check; if services are off the
                    // watcher never starts and GPSDisabled keeps its default true.
                    _locationService.RequestWhenInUseAuthorization();
                    var enabled = _locationService.IsLocationServicesEnabled();
                    if (enabled)
                    {
                        GPSDisabled = false;
                        var options = new MvxLocationOptions
                        {
                            Accuracy = MvxLocationAccuracy.Coarse
                        };
                        _watcher.Start(options, OnLocation, OnError);
                    }
                }
            }

        }

        /// <summary>
        /// Errors are only traced; the watcher is not stopped and NearestItems keeps its previous
        /// value.
        /// </summary>
        protected void OnError(MvxLocationError obj)
        {
            MvxTrace.Trace(obj.Code.ToString());
        }

        protected void OnLocation(MvxGeoLocation location)
        {

            // Coordinates go into AppContext because BuildNearestLocationList reads them back from
            // there.
            AppContext.GetAppContext().Lng = location.Coordinates.Longitude;
            AppContext.GetAppContext().Lat = location.Coordinates.Latitude;
            BuildNearestLocationList();

            _watcher.Stop();
        }


        /// <summary>
        /// Reads and writes AppContext.LocationList directly, so the list is held there rather than
        /// in this view model.
        /// </summary>
        public IList<UserLocation> Items
        {
            get { return AppContext.GetAppContext().LocationList; }
            set
            {
                AppContext.GetAppContext().LocationList = value;
                RaisePropertyChanged(() => Items);
            }
        }


        private UserLocation _selectedItem;
        public UserLocation SelectedItem
        {
            get { return _selectedItem; }
            set 
            { 
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }




        private String _searchTerm = "";
        /// <summary>
        /// The getter maps null to an empty string; every set reruns Update to refilter Results and
        /// resize the nearby table.
        /// </summary>
        public String SearchTerm
        {
            get { return (_searchTerm != null) ? _searchTerm : ""; }
            set
            {
                _searchTerm = value;
                RaisePropertyChanged(() => SearchTerm);
                Update();
            }
        }

        private IList<UserLocation> _results;
        public IList<UserLocation> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                RaisePropertyChanged(() => Results);
            }
        }

        private IList<UserLocationGPS> _nearestItems;
        public IList<UserLocationGPS> NearestItems
        {
            get { return _nearestItems; }
            set
            {
                _nearestItems = value;
                RaisePropertyChanged(() => NearestItems);
            }
        }

        private UserLocationGPS _selectedNearestItem;
        public UserLocationGPS SelectedNearestItem
        {
            get { return _selectedNearestItem; }
            set
            {
                _selectedNearestItem = value;
                RaisePropertyChanged(() => SelectedNearestItem);
            }
        }

        /// <summary>
        /// Starts true and is only ever set false: when location services are enabled, or when
        /// BuildNearestLocationList finds nothing.
        /// </summary>
        private bool _gpsDisabled = true;
        public bool GPSDisabled
        {
            get { return _gpsDisabled; }
            set
            {
                _gpsDisabled = value;
                RaisePropertyChanged(() => GPSDisabled);
            }
        }

        /// <summary>
        /// Set from the row count in Update and BuildNearestLocationList, and to 0 while a search
        /// term filters the list.
        /// </summary>
        private float _nearestTableHeight;
        public float NearestTableHeight
        {
            get { return _nearestTableHeight; }
            set
            {
                _nearestTableHeight = value;
                RaisePropertyChanged(() => NearestTableHeight);
            }
        }

        /// <summary>
        /// Row height used for the nearby table: 60 on tablets, 40 otherwise.
        /// </summary>
        public float BaseHeight
        {
            get { return (Acr.DeviceInfo.DeviceInfo.Hardware.IsTablet) ? 60 : 40; }
        }


        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        private MvxCommand<UserLocation> _chooseLocationCommand;
        public ICommand ChooseLocationCommand
        {
            get
            {
                _chooseLocationCommand = _chooseLocationCommand ?? new MvxCommand<UserLocation>(ChooseLocation);
                return _chooseLocationCommand;
            }
        }


        /// <summary>
        /// The location id, name and object are written before any branch, so they are already set
        /// when tag selection opens.
        /// </summary>
        private void ChooseLocation(UserLocation userLocation)
        {
            LocationId = userLocation.LocationId;
            LocationName = userLocation.Name;
            UserLocation = userLocation;

            if (userLocation.TagList != null)
            { 
                // More than one tag list means the user must choose a division on
                // ChooseTagsViewModel; the survey list is not opened from here in that case.
                if (userLocation.TagList.Count > 1)
                {
                    ShowViewModel<ChooseTagsViewModel>(new { tagType = TagType.DIVISION });
                    return;
                } else
                { 
                    // With zero or one tag list, each tag fills the base id and name for its type;
                    // other types are ignored and a later tag of the same type overwrites an
                    // earlier one.
                    foreach (var tagList in userLocation.TagList)
                {
                    foreach (var tag in tagList.Tags)
                    {
                        switch (tag.TagType)
                        {
                            case TagType.COMPANY:
                                CompanyId = tag.TagId;
                                CompanyName = tag.TagName;
                                break;

                            case TagType.DIVISION:
                                DivisionId = tag.TagId;
                                DivisionName = tag.TagName;
                                break;

                            case TagType.TEAM:
                                TeamId = tag.TagId;
                                TeamName = tag.TagName;
                                break;

                            case TagType.TERRITORY:
                                TerritoryId = tag.TagId;
                                TerritoryName = tag.TagName;
                                break;

                        }
                    }
                }
                }

            }

            // A location without a name cannot start; the warning alert is shown instead of the
            // survey list.
            if ((LocationName != null) && (!LocationName.Equals("")))
            {
                if (IsAuthorizedItemsVisible)
                {
                    // Products are keyed by ProductId as text; ToDictionary throws if two products
                    // share an id.
                    AppContext.GetAppContext().AuthorizedItemsForLocation = _userProductRepository.GetProducts(AppContext.GetAppContext().UserSettings.UserId, AppContext.GetAppContext().HierarchySettings).ToDictionary(x => x.ProductId.ToString(), x => x);
                }
                ShowSurveyList();
            }
            else
            {
                AlertMessage = "Please select a location before clicking start";
                AlertLevel = AlertLevel.Warning;
                AlertVisible = true;
            }
        }


        /// <summary>
        /// Declared with new, so it hides the base Dispose and runs only when called through this
        /// type; it releases the subscription token, ending LocationLoaded callbacks.
        /// </summary>
        public new void Dispose()
        {
            _locationLoaded.Dispose();
        }

        /// <summary>
        /// Empty or "*" shows all Items and re-trims the nearby list to four rows; any other term
        /// sets the table height to 0 and keeps locations whose Name contains the term, ignoring
        /// case. A null Items gives a null Results.
        /// </summary>
        private void Update()
        {
            if ((string.IsNullOrEmpty(_searchTerm)) || (_searchTerm.Equals("*")))
            {
                Results = Items;
                if ((NearestItems != null) && (NearestItems.Count > 0))
                {
                    NearestItems = NearestItems.Take(4).ToList<UserLocationGPS>();
                    NearestTableHeight = BaseHeight + (NearestItems.Count * BaseHeight);
                }
            }
            else
            {
                NearestTableHeight = 0;
                Results = Items?.Where(value => value.Name.ToLower().Contains(_searchTerm.ToLower())).ToList();
            }
        }

        /// <summary>
        /// Asks the location service to build a list from Items and the stored coordinates, keeps
        /// the first four and sizes the table as one BaseHeight plus one per row; on a phone with
        /// three results that is 40 + 3 × 40 = 160.
        /// </summary>
        private void BuildNearestLocationList()
        {
            NearestItems = _locationService.BuildLocationList(Items, AppContext.GetAppContext().Lat, AppContext.GetAppContext().Lng);
            if ((NearestItems != null) && (NearestItems.Count > 0))
            {
                NearestItems = NearestItems.Take(4).ToList<UserLocationGPS>();
                NearestTableHeight = BaseHeight + (NearestItems.Count * BaseHeight);
            } else
            {
                 GPSDisabled = false; // Hack
            }
        }

        /// <summary>
        /// Acts only on a non-null list; a null list leaves the subscription active so a later
        /// message is still handled.
        /// </summary>
        private void LocationLoaded(LocationLoadedMessage message)
        { 
            if (message.LocationList != null)
            {
                Items = message.LocationList;
                Results = Items;            
                IsBusy = false;

                _locationService.RequestWhenInUseAuthorization();
                var enabled = _locationService.IsLocationServicesEnabled();
                if (enabled)
                {
                    // Watcher work is done on the main thread; a running watcher is stopped first
                    // so the new start takes a fix against the new Items.
                    InvokeOnMainThread(() => {
                        GPSDisabled = false;

                        if (_watcher.Started)
                        {
                            _watcher.Stop();
                        }
                            
                        var options = new MvxLocationOptions
                        {
                            Accuracy = MvxLocationAccuracy.Coarse
                        };                        
                        _watcher.Start(options, OnLocation, OnError);
                    });
                }
                // Unsubscribes after the first non-null list, so later LocationLoadedMessages are
                // ignored.
                Dispose();
            }
        }

    }
}
