/*
 * Flattens one path through the hierarchy, from company down to a single location, with each
 * level's id and name plus the location's store number. It mirrors the level fields of
 * HierarchySettings.
 */
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    public class UserMappingNode
    {

        public virtual long CompanyId { get; set; }

        public virtual string CompanyName { get; set; }

        public virtual long DivisionId { get; set; }

        public virtual string DivisionName { get; set; }

        public virtual long TeamId { get; set; }

        public virtual string TeamName { get; set; }

        public virtual long TerritoryId { get; set; }

        public virtual string TerritoryName { get; set; }

        public virtual long LocationId { get; set; }

        public virtual string LocationName { get; set; }

        public virtual string LocationStoreNumber { get; set; }
    }
}
