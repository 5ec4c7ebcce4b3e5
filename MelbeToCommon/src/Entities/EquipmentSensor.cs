/*
 * Public fields describe one sensor at a location, with optional minimum and maximum temperatures.
 */
namespace MelbeTo.Common.Entities
{
    public class EquipmentSensor
    {
        public int SensorId;
        public string SensorName;
        public double? MinTemperature;
        public double? MaxTemperature;
        public long LocationId;
    }
}
