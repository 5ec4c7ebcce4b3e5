/*
 * A JSON-serializable entity that carries only a URL string.
 */
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    public class MediaEntity:BaseEntity
    {
        public MediaEntity() { }

        public string URL { get; set; }
    }
}
