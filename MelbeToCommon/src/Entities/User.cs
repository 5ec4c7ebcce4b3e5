/*
 * Pairs a user id with its authentication ticket string.
 */
using SQLite;
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    public class User : BaseEntity
    {
        public string UserId { get; set; }

        public string AuthenticationTicket { get; set; }
    }
}
