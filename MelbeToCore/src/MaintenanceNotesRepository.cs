/*
 * Keeps the whole maintenance-note list as one JSON row in a SQLite JsonEntity table, under the
 * fixed Id "MaintenanceNotes". Reads select rows by ObjectType, deserialize the first row with
 * usable data and filter it in memory by location, question and product. Saving overwrites that
 * single row. Because reads go by type and saves go by Id, the type passed to the save decides
 * whether later reads see the data.
 */
using System;
using System.Collections.Generic;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using System.Linq;
using Newtonsoft.Json;

namespace MelbeTo.Core
{
    public class MaintenanceNotesRepository : IMaintenanceNotesRepository
    {
        private readonly SQLiteConnection _connection;

        public MaintenanceNotesRepository(IMvxSqliteConnectionFactory factory)
        {
            // The connection comes from the shared database file. Creating the table here lets
            // every later query run on a first launch, before any save.
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE);

            _connection.CreateTable<JsonEntity>();
        }

        public void DeleteMaintenanceNotesListData()
        {
            // Removes every row tagged MaintenanceNotes, whatever its Id, so a row saved under
            // another key with this type goes too.
            var datas = _connection.Table<JsonEntity>().Where(data => data.ObjectType == JsonObjectType.MaintenanceNotes);
            foreach (var data in datas)
            {
                _connection.Delete(data);
            }
        }


        /// <summary>
        /// Returns the first matching row's list unchanged, or null when no row is stored.
        /// </summary>
        public IList<MaintenanceNote> GetMaintenanceNotes()
        {
            var responses = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.MaintenanceNotes);
            foreach (var response in responses)
            {
                return JsonConvert.DeserializeObject<IList<MaintenanceNote>>(response.ObjectData);
            }
            return null;
        }


        /// <summary>
        /// Rows whose JSON gives null are skipped. The first non-null list decides the result, so
        /// no match there gives an empty list rather than null. Null comes back only when no row
        /// has data.
        /// </summary>
        public IList<MaintenanceNote> GetMaintenanceNotes(long LocationID, long QuestionId, long ProductId)
        {
            var responses = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.MaintenanceNotes);
            foreach (var response in responses)
            {
                var _data = JsonConvert.DeserializeObject<IList<MaintenanceNote>>(response.ObjectData);

                if (_data != null)
                {
                    return _data.Where(s => s.LocationId == LocationID
                                                                     && s.QuestionId == QuestionId
                                                                     && s.ProductId == ProductId)
                                                                     .ToList();
                }
            }
            return null;
        }



        /// <summary>
        /// Works the same way as the filtered list read but gives the first note in stored order,
        /// or null.
        /// </summary>
        public MaintenanceNote GetMaintenanceNote(long LocationID, long QuestionId, long ProductId)
        {
            var responses = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.MaintenanceNotes);
            foreach (var response in responses)
            {
                var _data = JsonConvert.DeserializeObject<IList<MaintenanceNote>>(response.ObjectData);

                if (_data != null)
                {
                    return _data.Where(s => s.LocationId == LocationID
                                                                     && s.QuestionId == QuestionId
                                                                     && s.ProductId == ProductId)
                                                                     .FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// Upsert by fixed Id: a second save overwrites the list instead of adding a row. The type
        /// passed in is what later queries filter on, so a type other than MaintenanceNotes hides
        /// the data from this repository's reads and deletes.
        /// </summary>
        public void SaveMaintenanceNotesData(IList<MaintenanceNote> response, JsonObjectType type)
        {
            var entity = _connection.Table<JsonEntity>().Where(t => t.Id == "MaintenanceNotes").FirstOrDefault();
            if (entity != null)
            {
                entity.ObjectData = JsonConvert.SerializeObject(response);
                entity.ObjectType = type;
                _connection.Update(entity);
            }
            else
            {
                // Created is set only on insert. Updates keep the first save's time.
                entity = new JsonEntity { Id = "MaintenanceNotes", ObjectType = type, ObjectData = JsonConvert.SerializeObject(response), Created = DateTime.Now };
                _connection.Insert(entity);
            }
        }
    }


}
