using System.Collections.Generic;
using System.Linq;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Keeps the note and contact upload queue in a table of its own, one row per item.
    /// </summary>
    public class AccountItemQueueRepository : IAccountItemQueueRepository
    {
        private readonly SQLiteConnection _connection;

        public AccountItemQueueRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            _connection.CreateTable<LocationAccountQueueItem>();
        }

        public void DeleteLocationAccountQueueItem(long id, long locationId)
        {
            var items = _connection.Table<LocationAccountQueueItem>().Where(i => i.ID == id && i.LocationId == locationId).ToList();
            foreach (var item in items)
            {
                _connection.Delete(item);
            }
        }

        public IList<LocationAccountQueueItem> GetLocationAccountQueueItems(long locationId)
        {
            return _connection.Table<LocationAccountQueueItem>().Where(i => i.LocationId == locationId).ToList();
        }

        /// <summary>
        /// Every item of the user that has not been uploaded yet: waiting, syncing, failed or draft.
        /// </summary>
        public IList<LocationAccountQueueItem> GetPendingAndFailedLocationAccountQueueItems(string userId)
        {
            return _connection.Table<LocationAccountQueueItem>().Where(i => i.UserId == userId && i.UploadState != UploadState.Uploaded).ToList();
        }

        public LocationAccountQueueItem GetLocationAccountQueueItem(long id, long locationId)
        {
            return _connection.Table<LocationAccountQueueItem>().Where(i => i.ID == id && i.LocationId == locationId).FirstOrDefault();
        }

        /// <summary>
        /// Updates the row with the item's ID; an item not stored yet is inserted and gets its ID.
        /// </summary>
        public void SaveLocationAccountQueueItem(LocationAccountQueueItem noteQueueItem)
        {
            if (_connection.Update(noteQueueItem) == 0)
            {
                _connection.Insert(noteQueueItem);
            }
        }
    }
}
