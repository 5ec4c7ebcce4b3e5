/*
 * A SQLite row holding a user's position in the company, division, team, territory and location
 * hierarchy, with each level's id stored beside its name.
 */
using SQLite;
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    public class HierarchySettings : BaseEntity
    {
        /// <summary>
        /// SQLite assigns this key on insert, and it is separate from all the hierarchy ids.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string UserId { get; set; }

        public long CompanyId { get; set; }

        public long DivisionId { get; set; }

        public long TeamId { get; set; }

        public long TerritoryId { get; set; }

        public long LocationId { get; set; }

        public string CompanyName { get; set; }

        public string DivisionName { get; set; }

        public string TeamName { get; set; }

        public string TerritoryName { get; set; }

        public string LocationName { get; set; }

    }
}
