/*
 * Keeps each user's location list as one JSON row in the SQLite JsonEntity table, keyed by user Id
 * and tagged with the UserLocationList object type. Saving serializes the list into that row, and
 * reading deserializes it and sorts it by name. The other operations build on that read: one
 * publishes the list through the MvvmCross messenger, and one derives a company Id from its first
 * location.
 */
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using System.Collections.Generic;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using Newtonsoft.Json;
using MelbeTo.Core.Helpers;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using System.Linq;
using System;
using Microsoft.AppCenter.Crashes;

namespace MelbeTo.Core
{
    public class UserLocationRepository : IUserLocationRepository
    {
        private readonly SQLiteConnection _connection;

        public UserLocationRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE, true);
            // CreateTable makes sure the JsonEntity table exists, so the queries below also work
            // on a new database file.
            _connection.CreateTable<JsonEntity>();
        }

        public void DeleteUserLocationListData(string userId)
        {
            // Removes every row of this user and type; if none match, nothing happens.
            var results = _connection.Table<JsonEntity>().Where(data => data.ObjectType == JsonObjectType.UserLocationList && data.Id == userId);
            foreach (var r in results)
            {
                _connection.Delete(r);
            }
        }

        public IList<UserLocation> GetUserLocations(string userId)
        {
            var results = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.UserLocationList && response.Id == userId);
            foreach (var r in results)
            {
                // The first row that deserializes is returned; a row that throws is reported to
                // App Center as a warning and the next row is tried, and null comes back when no
                // row is readable.
                try
                {
                    return JsonConvert.DeserializeObject<IList<UserLocation>>(r.ObjectData).OrderBy(s => s.Name).ToList();
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("Sevirity", "Warning");
                    Crashes.TrackError(ex, properties);
                }

            }
            return null;
        }

        public async void LoadUserLocations(string userId)
        {
            // The body has no await, so the query and publish run synchronously on the caller's
            // thread; subscribers get a null list when nothing is stored.
            IList<UserLocation> locations = GetUserLocations(userId);
            var messenger = Mvx.Resolve<IMvxMessenger>();
            var message = new LocationLoadedMessage(this, locations);
            messenger.Publish(message);
        }

        public long GetUserCompanyID(string userId)
        {
            long companyId = 0;
            IList<UserLocation> userLocations = GetUserLocations(userId);
            if (userLocations != null) {
                // Lists come back sorted by name, so for locations "Bay" and "Alpha" the Id comes
                // from "Alpha"; a missing list, an empty list or a null TagList leaves the result
                // at 0.
                UserLocation userLocation = userLocations.FirstOrDefault();
                if (userLocation != null && userLocation.TagList != null) {
                    companyId = userLocation.GetCompanyId();
                }
            }
            return companyId;
        }

        public void SaveUserLocationListData(string userId,IList<UserLocation> response, JsonObjectType type)
        {
            // Lookup is by UserLocationList type, yet the row's type is overwritten with the given
            // one, so saving with another type makes the row invisible to later reads here.
            var result = _connection.Table<JsonEntity>().Where(t => t.ObjectType == JsonObjectType.UserLocationList && t.Id == userId).FirstOrDefault();
            // An existing row is rewritten in place and keeps its Id and Created time; otherwise a
            // new row is inserted stamped with the current local time.
            if (result != null)
            {
                result.ObjectData = JsonConvert.SerializeObject(response);
                result.ObjectType = type;
                _connection.Update(result);
                return;
            }
            var entity = new JsonEntity
            {
                Id = userId,
                ObjectType = type,
                ObjectData = JsonConvert.SerializeObject(response),
                Created = DateTime.Now
            };
            _connection.Insert(entity);
        }
    }
}
