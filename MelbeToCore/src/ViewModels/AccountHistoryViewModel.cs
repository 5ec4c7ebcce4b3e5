/*
 * Shows the current user's pending and failed account queue items as a bindable list, and lets the
 * view delete, resend, email or bulk-sync them by their position in that list. Init loads the list
 * once from the queue repository. Resending does not upload anything here. It turns the stored
 * JSON back into a note or contact and publishes NoteUpdatedMessage or ContactUpdatedMessage, so
 * whichever subscriber handles those messages does the work. Every index-based command reads
 * HistoryViewItems, so Init has to have filled the list before any command runs.
 */
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using MvvmCross.Platform.Platform;
using MelbeTo.Common;
using MvvmCross.Platform;
using MvvmCross.Plugins.Email;
using System.Windows.Input;

namespace MelbeTo.Core.ViewModels
{
    public class AccountHistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the history list at load time and removes items from the queue on Delete.
        /// </summary>
        private readonly IAccountItemQueueRepository _accountItemQueueRepo;
        /// <summary>
        /// LoadAccountHistoryData always leaves this non-null. It writes the field directly, so no
        /// change notification is raised at load.
        /// </summary>
        private ObservableCollection<LocationAccountQueueItem> _historyViewList;
        private MvxCommand<int> _chooseResendCommand;
        private MvxCommand<int> _chooseEmailCommand;
        private MvxCommand _showLocationListCommand;
        private MvxCommand _showBackCommand;
        private MvxCommand _syncCommand;
        private MvxCommand<int> _deleteCommand;
        /// <summary>
        /// Only stores the repository. The list stays null until Init runs.
        /// </summary>
        public AccountHistoryViewModel(IAccountItemQueueRepository accountItemQueueRepo)
        {
            MvxTrace.Trace("AccountHistoryViewModel()");
            _accountItemQueueRepo = accountItemQueueRepo;            
        }

        /// <summary>
        /// MvvmCross calls Init after construction. This is the only place the list is loaded, so
        /// the screen shows a snapshot taken at navigation time.
        /// </summary>
        public void Init()
        {
            LoadAccountHistoryData();
        }

        public ObservableCollection<LocationAccountQueueItem> HistoryViewItems
        {
            get => _historyViewList;
            set
            {
                _historyViewList = value;
                RaisePropertyChanged(() => HistoryViewItems);
            }
        }
        /// <summary>
        /// Each command is created on first read and cached, so every binding gets the same
        /// instance.
        /// </summary>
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
        public ICommand ShowLocationListCommand
        {
            get
            {
                _showLocationListCommand = _showLocationListCommand ?? new MvxCommand(ChooseLocView);
                return _showLocationListCommand;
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

        private void ChooseLocView()
        {
            ChooseLocationView();
        }

        /// <summary>
        /// Removes the row from the bound collection and then from the repository, using the item's
        /// ID and LocationId.
        /// </summary>
        private void Delete(int index)
        {
            if(HistoryViewItems != null)
            {
                // The item is captured before RemoveAt, because after the removal the same index
                // points at the following item.
                LocationAccountQueueItem item = HistoryViewItems[index];
                HistoryViewItems.RemoveAt(index);
                _accountItemQueueRepo.DeleteLocationAccountQueueItem(item.ID, item.LocationId);
            }
        }

        /// <summary>
        /// Returns the entry's AccountItemName, or an empty string when that slot holds null.
        /// </summary>
        public string GetName(int index)
        {
            LocationAccountQueueItem item = HistoryViewItems[index];

            if (item != null)
                return item.AccountItemName;
            else
                return string.Empty;
        }

        private void ChooseBack()
        {
            Close(this);
        }

        /// <summary>
        /// Indices are collected first and resent afterwards. ResendItem removes and reinserts at
        /// the same position, so the gathered indices stay valid and the collection is not changed
        /// inside the first loop. Example: statuses [ERROR, UPLOADED, SYNCING] give indices 0 and
        /// 2.
        /// </summary>
        private void Sync()
        {
            IList<int> idxNeedToSync = new List<int>();
            if(HistoryViewItems != null)
            {
                int i = 0;
                foreach(LocationAccountQueueItem item in HistoryViewItems)
                {
                    // Exact, case-sensitive comparisons. Any other status string, including null,
                    // is skipped.
                    if (string.Equals(item.Status, "ERROR") || string.Equals(item.Status, "WAITING TO SYNC") || string.Equals(item.Status, "SYNCING"))
                    {
                        idxNeedToSync.Add(i);
                    }
                    i += 1;
                }

                foreach(int idx in idxNeedToSync)
                {
                    ResendItem(idx);
                }

            }
        }

        /// <summary>
        /// Any state other than Uploaded counts as an error; a null entry does not.
        /// </summary>
        public bool IsError(int index)
        {
            LocationAccountQueueItem item = HistoryViewItems[index];
            if(item != null && item.UploadState != UploadState.Uploaded)
            {
                return true;
            }
            return false;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Removing the item and inserting it back at the same index raises Remove and Add
        /// collection notifications for that row, while leaving the order unchanged.
        /// </summary>
        private void ResendItem(int index)
        {            
            LocationAccountQueueItem item = HistoryViewItems[index];
            HistoryViewItems.RemoveAt(index);

            if (item != null)
            {
                // Item types other than Note and Contact are put back without publishing anything.
                if (item.ItemType == LocationAccountItemType.Note)
                {
                    var messenger = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();                    
                    // AccountItem holds the serialized note. The queue item itself travels as the
                    // third argument so a receiver can tell which entry is being resent.
                    var message = new NoteUpdatedMessage(this, JsonConvert.DeserializeObject<UserLocationNote>(item.AccountItem), item);
                    messenger.Publish(message);
                }
                else if (item.ItemType == LocationAccountItemType.Contact)
                {
                    var messenger = Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
                    var message = new ContactUpdatedMessage(this, JsonConvert.DeserializeObject<UserLocationContact>(item.AccountItem), item);
                    messenger.Publish(message);
                }
            }

            // A null entry is reinserted as well, so the list count never changes.
            HistoryViewItems.Insert(index, item);
            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Opens a compose window whose subject is "&lt;AccountItemName&gt; - Account failure" and
        /// whose body is the raw JSON in AccountItem. Null entries do nothing.
        /// </summary>
        private void EmailSupport(int index)
        {
            LocationAccountQueueItem item = HistoryViewItems[index];
            if (item != null)
            {
                var email = Mvx.Resolve<IMvxComposeEmailTask>();
                email.ComposeEmail("support@helpdesk.example", String.Empty, (item.AccountItemName + " - Account failure"), item.AccountItem, true);
            }
        }

        private void LoadAccountHistoryData()
        {
            // Queries with the current UserSettings.UserId. A null result becomes an empty
            // collection, so the other members never index a null list after Init.
            IList<LocationAccountQueueItem> historyItems = _accountItemQueueRepo.GetPendingAndFailedLocationAccountQueueItems(UserSettings.UserId);
            if (historyItems != null)
            {
                _historyViewList = new ObservableCollection<LocationAccountQueueItem>(historyItems);
            }
            else
            {
                _historyViewList = new ObservableCollection<LocationAccountQueueItem>();
            }
        }
    }
}
