/*
 * Stores and reads one subscription per user as a JSON row in the shared JsonEntity table, with
 * the user id as the row key; saving updates the found row or inserts a new one.
 */
using System;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using Newtonsoft.Json;

namespace MelbeTo.Core
{
    /// <summary>
    /// Keeps each user's subscription as one JSON row in the JsonEntity table, keyed by user id.
    /// </summary>
    public class SubscriptionRepository : ISubscriptionRepository
    {
        private readonly SQLiteConnection _connection;

        public SubscriptionRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            _connection.CreateTable<JsonEntity>();
        }

        public void SaveSubscription(string userId, Subscription subscription, JsonObjectType type)
        {
            // The row is found by the Subscription type and the user id; the type the caller
            // passes is only what gets written.
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.Subscription && t.Id == userId).FirstOrDefault();
            if (entity != null)
            {
                entity.ObjectData = JsonConvert.SerializeObject(subscription);
                entity.ObjectType = type;
                _connection.Update(entity);
            }
            else
            {
                // Created is set only on insert, so an update keeps the time of the first save.
                entity = new JsonEntity { Id = userId, ObjectType = type, ObjectData = JsonConvert.SerializeObject(subscription), Created = DateTime.Now };
                _connection.Insert(entity);
            }
        }

        /// <summary>
        /// Null when the user has no subscription stored.
        /// </summary>
        public Subscription GetSubscription(string userId)
        {
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.Subscription && t.Id == userId).FirstOrDefault();
            // A stored JSON null also comes back as null.
            return entity == null ? null : JsonConvert.DeserializeObject<Subscription>(entity.ObjectData);
        }
    }
}
