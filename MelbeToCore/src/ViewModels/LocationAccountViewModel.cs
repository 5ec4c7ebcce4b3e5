/*
 * Shows and edits the account details of the current user location. It loads the user's saved
 * locations and shows note and contact counts as "(n)" strings. The constructor subscribes to note
 * and contact update messages. Each handler sets IsModified, recounts its list from UserLocation
 * and refreshes every bound property. Done writes UserLocation back into the list at its index and
 * saves the whole list, then closes. Cancel does the same when anything was modified, and
 * otherwise just closes. Three more commands open the note, contact and authorized-item lists.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;
using MelbeTo.Core.Helpers;
using MelbeTo.Common.Entities;
using MelbeTo.Common;
using System.Windows.Input;
using MvvmCross.Plugins.Messenger;

namespace MelbeTo.Core.ViewModels
{
	public class LocationAccountViewModel : BaseViewModel
    {
        // Subscription token
        private readonly MvxSubscriptionToken _noteToken;
        /// <summary>
        /// Both tokens are kept in fields because the MvvmCross messenger holds subscribers by weak
        /// reference by default and drops a subscription once its token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _contactToken;

        private IUserLocationRepository _userLocationRepository;
        private IList<UserLocation> _locationList;
        private bool _isModified;
		/// <summary>
		/// Both counts start at "(0)" and stay so when the matching list on UserLocation is null.
		/// </summary>
		private String _noteCount = "(0)";
        private String _contactCount = "(0)";
        private MvxCommand _doneCommand;
        private MvxCommand _cancelCommand;
        private MvxCommand _callDetailsCommand;
        private MvxCommand _contactsCommand;
        private MvxCommand _authorizedItemsCommand;

        public LocationAccountViewModel()
        {
            Mvx.Trace("LocationAccountViewModel()");
            var messenger = Mvx.Resolve<IMvxMessenger>();
            _noteToken = messenger.Subscribe<NoteUpdatedMessage>(NoteUpdated);
            _contactToken = messenger.Subscribe<ContactUpdatedMessage>(ContactUpdated);
        }

        public IList<UserLocation> LocationList
        {
            get { return _locationList; }
            set
            {
                _locationList = value;
                RaisePropertyChanged(() => LocationList);
            }
        }

        /// <summary>
        /// Example: City "Oak", State "TX", Zip "75001" gives "Oak, TX 75001". Returns an empty
        /// string without a location.
        /// </summary>
        public String CityStateZip
        {
            get 
            {
                if (UserLocation != null)
                {
                    return UserLocation.City + ", " + UserLocation.State + " " + UserLocation.Zip;
                }
                return string.Empty;
            }
            
        }

        /// <summary>
        /// Address2 is appended after " - " only when it is non-empty, so "A1" and "A2" give "A1 -
        /// A2".
        /// </summary>
        public String Address
        {
            get 
            {
                String ret = string.Empty;
                if (UserLocation != null)
                {                    
                    ret = UserLocation.Address1;
                    if (!string.IsNullOrEmpty(UserLocation.Address2))
                    {
                        ret += " - " + UserLocation.Address2;
                    }
                }
                return ret;
            }
            
        }

        public String NoteCount
        {
            get { return _noteCount; }
            set
            {
                _noteCount = value;
                RaisePropertyChanged(() => NoteCount);
            }
        }

        public String ContactCount
        {
            get { return _contactCount; }
            set
            {
                _contactCount = value;
                RaisePropertyChanged(() => ContactCount);
            }
        }

        public  bool IsModified
        {
            get { return _isModified; }
            set
            {
                _isModified = value;
                RaisePropertyChanged(() => IsModified);
            }
        }

        /// <summary>
        /// The repository is resolved here rather than in the constructor. Assigning _locationList
        /// directly raises no change notification. When UserLocation is null, the view closes at
        /// once and the counts stay "(0)".
        /// </summary>
        public void Init()
        {
			_userLocationRepository = Mvx.Resolve<IUserLocationRepository>();
			_locationList = _userLocationRepository.GetUserLocations(UserSettings.UserId);

            if (UserLocation == null)
            {
                Close(this);
                return;
            }
            if(UserLocation.NoteList != null) {
                NoteCount = "(" + UserLocation.NoteList.Count + ")";
			}

            if (UserLocation.ContactList != null)
            {
                ContactCount = "(" + UserLocation.ContactList.Count + ")";
            }
                
        }

        public ICommand DoneCommand
        {
            get
            {
                _doneCommand = _doneCommand ?? new MvxCommand(SaveData);
                return _doneCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                _cancelCommand = _cancelCommand ?? new MvxCommand(Cancel);
                return _cancelCommand;
            }
        }

        public ICommand CallDetailsCommand
        {
            get
            {
                _callDetailsCommand = _callDetailsCommand ?? new MvxCommand(CallDetails);
                return _callDetailsCommand;
            }
        }

        public ICommand ContactsCommand
        {
            get
            {
                _contactsCommand = _contactsCommand ?? new MvxCommand(Contacts);
                return _contactsCommand;
            }
        }

        public ICommand AuthorizedItemsCommand
        {
            get
            {
                _authorizedItemsCommand = _authorizedItemsCommand ?? new MvxCommand(AuthorizedItems);
                return _authorizedItemsCommand;
            }
        }

        /// <summary>
        /// Recounts from UserLocation.NoteList, not from the message. RaiseAllPropertiesChanged
        /// also refreshes Address and CityStateZip.
        /// </summary>
        private void NoteUpdated(NoteUpdatedMessage message)
        {
            IsModified = true;
            if (UserLocation.NoteList != null)
            {
                NoteCount = "(" + UserLocation.NoteList.Count + ")";
            }
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Same pattern as NoteUpdated, for the contact list.
        /// </summary>
        private void ContactUpdated(ContactUpdatedMessage message)
        {
            IsModified = true;
            if (UserLocation.ContactList != null)
            {
                ContactCount = "(" + UserLocation.ContactList.Count + ")";
            }
            RaiseAllPropertiesChanged();
        }


        /// <summary>
        /// Finds the entry with IndexOf, which uses UserLocation's equality, and saves the whole
        /// list as JsonObjectType.UserLocationList. With a null list nothing is saved, but the view
        /// still closes.
        /// </summary>
        private void SaveData()
        {
            if (LocationList != null)
            {
                int userIndex = LocationList.IndexOf(UserLocation);
                // A location not found (-1) is not added; the list is saved either way.
                if (userIndex >= 0)
                {
                    LocationList[userIndex] = UserLocation;
                }
                _userLocationRepository.SaveUserLocationListData(UserSettings.UserId, LocationList, JsonObjectType.UserLocationList);
            }
            Close(this);
        }

        /// <summary>
        /// Cancel does not discard changes: once a note or contact update has arrived, it saves
        /// exactly as Done does.
        /// </summary>
        private void Cancel()
        {
            if (IsModified)
            {
                SaveData();
                return;
            }
            Close(this);
        }

        private void CallDetails()
        {
            // Despite the command's name, this opens the location's note list.
            ShowViewModel<LocationNoteListViewModel>();
        }

        private void Contacts()
        {
            ShowViewModel<LocationContactListViewModel>();
        }

        private void AuthorizedItems()
        {
            ShowViewModel<LocationAuthorizedItemListViewModel>();
        }
        
    }
}
