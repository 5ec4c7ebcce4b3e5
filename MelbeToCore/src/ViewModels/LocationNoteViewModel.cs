/*
 * Creates or edits one note for the current location and writes it back into the location's
 * in-memory note list and the app-wide location list. Init must run first. It resolves the
 * repositories, loads the user's event types with a placeholder in front, and chooses the note by
 * id, by list position, or as a new note. DoneCommand validates, stamps user, location, event and
 * time fields onto the note, stores it, and publishes NoteUpdatedMessage so the list screens
 * refresh before the view closes. No repository write happens here; the changes live in
 * UserLocation and AppContext.
 */
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using MelbeTo.Common.Entities;
using MelbeTo.Common;
using MelbeTo.Core.Helpers;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System.Windows.Input;
using MvvmCross.Plugins.Messenger;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class LocationNoteViewModel : BaseViewModel
    {
        private IUserLocationRepository _userLocationRepository;
        private IUserEventTypeRepository _userEventTypeRepository;
        /// <summary>
        /// Begins with a placeholder whose EventTypeId is -1, which Validate rejects.
        /// </summary>
        private IList<Common.Entities.EventType> _eventTypeList;
        private IList<UserLocationNote> _noteList;
        private UserLocationNote _note;
        private EventType _eventType;
        private long _noteId;
        private MvxCommand _doneCommand;
        private MvxCommand _cancelCommand;
        private MvxCommand _callDetailsCommand;

        /// <summary>
        /// Has no backing field. Reads and writes go through the AppContext singleton, so every
        /// view model sees the same list.
        /// </summary>
        public IList<UserLocation> LocationList
        {
            get => AppContext.GetAppContext().LocationList;
            set
            {
                AppContext.GetAppContext().LocationList = value;
                RaisePropertyChanged(() => LocationList);
            }
        }
        public IList<EventType> EventTypeList
        {
            get => _eventTypeList;
            set
            {
                _eventTypeList = value;
                RaisePropertyChanged(() => EventTypeList);
            }
        }
        public IList<UserLocationNote> NoteList
        {
            get => _noteList;
            set
            {
                _noteList = value;
                RaisePropertyChanged(() => NoteList);
            }
        }
        public UserLocationNote Note
        {
            get => _note;
            set
            {
                _note = value;
                RaisePropertyChanged(() => Note);
            }
        }
        public EventType EventType
        {
            get => _eventType;
            set
            {
                _eventType = value;
                RaisePropertyChanged(() => EventType);
            }
        }

        public long NoteId
        {
            get => _noteId;
            set
            {
                _noteId = value;
                RaisePropertyChanged(() => NoteId);
            }
        }

        public LocationNoteViewModel()
        {
            MvxTrace.Trace("LocationNoteViewModel()");
        }

        /// <summary>
        /// A noteId above 0 picks a note by id. Otherwise an in-range index picks by position, and
        /// anything else starts a new note. Examples with five notes: (12, -1) finds NoteId 12; (0,
        /// 2) takes NoteList[2]; (-1, -1) creates a blank note.
        /// </summary>
        public void Init(long noteId, int index)
        {
            _userLocationRepository = Mvx.Resolve<IUserLocationRepository>();
            _userEventTypeRepository = Mvx.Resolve<IUserEventTypeRepository>();        

            _eventTypeList = _userEventTypeRepository.GetUserEventTypes(UserSettings.UserId);
            // The placeholder goes into the list the repository returned, at position 0.
            _eventTypeList.Insert(0, new EventType(){ EventTypeId = -1 ,  Name = "SELECT AN EVENT"});
            // If we don't have everything, close the view and pop back to the prior screen;
            if (UserLocation == null)
            {
                Close(this);
                return;
            }

            // NoteList refers to the same list object as UserLocation.NoteList, so SaveData's
            // changes land in the location's list.
            NoteList = UserLocation.NoteList;

            if(NoteList == null)
            {
                NoteList = new List<UserLocationNote>();
            }

            NoteId = noteId;
            if (NoteId > 0)
            {
                Note = NoteList.Where(x => x.NoteId == NoteId).FirstOrDefault();
                // A new EventType carrying the note's stored id and name, so the form starts with
                // the note's current event.
                EventType = new EventType()
                {
                    EventTypeId = Note.EventTypeId,
                    Name = Note.EventType
                };
            }
            else if (index >= 0 && index < NoteList.Count)
            {
                Note = NoteList[index];
                EventType = new EventType()
                {
                    EventTypeId = Note.EventTypeId,
                    Name = Note.EventType
                };
            }
            else
            {
                // A new note leaves EventType unset, so Validate fails until the user picks an
                // event.
                Note = new UserLocationNote();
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

        /// <summary>
        /// Steps run in order: validate, find the note's slot, stamp fields, store it in NoteList,
        /// push the list back to the location and AppContext, publish, then close.
        /// </summary>
        private void SaveData()
        {
            if (!Validate())
            {
                return;
            }
            // -1 means the note is not yet in the list, which is the case for a newly created
            // note.
            var notelistIndex = NoteList.IndexOf(Note);
            DateTime now = DateTime.Now;

            // CreatedDateTime is set only for a note with no id that is not already listed, so
            // edits keep their original creation time.
            if (Note.NoteId <= 0 && notelistIndex < 0)
            {
                Note.CreatedDateTime = now;
            }
            // UserSettings.UserId is converted to long for the note's UserId.
            Note.UserId = Convert.ToInt64( UserSettings.UserId);
            Note.UserName = UserSettings.UserName;
            Note.ModifiedDateTime = now;
            Note.EventType = EventType.Name;
            Note.EventTypeId = EventType.EventTypeId;
            Note.LocationId = UserLocation.LocationId;
            Note.CompanyId = UserLocation.GetCompanyId();

            // An existing entry is overwritten in place; a new note is appended.
            if (notelistIndex >= 0)
            {
                NoteList[notelistIndex] = Note;
            }
            else
            {
                NoteList.Add(Note);
            }
            
            UserLocation.NoteList = NoteList;

            // A null LocationList is skipped. Otherwise the updated location is written back, and
            // the list is stored again in AppContext.
            if(LocationList != null)
            {
                int idx = LocationList.IndexOf(UserLocation);
                if (idx > 0)
                {
                    LocationList[idx] = UserLocation;
                }

                AppContext.GetAppContext().LocationList = LocationList;
            }

            var messenger = Mvx.Resolve<IMvxMessenger>();
            // The third argument is null here, while AccountHistoryViewModel passes the queue item
            // it is resending.
            var message = new NoteUpdatedMessage(this, Note, null);
            messenger.Publish(message);

            // Closes only after publishing, so the list screens have refreshed by the time they
            // show again.
            Close(this);
        }

        private void Cancel()
        {  
            Close(this);
        }

        /// <summary>
        /// Clears any earlier alert first. A title, a description and a chosen event other than the
        /// -1 placeholder are all required; otherwise a critical alert is shown and saving stops.
        /// </summary>
        private bool Validate()
        {
            AlertVisible = false;
            if (string.IsNullOrEmpty(Note.Title) || string.IsNullOrEmpty(Note.Description) || EventType == null || EventType.EventTypeId == -1)
            {
                AlertMessage = "Please enter Title, Event and Note";
                AlertLevel = AlertLevel.Critical;
                AlertVisible = true;
                return false;
            }

            return true;
        }

        private void CallDetails()
        {
            // Opens the note list for the same location.
            ShowViewModel<LocationNoteListViewModel>();
        }
    }
}
