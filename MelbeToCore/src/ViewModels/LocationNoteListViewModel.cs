/*
 * Shows the selected location's notes, titled as call details, newest first, and opens
 * LocationNoteViewModel to create or edit one. NoteList is a sorted copy of UserLocation.NoteList,
 * taken in Init and rebuilt on every NoteUpdatedMessage. That message is published both by the
 * note editor after saving and by the account history resend. The subscription opened in the
 * constructor lasts until Dispose.
 */
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System.Windows.Input;
using MvvmCross.Plugins.Email;
using MvvmCross.Plugins.Messenger;

namespace MelbeTo.Core.ViewModels
{
    public class LocationNoteListViewModel : BaseViewModel
    {
        /// <summary>
        /// Keeping this token keeps the NoteUpdatedMessage subscription active until Dispose.
        /// </summary>
        private readonly MvxSubscriptionToken _noteToken;
        private ObservableCollection<UserLocationNote> _noteList;
        private MvxCommand<UserLocationNote> _editNoteCommand;
        private MvxCommand _cancelCommand;
        private MvxCommand _createNoteCommand;

        public LocationNoteListViewModel()
        {
            MvxTrace.Trace("LocationNoteListViewModel()");
            var messenger = Mvx.Resolve<IMvxMessenger>();
            _noteToken = messenger.Subscribe<NoteUpdatedMessage>(NoteUpdated);
        }

        public ObservableCollection<UserLocationNote> NoteList
        {
            get => _noteList;
            set
            {
                _noteList = value;
                RaisePropertyChanged(() => NoteList);
            }
        }

        /// <summary>
        /// Example: a location named Depot gives "Depot - Call Details".
        /// </summary>
        public string LocationNameLabel => UserLocation.Name + " - Call Details";

        /// <summary>
        /// When UserLocation is missing, Init closes and leaves NoteList null.
        /// </summary>
        public void Init()
        {
            // If we don't have everything, close the view and pop back to the prior screen;
            if (UserLocation == null)
            {
                Close(this);
                return;
            }

            // Notes are copied into a new collection, so the view never binds to the location's
            // own list.
            if (UserLocation.NoteList != null)
            {
                NoteList = new ObservableCollection<UserLocationNote>();
                foreach (var note in UserLocation.NoteList)
                {
                    NoteList.Add(note);
                }
            }
            else
            {
                NoteList = new ObservableCollection<UserLocationNote>();
            }

            // Replaces the copy with one sorted newest first. Notes with the same CreatedDateTime
            // keep their original order.
            NoteList = new ObservableCollection<UserLocationNote>(NoteList.OrderByDescending(s => s.CreatedDateTime));
        }

        public ICommand EditNoteCommand
        {
            get
            {
                _editNoteCommand = _editNoteCommand ?? new MvxCommand<UserLocationNote>(EditNote);
                return _editNoteCommand;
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
        public ICommand CreateNoteCommand
        {
            get
            {
                _createNoteCommand = _createNoteCommand ?? new MvxCommand(CreateNote);
                return _createNoteCommand;
            }
        }

        /// <summary>
        /// The message contents are not used. The list is rebuilt from UserLocation.NoteList, which
        /// the editor updates in place before publishing.
        /// </summary>
        void NoteUpdated(NoteUpdatedMessage message)
        {
            NoteList = new ObservableCollection<UserLocationNote>(UserLocation.NoteList.OrderByDescending(s => s.CreatedDateTime));
            this.RaiseAllPropertiesChanged();
        }

        private void Cancel()
        {
            Close(this);
        }

        private void CreateNote()
        {
            // A noteId and index of -1 make LocationNoteViewModel start with a blank note.
            ShowViewModel<LocationNoteViewModel>(new { noteId = -1, index = -1 });
        }

        /// <summary>
        /// A note with NoteId 0 has no id yet, so it is found by its position in
        /// UserLocation.NoteList (NoteList shows the notes newest first). Notes with an id pass
        /// index -1.
        /// </summary>
        private void EditNote(UserLocationNote note)
        {
            if (note != null)
            {
                if(note.NoteId == 0)
                {
                    var list = UserLocation.NoteList;
                    // IndexOf searches the location's unsorted list and yields -1 when the note is
                    // absent.
                    var idx = list.IndexOf(note);
                    ShowViewModel<LocationNoteViewModel>(new { noteId = note.NoteId, index = idx });
                }
                else
                {
                    ShowViewModel<LocationNoteViewModel>(new { noteId = note.NoteId, index = -1 });
                }
            }            
        }

        /// <summary>
        /// Ends the NoteUpdatedMessage subscription for this instance.
        /// </summary>
        public void Dispose()
        {
            _noteToken.Dispose();
        }

    }
}
