/*
 * Stores and reads survey question containers as JSON rows in the shared JsonEntity table, keyed
 * by the survey id as text. Saving updates the row found for that id or inserts a new one, and
 * reading deserializes it back. GetQuestion has no index by question, so it deserializes each
 * stored container in turn until one holds the id.
 */
using System;
using System.Linq;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using Newtonsoft.Json;

namespace MelbeTo.Core
{
    /// <summary>
    /// Keeps each survey's question container as one JSON row in the JsonEntity table, keyed by
    /// survey id.
    /// </summary>
    public class QuestionRepository : IQuestionRepository
    {
        private readonly SQLiteConnection _connection;

        public QuestionRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            _connection.CreateTable<JsonEntity>();
        }

        public void DeleteQuestions(long surveyId)
        {
            // Row ids are strings, so the numeric survey id becomes its decimal text, for example
            // 17 becomes "17", to match the key SaveQuestions writes.
            var id = surveyId.ToString();
            var results = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.QuestionAnswersInitData && t.Id == id);
            foreach (var r in results)
            {
                _connection.Delete(r);
            }
        }

        public void SaveQuestions(QuestionAnswersInitData response, JsonObjectType type)
        {
            // The lookup is by the QuestionAnswersInitData type and the survey id; the type the
            // caller passes is only what gets written into the row.
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.QuestionAnswersInitData && t.Id == response.SurveyId).FirstOrDefault();
            if (entity != null)
            {
                entity.ObjectData = JsonConvert.SerializeObject(response);
                entity.ObjectType = type;
                _connection.Update(entity);
            }
            else
            {
                entity = new JsonEntity { Id = response.SurveyId, ObjectType = type, ObjectData = JsonConvert.SerializeObject(response), Created = DateTime.Now };
                _connection.Insert(entity);
            }
        }

        /// <summary>
        /// Null when nothing is stored for the survey.
        /// </summary>
        public QuestionAnswersInitData GetQuestions(string surveyId)
        {
            var entity = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.QuestionAnswersInitData && t.Id == surveyId).FirstOrDefault();
            return entity == null ? null : JsonConvert.DeserializeObject<QuestionAnswersInitData>(entity.ObjectData);
        }

        /// <summary>
        /// Looks through every stored survey's questions; null when no question has this id.
        /// </summary>
        public Question GetQuestion(long questionID)
        {
            // Question ids are compared as text, so 42 is looked for as "42"; when several surveys
            // hold that id, the first row in table order wins.
            var id = questionID.ToString();
            foreach (var entity in _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.QuestionAnswersInitData))
            {
                var data = JsonConvert.DeserializeObject<QuestionAnswersInitData>(entity.ObjectData);
                // A row whose JSON is null or has no question list is passed over instead of
                // failing.
                var question = data == null || data.QuestionList == null ? null : data.QuestionList.FirstOrDefault(q => q.QuestionId == id);
                if (question != null)
                {
                    return question;
                }
            }
            return null;
        }
    }
}
