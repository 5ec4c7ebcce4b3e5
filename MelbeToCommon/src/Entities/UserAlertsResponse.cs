using System.Collections.Generic;

namespace MelbeTo.Common.Entities
{
    public class UserAlertsResponse
    {
        public List<TerritoryAlertInfo> TerritoryAlerts { get; set; }
    }

    /// <summary>
    /// Version is a ulong, so it must be compared as an unsigned number.
    /// </summary>
    public class TerritoryAlertInfo
    {
        /// <summary>
        /// the id of the territory
        /// </summary>
        public string TerritoryId { get; set; }

        /// <summary>
        /// the unique update version of the alerts package
        /// </summary>
        public ulong Version { get; set; }

        /// <summary>
        /// the list of alerts
        /// </summary>
        public List<AlertInfo> Alerts { get; set; }
    }

    /// <summary>
    /// Each alert has its own Version, separate from the version of the territory package that
    /// contains it.
    /// </summary>
    public class AlertInfo
    {
        public string AlertId { get; set; }
        public string AlertText { get; set; }
        /// <summary>
        /// the id of the specified location
        /// </summary>
        public string LocationId { get; set; }
        /// <summary>
        /// the unique update version of this alert
        /// </summary>
        public ulong Version { get; set; }
    }
}
