/*
 * Keeps per-user hierarchy settings in a SQLite database. The constructor opens the connection and
 * makes sure the table exists before any lookup, insert, update or delete uses it.
 */
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using SQLite;

namespace MelbeTo.Core
{
    public class HierarchySettingsRepository : IHierarchySettingsRepository
    {
        private readonly SQLiteConnection _connection;

        public HierarchySettingsRepository(IMvxSqliteConnectionFactory factory)
        {
            // DateTime values are stored as ticks, so rows must be read back through a connection
            // using the same setting.
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, storeDateTimeAsTicks: true);
            _connection.CreateTable<HierarchySettings>();
        }

        public HierarchySettings GetHierarchySettings(string userId)
        {
            // Returns null when the user has no settings row, or the first match if several exist.
            return _connection.Table<HierarchySettings>().Where(s => s.UserId == userId).FirstOrDefault();
        }

        public void Insert(HierarchySettings hierarchySettings)
        {
            _connection.Insert(hierarchySettings);
        }

        public void Update(HierarchySettings hierarchySettings)
        {
            _connection.Update(hierarchySettings);
        }

        public void Delete(HierarchySettings hierarchySettings)
        {
            _connection.Delete(hierarchySettings);
        }
    }
}
