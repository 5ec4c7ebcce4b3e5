/*
 * Bundles one user's data in a single object: contact and event types, locations, surveys,
 * subscription, products, categories, maintenance notes, equipment sensors and an optional
 * temperature timer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    public class UserTaggingInitData:BaseEntity
    {
        public string UserId { get; set; }

        public List<Entities.ContactType> ContactTypeList { get; set; }

        public List<EventType> EventTypeList { get; set; }

        public List<UserLocation> LocationList { get; set; }

        public List<UserSurveyDetails> SurveyList { get; set; }
        
        public Subscription Subscription { get; set; }

        public List<UserProductDetails> ProductList { get; set; }
        
        public List<UserCategoryDetails> CategoryList { get; set; }

        public List<MaintenanceNote> MaintenanceNotes { get; set; }

        public int? TemperatureTimer { get; set; }

        public List<EquipmentSensor> EquipmentSensors { get; set; }
    }
}
