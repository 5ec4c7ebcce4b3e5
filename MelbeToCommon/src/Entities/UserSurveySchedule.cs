using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// All members must appear in JSON, including the id fields and DeleteFlag.
    /// </summary>
    [JsonObject(ItemRequired = Required.Always)]
    public class UserSurveySchedule
    {
        /// <summary>
        /// Get or set the schedule id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Get or set the survey id
        /// </summary>
        public long SurveyId { get; set; }
        /// <summary>
        /// Get or set the company id
        /// </summary>
        public long CompanyId { get; set; }
        /// <summary>
        /// Get or set the start time
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// Get or set the end time
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// Get or set the sort order
        /// </summary>
        public int SortOrder { get; set; }
        /// <summary>
        /// Get or set the interval
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// Get or set the delete flag
        /// </summary>
        public bool DeleteFlag { get; set; }
    }

}
