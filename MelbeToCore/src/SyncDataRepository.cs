/*
 * Stores SyncData rows in the shared SQLite database file and finds them by a user id or a user
 * name, each paired with a record name. The constructor creates the table, so the methods can
 * assume it exists.
 */
using System.Linq;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Keeps the sync records in a table of their own, found by user and name.
    /// </summary>
    public class SyncDataRepository : ISyncDataRepository
    {
        private readonly SQLiteConnection _connection;

        public SyncDataRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            _connection.CreateTable<SyncData>();
        }

        public SyncData GetSyncDataByUserId(string UserId, string Name)
        {
            return _connection.Table<SyncData>().Where(s => s.UserId == UserId && s.Name == Name).FirstOrDefault();
        }

        public SyncData GetSyncDataByUserName(string UserName, string Name)
        {
            return _connection.Table<SyncData>().Where(s => s.UserName == UserName && s.Name == Name).FirstOrDefault();
        }

        /// <summary>
        /// No check for an existing row is made, so several rows can share a user id and name. The
        /// lookups return the first of them, and Delete removes them all.
        /// </summary>
        public void Insert(SyncData data)
        {
            _connection.Insert(data);
        }

        public void Delete(string UserId, string Name)
        {
            var rows = _connection.Table<SyncData>().Where(s => s.UserId == UserId && s.Name == Name).ToList();
            foreach (var row in rows)
            {
                _connection.Delete(row);
            }
        }
    }
}
