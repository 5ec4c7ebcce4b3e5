/*
 * Stores each user's survey list as one Newtonsoft.Json blob in a JsonEntity row, identified by
 * the user id and the UserSurveyList object type. Each reader deserializes the whole list on every
 * call, except the hierarchy-filtered GetSurveys. That method first uses the AllSurveys list held
 * on the shared AppContext and loads it from the database only when it is null. SaveSurveyListData
 * does not update that cached list.
 */
using MvvmCross.Platform;
using MelbeTo.Core.Helpers;
using System.Collections.Generic;
using System;
using MelbeTo.Common.Entities;
using MelbeTo.Common;
using System.Linq;
using MvvmCross.Plugins.Sqlite;
using Newtonsoft.Json;
using SQLite;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core
{
    public class UserSurveyRepository : IUserSurveyRepository
    {
        private readonly SQLiteConnection _connection;

        /// <summary>
        /// creates an instance for the object
        /// </summary>
        /// <param name="factory"></param>
        public UserSurveyRepository(IMvxSqliteConnectionFactory factory)
        {
            // Creates the JsonEntity table with no retry, so a failure here escapes the
            // constructor.
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);

            //create the required tables if does not exisit in the local database
            _connection.CreateTable<JsonEntity>();

        }

        /// <summary>
        /// Removes every UserSurveyList row for the user; deleting inside the loop relies on the query
        /// materialising before the first delete.
        /// </summary>
        public void DeleteSurveyListData(string userId)
        {
            var entries = _connection.Table<JsonEntity>().Where(data => data.ObjectType == JsonObjectType.UserSurveyList && data.Id == userId);

            foreach (var subData in entries)
            {
                _connection.Delete(subData);
            }
        }

        public IList<UserSurveyDetails> GetSurveys(string userId)
        {
            // Only the first matching row is deserialized and returned; null when the user has no
            // row.
            var entries = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.UserSurveyList && response.Id == userId);

            foreach(var obj in entries)
            {
                return JsonConvert.DeserializeObject<IList<UserSurveyDetails>>(obj.ObjectData);
            }

            return null;
        }

        public IList<UserSurveyDetails> GetSurveys(string userId, HierarchySettings hs)
        {
            IList<UserSurveyDetails> filteredSurveys = new List<UserSurveyDetails>();
            // The app-wide cached list, when set, is used instead of the database.
            IList<UserSurveyDetails> allSurveys = AppContext.GetAppContext().AllSurveys;

            if (allSurveys == null)
            {
                var entries = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.UserSurveyList && response.Id == userId);

                // Unlike the unfiltered overload, every matching row is deserialized and the last
                // one read wins. The result is cached even when it is null.
                foreach (var obj in entries)
                {
                    allSurveys = JsonConvert.DeserializeObject<IList<UserSurveyDetails>>(obj.ObjectData);
                }
                AppContext.GetAppContext().AllSurveys = allSurveys;
            }

            if (allSurveys != null)
            {
                // The five passes are concatenated without removing duplicates, so a survey that
                // matches both its company tag and its team tag appears twice. Each pass also
                // requires the current time to fall within FromDate and ToDate, both inclusive.
                filteredSurveys.AddRange(allSurveys.Where(s => s.IsSurveyInTags(hs.CompanyId, TagType.COMPANY) && s.FromDate <= DateTime.Now && s.ToDate >= DateTime.Now).ToList());

                filteredSurveys.AddRange(allSurveys.Where(s => s.IsSurveyInTags(hs.DivisionId, TagType.DIVISION) && s.FromDate <= DateTime.Now && s.ToDate >= DateTime.Now).ToList());

                filteredSurveys.AddRange(allSurveys.Where(s => s.IsSurveyInTags(hs.TeamId, TagType.TEAM) && s.FromDate <= DateTime.Now && s.ToDate >= DateTime.Now).ToList());

                filteredSurveys.AddRange(allSurveys.Where(s => s.IsSurveyInTags(hs.TerritoryId, TagType.TERRITORY) && s.FromDate <= DateTime.Now && s.ToDate >= DateTime.Now).ToList());

                // The location pass receives the location id as text, together with the territory,
                // team and division ids.
                filteredSurveys.AddRange(allSurveys.Where(s => s.IsSurveyInLocation(hs.LocationId.ToString(), hs.TerritoryId, hs.TeamId, hs.DivisionId) && s.FromDate <= DateTime.Now && s.ToDate >= DateTime.Now).ToList());

                return filteredSurveys;
            }
            // Reached only when neither the cache nor the database holds a list. When a list
            // exists but nothing matches, an empty list is returned instead.
            return null;
        }

        public UserSurveyDetails GetSurvey(string userId, long surveyId)
        {
            var entries = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.UserSurveyList && response.Id == userId);

            foreach (var obj in entries)
            {
                // A row whose JSON deserializes to null is skipped. Otherwise the first such row
                // decides, returning the survey with this id or null.
                IList<UserSurveyDetails> survey = JsonConvert.DeserializeObject<IList<UserSurveyDetails>>(obj.ObjectData);
                if (survey != null)
                    return survey.Where(s => s.SurveyId == surveyId).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Saves the survey list of a user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="response"></param>
        /// <param name="type"></param>
        public void SaveSurveyListData(string userId, IList<UserSurveyDetails> response, JsonObjectType type)
        {
            // Looks up only UserSurveyList rows, but the update writes the caller's type; saving with
            // another type leaves a row this lookup will not find next time, so a second row is
            // inserted.
            var data = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserSurveyList && t.Id == userId).FirstOrDefault();

            // Overwrites the stored JSON in place; Created keeps its first-insert value.
            if (data != null)
            {
                data.ObjectData = JsonConvert.SerializeObject(response);
                data.ObjectType = type;
                _connection.Update(data);
            }
            else
            {
                // Created is stamped with local time only on this first insert.
                data = new JsonEntity
                {
                    Id = userId,
                    ObjectType = type,
                    ObjectData = JsonConvert.SerializeObject(response),
                    Created = DateTime.Now
                };
                _connection.Insert(data);
            }

        }

    }
}
