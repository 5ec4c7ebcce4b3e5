/*
 * Keeps completed-survey records in the local SQLite database as CompletedSurvey rows matched by
 * survey id and location id. The constructor must create the table before any other method runs,
 * and it retries when that fails. SaveCompletedSurvey looks for an existing row through
 * GetCompletedSurvey, then either updates that row's completion date or inserts a new row.
 * GetCompletedSurveys allows several rows per survey and keeps only the newest one for each survey
 * id.
 */
using System.Collections.Generic;
using System;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using Microsoft.AppCenter.Crashes;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using System.Linq;

namespace MelbeTo.Core
{
    public class CompletedSurveyRepository : ICompletedSurveyRepository
    {
        private readonly SQLiteConnection _connection;
        /// <summary>
        /// Opens the connection to the shared database file and makes sure the CompletedSurvey
        /// table exists. After each exception, creating the table is tried again at once, with no
        /// delay between attempts.
        /// </summary>
        public CompletedSurveyRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);

            //create the required tables if does not exisit in the local database
            int waitCount = 0;
            bool isDone = false;
            while (!isDone || waitCount > 10)
            {
                try
                {
                    _connection.CreateTable<CompletedSurvey>();
                    isDone = true;
                }
                catch(Exception ex)
                {
                    // On the tenth consecutive failure, the exception is reported to App Center
                    // Crashes with a Critical severity property and then rethrown, so construction
                    // fails.
                    waitCount++;
                    if (waitCount == 10)
                    {
                        Dictionary<string, string> props = new Dictionary<string, string> { { "Sevirity", "Critical" } };
                        Crashes.TrackError(ex, props);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the completed survey locally
        /// </summary>
        public void DeleteCompletedSurvey(long surveyId, string locationId)
        {
            // Matches on both keys, so every stored row for this survey at this location is
            // removed; nothing happens when there is none.
            var entries = _connection.Table<CompletedSurvey>().Where(data => data.LocationId == locationId && data.SurveyID == surveyId);

            foreach (var subData in entries)
            {
                _connection.Delete(subData);
            }
        }

        /// <summary>
        /// Gets the completed surveys against a location
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns></returns>
        public IDictionary<long, CompletedSurvey> GetCompletedSurveys(string locationId)
        {
            // Keyed by SurveyID; empty, never null, when the location has no rows.
            Dictionary<long, CompletedSurvey> responseList = new Dictionary<long, CompletedSurvey>();
            IList<CompletedSurvey> response = _connection.Table<CompletedSurvey>().Where(data => data.LocationId == locationId).ToList();

            if (response != null && response.Count > 0)
            {
                //First pick only the latest one because a survey can have multiple entries in the local database
                foreach(CompletedSurvey survey in response)
                {
                    if (responseList.ContainsKey(survey.SurveyID))
                    {
                        CompletedSurvey inDictSurvey = responseList[survey.SurveyID];
                        // Keeps the newest row per survey. Because of >=, a row whose
                        // CompletionDate equals the kept one replaces it. Example: rows A, B, C
                        // for survey 7 are read in that order, B is newer than A, and C ties with
                        // B, so C ends up in the dictionary.
                        if (survey.CompletionDate >= inDictSurvey.CompletionDate)
                        {
                            responseList[survey.SurveyID] = survey;
                        }
                    }
                    else
                    {
                        responseList.Add(survey.SurveyID, survey);
                    }
                }
            }

            return responseList;
        }

        /// <summary>
        /// Gets the completed survey against a location
        /// </summary>
        /// <param name="surveyId"></param>
        /// <param name="locationId"></param>
        /// <returns></returns>
        public CompletedSurvey GetCompletedSurvey(long surveyId, string locationId)
        {
            // No ordering is applied, so when a survey has several rows at this location,
            // whichever row the query yields first is returned; null when none match.
            return _connection.Table<CompletedSurvey>().Where(data => data.LocationId == locationId && data.SurveyID == surveyId).FirstOrDefault();
        }

        /// <summary>
        /// Saves the Survey Locally
        /// </summary>
        /// <param name="surveyObject"></param>
        public void SaveCompletedSurvey(CompletedSurvey surveyObject)
        {
            // Upsert keyed on survey id and location. When a row exists, only CompletionDate is
            // copied from surveyObject and its other fields are not written. Otherwise the whole
            // object is inserted.
            var surveyInDb = GetCompletedSurvey(surveyObject.SurveyID, surveyObject.LocationId);

            if (surveyInDb != null)
            {
                surveyInDb.CompletionDate = surveyObject.CompletionDate;
                _connection.Update(surveyInDb);
            }
            else
            {
                _connection.Insert(surveyObject);
            }
        }
    }
}
