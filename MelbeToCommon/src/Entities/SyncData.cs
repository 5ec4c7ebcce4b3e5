/*
 * A SQLite row that stores one named string value for a user, with nullable created and updated
 * times. Id is assigned on insert.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace MelbeTo.Common.Entities
{
    public class SyncData : BaseEntity
    {
		[PrimaryKey, AutoIncrement]
		public virtual int Id { get; set;}
 		public string UserId { get; set; }
		public string UserName { get; set; }
		
        public virtual string Name { get; set; }

        public virtual string Value { get; set; }

        public virtual DateTime? DateCreated { get; set; }

        public virtual DateTime? DateUpdated { get; set; }
    }
}
