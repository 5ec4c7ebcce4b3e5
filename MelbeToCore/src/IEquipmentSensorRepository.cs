using System.Collections.Generic;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls Sensor objects from the database
    /// </summary>
    public interface IEquipmentSensorRepository
    {
        /// <summary>
        /// Deletes the Sensor list from the database
        /// </summary>
        void DeleteEquipmentSensors();
        
        /// <summary>
        /// Save the Sensor list to the database
        /// </summary>
        /// <param name="response"></param>
        /// <param name="type"></param>
        void SaveEquipmentSensors(IList<EquipmentSensor> response, Common.JsonObjectType type);

        /// <summary>
        /// Gets the Sensor list from the database
        /// </summary>
        /// <returns></returns>
        IList<EquipmentSensor> GetEquipmentSensors();

		/// <summary>
		/// Gets the sensors for one location.
		/// </summary>
		IList<EquipmentSensor> GetEquipmentSensors(long LocationId);

		/// <summary>
		/// Gets a sensor by location and sensor id.
		/// </summary>
		EquipmentSensor GetEquipmentSensor(long LocationID, int SensorId);

		/// <summary>
		/// Gets a sensor by sensor id alone.
		/// </summary>
		EquipmentSensor GetEquipmentSensor(int SensorId);



    }
}
