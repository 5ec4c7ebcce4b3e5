/*
 * Persists each user's event type list as one JSON string in the JsonEntity table shared with the
 * other list repositories. Lookups filter on UserEventTypeList and the user id. Save overwrites an
 * existing row or inserts a new one, and GetUserEventTypes deserializes it back.
 */
using System;
using System.Collections.Generic;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using Newtonsoft.Json;

namespace MelbeTo.Core
{
    /// <summary>
    /// Keeps each user's event type list as one JSON row in the JsonEntity table, keyed by user id.
    /// </summary>
    public class UserEventTypeRepository : IUserEventTypeRepository
    {
        private readonly SQLiteConnection _connection;

        public UserEventTypeRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            _connection.CreateTable<JsonEntity>();
        }

        /// <summary>
        /// Every matching row is removed, and when none exists nothing happens.
        /// </summary>
        public void DeleteUserEventTypeListData(string userId)
        {
            var results = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserEventTypeList && t.Id == userId);
            foreach (var r in results)
            {
                _connection.Delete(r);
            }
        }

        /// <summary>
        /// Writing a type other than UserEventTypeList hides the row from this class's lookups. The
        /// Created time is kept from the first insert.
        /// </summary>
        public void SaveUserEventTypeListData(string userId, IList<EventType> response, JsonObjectType type)
        {
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserEventTypeList && t.Id == userId).FirstOrDefault();
            if (entity != null)
            {
                entity.ObjectData = JsonConvert.SerializeObject(response);
                entity.ObjectType = type;
                _connection.Update(entity);
            }
            else
            {
                entity = new JsonEntity { Id = userId, ObjectType = type, ObjectData = JsonConvert.SerializeObject(response), Created = DateTime.Now };
                _connection.Insert(entity);
            }
        }

        /// <summary>
        /// A new list on every call, empty when nothing is stored, so a caller may insert into it.
        /// </summary>
        public IList<EventType> GetUserEventTypes(string userId)
        {
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserEventTypeList && t.Id == userId).FirstOrDefault();
            // For example, saving a null list stores the text null. Reading it back gives null
            // from the deserializer, which the ?? turns into an empty list.
            return (entity == null ? null : JsonConvert.DeserializeObject<List<EventType>>(entity.ObjectData)) ?? new List<EventType>();
        }
    }
}
