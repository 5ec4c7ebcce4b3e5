/*
 * Edits one contact of the current location, or creates a new one, and offers email and phone
 * actions for it. Init loads the user's contact types with a placeholder in front, picks the
 * contact by id or by list index, and sets the Hide flags from whichever of phone and email are
 * blank. DoneCommand validates, stamps owner, location and timestamps onto the contact, writes it
 * back into the location's contact list and the shared location list, publishes a
 * ContactUpdatedMessage and closes. LocationList reads and writes the app context directly, so its
 * value is shared with other screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using MvvmCross.Plugins.PhoneCall;
using MvvmCross.Plugins.Email;
using MelbeTo.Common;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class LocationContactViewModel : BaseViewModel
    {
		#region Private Variables

        private IUserLocationRepository _userLocationRepository;
        private IUserContactTypeRepository _userContactTypeRepository;
        private IList<ContactType> _contactTypeList;
        private IList<UserLocationContact> _contactList;
        private UserLocationContact _contact;
        private ContactType _contactType;
        private long _contactId;
        /// <summary>
        /// Chat starts hidden; the only assignment to it is in Init's id path, which sets it true
        /// again, and nothing here sets it false.
        /// </summary>
        private bool _hideChat = true;
        private bool _hidePhone;
        private bool _hideEmail;

        private MvxCommand _doneCommand;
        private MvxCommand _cancelCommand;
        private MvxCommand _chooseEmailCommand;
        private MvxCommand _chooseChatCommand;
        private MvxCommand _choosePhoneCommand;

        #endregion

		#region Constructor

        public LocationContactViewModel()
        {
            MvxTrace.Trace("LocationContactViewModel()");
        }

		#endregion

        #region Properties	

		public IList<UserLocation> LocationList
		{
			get { return AppContext.GetAppContext().LocationList; }
			set { AppContext.GetAppContext().LocationList = value; RaisePropertyChanged(() => LocationList); }
		}

		public IList<ContactType> ContactTypeList
        {
            get { return _contactTypeList; }
            set { _contactTypeList = value;  RaisePropertyChanged(() => ContactTypeList); }
        }

		public IList<UserLocationContact> ContactList
		{
			get { return _contactList; }
			set { _contactList = value; RaisePropertyChanged(() => ContactList); }
		}

        public UserLocationContact Contact
        {
            get { return _contact; }
            set { _contact = value; RaisePropertyChanged(() => Contact); }
        }

        public ContactType ContactType
        {
            get { return _contactType; }
            set { _contactType = value; RaisePropertyChanged(() => ContactType); }
        }

        public long ContactId
        {
            get { return _contactId; }
            set { _contactId = value; RaisePropertyChanged(() => ContactId); }
        }

        public bool HideChat
        {
            get { return _hideChat; }
            set { _hideChat = value; RaisePropertyChanged(() => HideChat); }
        }

        public bool HidePhone
        {
            get { return _hidePhone; }
            set { _hidePhone = value; RaisePropertyChanged(() => HidePhone); }
        }

        public bool HideEmail
        {
            get { return _hideEmail; }
            set { _hideEmail = value; RaisePropertyChanged(() => HideEmail); }
        }

        #endregion

		#region ICommands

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

        public ICommand EmailCommand
        {
            get
            {
                _chooseEmailCommand = _chooseEmailCommand ?? new MvxCommand(EmailContact);
                return _chooseEmailCommand;
            }
        }

        public ICommand ChatCommand
        {
            get
            {
                _chooseChatCommand = _chooseChatCommand ?? new MvxCommand(ChatContact);
                return _chooseChatCommand;
            }
        }

        public ICommand PhoneCommand
        {
            get
            {
                _choosePhoneCommand = _choosePhoneCommand ?? new MvxCommand(PhoneContact);
                return _choosePhoneCommand;
            }
        }

        #endregion


		#region Private Methods

        /// <summary>
        /// Called by navigation with contactId and index. A positive contactId selects the matching
        /// contact from the location's list; otherwise index picks a list entry, and an index
        /// outside 0..Count-1 (for example -1) yields a new empty contact.
        /// </summary>
        public void Init(long contactId, int index)
		{
            // Repositories are resolved here rather than in the constructor, so they exist only
            // after Init has run.
            _userLocationRepository = Mvx.Resolve<IUserLocationRepository>();
            _userContactTypeRepository = Mvx.Resolve<IUserContactTypeRepository>();

			_contactTypeList = _userContactTypeRepository.GetUserContactTypes(UserSettings.UserId);
            // The placeholder with id -1 sits at position 0 of the picker; Validate rejects it, so
            // a real type must be chosen before saving.
            _contactTypeList.Insert(0, new ContactType() { ContactTypeId = -1, Name = "SELECT CONTACT TYPE" });

			if ( UserLocation == null )
			{
				Close(this);
				return;
			}

			ContactList = UserLocation.ContactList;
			if ( ContactList == null ) 
				ContactList = new List<UserLocationContact>();

            this.ContactId = contactId;
            if (ContactId > 0)
			{
                this.Contact = ContactList.Where(x => x.ContactId == ContactId).FirstOrDefault();

                this.ContactType = Contact.ContactType;

                // In this branch a blank phone hides both phone and chat; the index branch below
                // hides only phone.
                if (string.IsNullOrEmpty(Contact.Phone))
                {
                    this.HidePhone = true;
                    this.HideChat = true;
                }
                if (string.IsNullOrEmpty(Contact.Email))
                {
                    this.HideEmail = true;
                }
			}
			else
			{
                if (index >= 0 && index < ContactList.Count)
                {
                    this.Contact = ContactList[index];
					this.ContactType = Contact.ContactType;
                }
                else
                {
                    // A new contact leaves the ContactType property unset (null until the user
                    // picks one), which Validate rejects.
                    this.Contact = new UserLocationContact();
                }

                if (string.IsNullOrEmpty(Contact.Phone))
                {
                    this.HidePhone = true;
                }
                if (string.IsNullOrEmpty(Contact.Email))
                {
                    this.HideEmail = true;
                }
			}
		}

        /// <summary>
        /// The position of Contact in ContactList decides between replacing and appending; a
        /// contact with ContactId &lt;= 0 that is not yet in the list counts as new and gets
        /// CreatedDateTime. Both timestamps use the single captured DateTime.Now, so a new
        /// contact's created and modified times are equal.
        /// </summary>
        private void SaveData()
        {            
			// On failure Validate has already shown the alert, and the screen stays open with
			// nothing changed.
			if ( ! Validate() ) return;

			// A contact taken from ContactList in Init is found here and replaced in place; -1
			// means it is new to the list.
			var idx = ContactList.IndexOf(Contact);

			var now = DateTime.Now;

			if (Contact.ContactId <= 0 && idx < 0)
			{
                Contact.CreatedDateTime = now;
			}

            if (Contact.LastName == null)
            {
                Contact.LastName = " ";
            }

            Contact.UserId = Convert.ToInt64(UserSettings.UserId);
            Contact.UserName = UserSettings.UserName;
            Contact.ModifiedDateTime = now;
            Contact.ContactType = ContactType;
            Contact.ContactTypeId = ContactType.ContactTypeId;
			Contact.LocationId = UserLocation.LocationId;
			Contact.CompanyId = UserLocation.GetCompanyId();

            Contact.DeleteFlag = false;

			if ( idx >= 0 )
				ContactList[idx] = Contact;
			else
                ContactList.Add(Contact);			

			// Reassigning keeps UserLocation pointing at the updated list, which matters when Init
			// substituted a new empty list for a null one.
			UserLocation.ContactList = ContactList;

			// Skipped when the app context holds no location list; otherwise the list is stored
			// back into the app context after the update.
			if ( LocationList != null )
			{
				var i = LocationList.IndexOf(UserLocation);
				if ( i > 0 )
				{
					LocationList[i] = UserLocation;
				}
				AppContext.GetAppContext().LocationList = LocationList;
			}

			// Other view models learn of the saved contact through the messenger, published before
			// this screen closes.
			var m = Mvx.Resolve<IMvxMessenger>();
            var msg = new ContactUpdatedMessage(this, Contact, null);
            m.Publish<ContactUpdatedMessage>(msg);

            Close(this);
        }

		private void EmailContact()
		{
			// Opens the platform email composer addressed to the contact with empty cc, subject
			// and body; the final true is passed as ComposeEmail's isHtml argument.
			Mvx.Resolve<IMvxComposeEmailTask>().ComposeEmail(
				this.Contact.Email,
				String.Empty,
				String.Empty,
				String.Empty,
				true);
		}

		private void PhoneContact()
		{
			// On a tablet an in-screen critical alert is shown instead of starting a call.
			if ( IsTablet )
			{
				AlertMessage = "Unable to call from this device";
				AlertLevel = AlertLevel.Critical;
				AlertVisible = true;
			}
			else
			{
				// The first argument, a display name, is passed empty; only the contact's phone
				// number is used.
				Mvx.Resolve<IMvxPhoneCallTask>().MakePhoneCall(String.Empty, this.Contact.Phone);
			}
		}

		private void ChatContact()
		{}

		private void Cancel()
		{
			Close(this);
		}

		/// <summary>
		/// Clears any previous alert first, so a passing check leaves no stale message. Fails when
		/// the first name is null or empty, or when no real contact type is chosen (null or the -1
		/// placeholder).
		/// </summary>
		private bool Validate()
        {
            AlertVisible = false;

			if ( string.IsNullOrEmpty(Contact.FirstName) || 
			     ContactType == null || ContactType.ContactTypeId == -1 )
			{
				AlertMessage = "Please enter First Name and Contact Type";
				AlertLevel = AlertLevel.Critical;
				AlertVisible = true;
				return false;
			}

			return true;
		}

		#endregion
    }
}
