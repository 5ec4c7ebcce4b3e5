/*
 * Stores each user's category list as serialized JSON in the shared JsonEntity table and reads it
 * back. Every query filters on the UserCategoryList object type plus the user id. Save overwrites
 * the matching row in place and inserts only when there is none, and GetCategory builds on
 * GetCategoryList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using Newtonsoft.Json;

namespace MelbeTo.Core
{
    /// <summary>
    /// Keeps each user's category list as one JSON row in the JsonEntity table, keyed by user id.
    /// </summary>
    public class UserCategoryRepository : IUserCategoryRepository
    {
        private readonly SQLiteConnection _connection;

        public UserCategoryRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            _connection.CreateTable<JsonEntity>();
        }

        public void DeleteCategoryListData(string userId)
        {
            var results = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserCategoryList && t.Id == userId);
            foreach (var r in results)
            {
                _connection.Delete(r);
            }
        }

        /// <summary>
        /// The type argument is written to the row, but the lookups here match only
        /// UserCategoryList. A row saved with another type is therefore no longer found by this
        /// class. Created is set on insert and left unchanged on update.
        /// </summary>
        public void SaveCategoryListData(string userId, IList<UserCategoryDetails> response, JsonObjectType type)
        {
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserCategoryList && t.Id == userId).FirstOrDefault();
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
        /// Null when the user has no category list stored.
        /// </summary>
        public IList<UserCategoryDetails> GetCategoryList(string userId)
        {
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserCategoryList && t.Id == userId).FirstOrDefault();
            // A list saved as null is stored as the JSON text null and comes back as null, the
            // same as when no row exists.
            return entity == null ? null : JsonConvert.DeserializeObject<List<UserCategoryDetails>>(entity.ObjectData);
        }

        /// <summary>
        /// The category whose CategoryId is the given id, or null.
        /// </summary>
        public UserCategoryDetails GetCategory(string userId, long surveyId)
        {
            var categories = GetCategoryList(userId);
            // surveyId is compared with each CategoryId.
            return categories == null ? null : categories.FirstOrDefault(c => c.CategoryId == surveyId);
        }
    }
}
