/*
 * Caches the equipment-sensor list as one JSON row in the SQLite JsonEntity table, under the fixed
 * Id "EquipmentSensor". Members implement IEquipmentSensorRepository explicitly, so callers must
 * hold the interface type to reach them. Reads select rows by ObjectType, deserialize the first
 * row whose data is not null and filter it in memory. Saving overwrites the single row, and the
 * type it stores decides whether the reads and the delete see it.
 */
using System;
using System.Collections.Generic;
using SQLite;
using MvvmCross.Plugins.Sqlite;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using System.Linq;
using Newtonsoft.Json;

namespace MelbeTo.Core.Repositories
{
    public class EquipmentSensorRepository : IEquipmentSensorRepository
    {
        private readonly SQLiteConnection _connection;

        public EquipmentSensorRepository(IMvxSqliteConnectionFactory factory)
        {
            _connection = factory.GetConnection(Constants.SQLITE_DB_FILE);

            _connection.CreateTable<JsonEntity>();
        }

        /// <summary>
        /// Deletes every row typed EquipmentSensor, including rows under other Ids.
        /// </summary>
        void IEquipmentSensorRepository.DeleteEquipmentSensors()
        {
            var datas = _connection.Table<JsonEntity>().Where(data => data.ObjectType == JsonObjectType.EquipmentSensor);
            foreach (var data in datas)
            {
                _connection.Delete(data);
            }
        }

      
        /// <summary>
        /// Returns only that location's sensors, as an empty list if there are none. Null means no
        /// row has data.
        /// </summary>
        IList<EquipmentSensor> IEquipmentSensorRepository.GetEquipmentSensors(long LocationId)
        {
            var responses = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.EquipmentSensor);
            foreach (var response in responses)
            {
                var _data = JsonConvert.DeserializeObject<IList<EquipmentSensor>>(response.ObjectData);

                if (_data != null)
                {
                    return _data.Where(s => s.LocationId == LocationId).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Both the location and the sensor id must match. The result is the first such sensor in
        /// stored order, or null.
        /// </summary>
        EquipmentSensor IEquipmentSensorRepository.GetEquipmentSensor(long LocationID, int SensorId)
        {
            var responses = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.EquipmentSensor);
            foreach (var response in responses)
            {
                var _data = JsonConvert.DeserializeObject<IList<EquipmentSensor>>(response.ObjectData);

                if (_data != null)
                {
                    return _data.Where(s => s.LocationId == LocationID && s.SensorId == SensorId).FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// Ignores location, so when several locations share a sensor id, the earliest one in the
        /// list wins.
        /// </summary>
        EquipmentSensor IEquipmentSensorRepository.GetEquipmentSensor(int SensorId)
        {
            var responses = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.EquipmentSensor);
            foreach (var response in responses)
            {
                var _data = JsonConvert.DeserializeObject<IList<EquipmentSensor>>(response.ObjectData);

                if (_data != null)
                {
                    return _data.Where(s => s.SensorId == SensorId).FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first row's list unfiltered, or null when no row exists.
        /// </summary>
        IList<EquipmentSensor> IEquipmentSensorRepository.GetEquipmentSensors()
        {
            var responses = _connection.Table<JsonEntity>().Where(response => response.ObjectType == JsonObjectType.EquipmentSensor);
            foreach (var response in responses)
            {
                return JsonConvert.DeserializeObject<IList<EquipmentSensor>>(response.ObjectData);
            }
            return null;
        }

        void IEquipmentSensorRepository.SaveEquipmentSensors(IList<EquipmentSensor> response, JsonObjectType type)
        {
            // Looks up by Id, not type, so the same row is reused whatever type was stored before.
            // Created keeps its first-insert time when the row is updated.
            var entity = _connection.Table<JsonEntity>().Where(t => t.Id == "EquipmentSensor").FirstOrDefault();
            if (entity != null)
            {
                entity.ObjectData = JsonConvert.SerializeObject(response);
                entity.ObjectType = type;
                _connection.Update(entity);
            }
            else
            {
                entity = new JsonEntity { Id = "EquipmentSensor", ObjectType = type, ObjectData = JsonConvert.SerializeObject(response), Created = DateTime.Now };
                _connection.Insert(entity);
            }
        }
    }


}
