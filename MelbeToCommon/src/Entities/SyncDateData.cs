using System;
using SQLite;

namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// Stores the last sync point for one data kind. DeleteFlag marks a row as detagged rather than
    /// deleting it.
    /// </summary>
    public class SyncDateData : BaseEntity
    {
        /// <summary>
        /// The Id for the sync-date (one each for location, territory, survey, question)
        /// </summary>
        [AutoIncrement]
        [PrimaryKey]
        public virtual long Id { get; set; }

        /// <summary>
        /// The name of the sync-date
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Date of creation
        /// </summary>
        public virtual DateTime? DateCreated { get; set; }

        /// <summary>
        /// Date of last update
        /// </summary>
        public virtual DateTime? DateUpdated { get; set; }

        /// <summary>
        /// Flag whether or not this sync-date has been detagged
        /// </summary>
        public virtual bool DeleteFlag { get; set; }
    }
}
