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
    /// Keeps the persisted answers of one location, territory and survey as one JSON list row in
    /// the JsonEntity table, typed PersistedAnswer.
    /// </summary>
    public class PersistedAnswerRepository : IPersistedAnswerRepository
    {
        private readonly SQLiteConnection _connection;

        public PersistedAnswerRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            _connection.CreateTable<JsonEntity>();
        }

        /// <summary>
        /// Never null: an empty list when nothing is saved, so callers can add to it.
        /// </summary>
        public IList<PersistedAnswer> PersistedAnswersBySurveyId(long LocationId, long TerritoryId, string SurveyId)
        {
            var entity = GetEntity(Key(LocationId, TerritoryId, SurveyId));
            return (entity == null ? null : JsonConvert.DeserializeObject<List<PersistedAnswer>>(entity.ObjectData)) ?? new List<PersistedAnswer>();
        }

        /// <summary>
        /// Replaces the saved answer with the same location, territory, survey and question, or adds it.
        /// </summary>
        public void Save(PersistedAnswer data)
        {
            var answers = PersistedAnswersBySurveyId(data.LocationId, data.TerritoryId, data.SurveyId);
            answers.Remove(data);
            answers.Add(data);
            Write(data, answers);
        }

        public void Delete(PersistedAnswer data)
        {
            var answers = PersistedAnswersBySurveyId(data.LocationId, data.TerritoryId, data.SurveyId);
            if (answers.Remove(data))
            {
                Write(data, answers);
            }
        }

        private static string Key(long locationId, long territoryId, string surveyId)
        {
            return locationId + "/" + territoryId + "/" + surveyId;
        }

        private JsonEntity GetEntity(string id)
        {
            return _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.PersistedAnswer && t.Id == id).FirstOrDefault();
        }

        private void Write(PersistedAnswer data, IList<PersistedAnswer> answers)
        {
            var id = Key(data.LocationId, data.TerritoryId, data.SurveyId);
            var entity = GetEntity(id);
            if (entity != null)
            {
                entity.ObjectData = JsonConvert.SerializeObject(answers);
                _connection.Update(entity);
            }
            else
            {
                entity = new JsonEntity { Id = id, ObjectType = JsonObjectType.PersistedAnswer, ObjectData = JsonConvert.SerializeObject(answers), Created = DateTime.Now };
                _connection.Insert(entity);
            }
        }
    }
}
