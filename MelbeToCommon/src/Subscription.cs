/*
 * Links a user id to the list of feature names enabled for that user, stored under an
 * auto-incremented SQLite ID.
 */
using System.Collections.Generic;
using SQLite;
using MelbeTo.Common.Entities;

namespace MelbeTo.Common
{
    public class Subscription : BaseEntity
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        public string UserId { get; set; }

        public IList<string> Features { get; set; } 
    }
}
