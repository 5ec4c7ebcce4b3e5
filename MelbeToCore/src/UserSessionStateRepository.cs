/*
 * Persists each user's session state as a JSON row in the shared JsonEntity table, keyed by the
 * state's UserId and tagged with the UserSessionState object type. Reads deserialize leniently and
 * return only a state whose UserId matches the one asked for, reporting mismatches and failures to
 * App Center. Saves update existing rows and retry while the database reports it is busy. On other
 * errors they fall back to deleting the user's rows and inserting a fresh one. Deletes remove
 * every row for the state's UserId.
 */
using MelbeTo.Common;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using Newtonsoft.Json;
using System.Diagnostics;
using Microsoft.AppCenter.Crashes;
using System;
using MelbeTo.Common.Entities;
using System.Collections.Generic;
using System.Linq;

namespace MelbeTo.Core
{
    public class UserSessionStateRepository : IUserSessionStateRepository
    {

        private readonly SQLiteConnection _connection;

        public UserSessionStateRepository(IMvxSqliteConnectionFactory factory)
        {
            // Both repositories open the same "melbeto.sql" file and share the JsonEntity table,
            // told apart by ObjectType and Id.
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            _connection.CreateTable<JsonEntity>();
        }

        public void DeleteUserSessionState(UserSessionState userSessionState)
        {
            // Matches on the state's UserId only, so every stored row for that user is removed,
            // whatever session data it holds.
            var results = _connection.Table<JsonEntity>().Where(data => data.ObjectType == JsonObjectType.UserSessionState && data.Id == userSessionState.UserId);
            foreach (var r in results)
            {
                _connection.Delete(r);
            }
        }

        public UserSessionState GetUserSessionState(string userId)
        {
            try
            {
                var result = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.UserSessionState && response.Id == userId);
                foreach (var r in result)
                {
                    using (var stringReader = new System.IO.StringReader(r.ObjectData))
                    using (var jsonReader = new JsonTextReader(stringReader))
                    {
                        // Unknown JSON members and null values are skipped, so stored JSON that
                        // lacks some fields or carries extra ones still loads, with defaults for
                        // the absent fields.
                        var settings = new JsonSerializerSettings
                        {
                            MissingMemberHandling = MissingMemberHandling.Ignore,
                            NullValueHandling = NullValueHandling.Ignore
                        };
                        var serializer = JsonSerializer.Create(settings);
                        var obj =
                            serializer.Deserialize<UserSessionState>(jsonReader);
                        // A row that deserializes to null or to a different UserId is reported as
                        // critical and skipped; the loop moves on to the next row, and null is
                        // returned if none matches.
                        if (obj != null && obj.UserId == userId)
                            return obj;
                        else
                        {
                            Exception ex = new Exception("The user does not match the user data in the database");
                            Dictionary<string, string> properties = new Dictionary<string, string>();
                            properties.Add("Sevirity", "Critical");
                            Crashes.TrackError(ex, properties);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any query or parse failure is reported with its message and stack trace folded
                // into a new exception, and the original exception is then rethrown to the caller.
                Exception newExp = new Exception("Unable to load usersessionstate - " + ex.Message + " - " + ex.StackTrace);
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("Sevirity", "Critical");
                Crashes.TrackError(newExp, properties);
                throw ex;
            }
            return null;
        }

        public void SaveUserSessionState(UserSessionState response, JsonObjectType type)
        {
            // Only rows of type UserSessionState are matched, but new rows are inserted with the
            // given type, so a different type would not be found by later calls.
            var results = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserSessionState && t.Id == response.UserId);
            // Count runs its own query before the rows are enumerated; with no matching row the
            // state is inserted as a new row instead.
            if (results != null && results.Count() > 0)
            {
                foreach (var r in results)
                {
                    int count = 0;
                    bool shouldContinue = false;
                    // Each row is retried until an update or the fallback reinsert succeeds, since
                    // the flag is set only on success.
                    while(!shouldContinue || count > 10)
                    {
                        try
                        {
                            r.ObjectData = JsonConvert.SerializeObject(response);
                            _connection.Update(r);
                            shouldContinue = true;
                        }
                        catch (Exception ex)
                        {
                            
                            // Only an exception whose message is exactly "Busy" counts as a retry.
                            // On the tenth such failure the error is reported and the whole method
                            // returns, leaving this row and any later ones unsaved. For example,
                            // nine Busy failures followed by a success still save the state.
                            if (ex.Message.Equals("Busy"))
                            {
                                count++;
                                if (count == 10)
                                {
                                    Dictionary<string, string> properties = new Dictionary<string, string>();
                                    properties.Add("Sevirity", "Critical");
                                    Crashes.TrackError(ex, properties);
                                    return;
                                }
                            }
                            else
                            {
                                Exception newExp = new Exception("Unable to save usersessionstate database - " + ex.Message + " - " + ex.StackTrace);
                                Dictionary<string, string> properties = new Dictionary<string, string>();
                                properties.Add("Sevirity", "Critical");
                                Crashes.TrackError(newExp, properties);
                                //delete everything and insert new
                                try
                                {
                                    // Any other error replaces the stored data: all of the user's
                                    // rows are deleted, and one new row is inserted with the given
                                    // type and the current local time, which also ends the retry
                                    // loop.
                                    DeleteUserSessionState(response);
                                    var entity = new JsonEntity
                                    {
                                        Id = response.UserId,
                                        ObjectType = type,
                                        ObjectData = JsonConvert.SerializeObject(response),
                                        Created = DateTime.Now
                                    };
                                    _connection.Insert(entity);
                                    shouldContinue = true;
                                }
                                catch (Exception deleteEx)
                                {
                                    // If the replacement fails too, the failure is reported with
                                    // the inner message and stack trace, and pending crash reports
                                    // are purged before the exception is thrown.
                                    Exception ex1 = new Exception("Failed deleting and reinserting database - " + deleteEx.Message + " - " + deleteEx.StackTrace);
                                    Dictionary<string, string> properties1 = new Dictionary<string, string>();
                                    properties1.Add("Sevirity", "Critical");
                                    Crashes.TrackError(ex1, properties1);
                                    //purge pending crash reports
                                    Xamarin.Insights.PurgePendingCrashReports().Wait();
                                    // The caller is told the session state was not saved.
                                    throw ex1;
                                }
                            }


                        }
                    }

                }

            }
            else
            {
                // First save for this user: the row is created with the given type and its Created
                // time set to the current local time.
                var entity = new JsonEntity
                {
                    Id = response.UserId,
                    ObjectType = type,
                    ObjectData = JsonConvert.SerializeObject(response),
                    Created = DateTime.Now
                };
                _connection.Insert(entity);
            }
        }
    }
}
