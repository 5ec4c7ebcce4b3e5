/*
 * Stores each user's contact type list as serialized JSON in the shared JsonEntity table and reads
 * it back. Rows are matched on the UserContactTypeList object type plus the user id. Save updates
 * a matching row in place and inserts one otherwise, and Delete removes every match.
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
    /// Keeps each user's contact type list as one JSON row in the JsonEntity table, keyed by user id.
    /// </summary>
    public class UserContactTypeRepository : IUserContactTypeRepository
    {
        private readonly SQLiteConnection _connection;

        public UserContactTypeRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            // CreateTable leaves an existing table in place, so each repository sharing this table
            // can call it.
            _connection.CreateTable<JsonEntity>();
        }

        public void DeleteUserContactTypeListData(string userId)
        {
            var results = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserContactTypeList && t.Id == userId);
            foreach (var r in results)
            {
                _connection.Delete(r);
            }
        }

        /// <summary>
        /// The row takes the given type. Once that type differs from UserContactTypeList, Get and
        /// Delete here no longer match the row. Created is set only on insert.
        /// </summary>
        public void SaveUserContactTypeListData(string userId, IList<ContactType> response, JsonObjectType type)
        {
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserContactTypeList && t.Id == userId).FirstOrDefault();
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
        public IList<ContactType> GetUserContactTypes(string userId)
        {
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserContactTypeList && t.Id == userId).FirstOrDefault();
            // The null-coalescing step also covers a list saved as null, which is stored as the
            // JSON text null and deserializes to null.
            return (entity == null ? null : JsonConvert.DeserializeObject<List<ContactType>>(entity.ObjectData)) ?? new List<ContactType>();
        }
    }
}
