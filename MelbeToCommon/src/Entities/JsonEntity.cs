/*
 * BaseEntity is an empty marker base. JsonEntity is a SQLite row that holds one object's data as a
 * string, tagged by JsonObjectType and a creation time.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    [JsonObject]
    public class BaseEntity
    {
    }

    public class JsonEntity : BaseEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Key { get; set; }


        public string Id { get; set; }
        
        public JsonObjectType ObjectType { get; set; }

        public string ObjectData { get; set; }

        public DateTime Created { get; set; }

        public JsonEntity()
        {
        }
    }
}
