/*
 * Shows the selected location's contacts newest first and sends create and edit taps to
 * LocationContactViewModel. The bound list is a sorted copy of UserLocation.ContactList. It is
 * built in Init and rebuilt whenever a ContactUpdatedMessage arrives, so changes another screen
 * makes to that shared list appear here. The messenger subscription is made in the constructor and
 * ends when Dispose releases its token.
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
    public class LocationContactListViewModel : BaseViewModel
    {
        /// <summary>
        /// Holding this token keeps the ContactUpdatedMessage subscription alive. Dispose ends it.
        /// </summary>
        private readonly MvxSubscriptionToken _contactToken;
        private ObservableCollection<UserLocationContact> _contactList;
        private MvxCommand<UserLocationContact> _editContactCommand;
        private MvxCommand _cancelCommand;
        private MvxCommand _createContactCommand;

        public LocationContactListViewModel()
        {
            MvxTrace.Trace("LocationContactListViewModel()");
            var messenger = Mvx.Resolve<IMvxMessenger>();
            _contactToken = messenger.Subscribe<ContactUpdatedMessage>(ContactUpdated);
        }

        public ObservableCollection<UserLocationContact> ContactList
        {
            get => _contactList;
            set
            {
                _contactList = value;
                RaisePropertyChanged(() => ContactList);
            }
        }

        /// <summary>
        /// Built from UserLocation.Name. Example: a location named Depot gives "Depot - Contacts".
        /// </summary>
        public string LocationNameLabel => UserLocation.Name + " - Contacts";

        /// <summary>
        /// When UserLocation is missing, Init closes the view and returns early, leaving
        /// ContactList null.
        /// </summary>
        public void Init()
        {
            // If we don't have everything, close the view and pop back to the prior screen;
            if (UserLocation == null)
            {
                Close(this);
                return;
            }

            // Contacts are copied into a new collection rather than bound to the location's own
            // list.
            if (UserLocation.ContactList != null)
            {
                ContactList = new ObservableCollection<UserLocationContact>();
                foreach (var contact in UserLocation.ContactList)
                {
                    ContactList.Add(contact);
                }
            }
            else
            {
                ContactList = new ObservableCollection<UserLocationContact>();
            }

            // The final sort replaces the collection. OrderByDescending is stable, so contacts
            // with equal CreatedDateTime keep their source order.
            ContactList = new ObservableCollection<UserLocationContact>(ContactList.OrderByDescending(s => s.CreatedDateTime));
        }

        public ICommand EditContactCommand
        {
            get
            {
                _editContactCommand = _editContactCommand ?? new MvxCommand<UserLocationContact>(EditContact);
                return _editContactCommand;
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
        public ICommand CreateContactCommand
        {
            get
            {
                _createContactCommand = _createContactCommand ?? new MvxCommand(CreateContact);
                return _createContactCommand;
            }
        }

        /// <summary>
        /// Rebuilds from UserLocation.ContactList rather than from the message contents, so any
        /// change to that list shows up, newest first.
        /// </summary>
        void ContactUpdated(ContactUpdatedMessage message)
        {
            ContactList = new ObservableCollection<UserLocationContact>(UserLocation.ContactList.OrderByDescending(s => s.CreatedDateTime));
            this.RaiseAllPropertiesChanged();
        }

        private void Cancel()
        {
            Close(this);
        }

        private void CreateContact()
        {
            // A contactId and index of -1 tell LocationContactViewModel to start a new contact.
            ShowViewModel<LocationContactViewModel>(new { contactId = -1, index = -1 });
        }

        /// <summary>
        /// ContactId 0 means no id yet, so the contact's position in UserLocation.ContactList is
        /// passed instead (ContactList shows the contacts newest first). Contacts with an id pass
        /// index -1.
        /// </summary>
        private void EditContact(UserLocationContact contact)
        {
            if (contact != null)
            {
                if(contact.ContactId == 0)
                {
                    var list = UserLocation.ContactList;
                    // The index refers to UserLocation.ContactList, not to the sorted ContactList.
                    // IndexOf returns -1 when the contact is not found.
                    var idx = list.IndexOf(contact);
                    ShowViewModel<LocationContactViewModel>(new { contactId = contact.ContactId, index = idx });
                }
                else
                {
                    ShowViewModel<LocationContactViewModel>(new { contactId = contact.ContactId, index = -1 });
                }
            }            
        }

        /// <summary>
        /// Releasing the token stops further ContactUpdated calls for this instance.
        /// </summary>
        public void Dispose()
        {
            _contactToken.Dispose();
        }

    }
}
