/*
 * A SQLite row holding one user's name, password, token and ticket, keyed by an auto-increment ID
 * that is separate from UserId.
 */
using SQLite;
using Newtonsoft.Json;

namespace MelbeTo.Common.Entities
{
    public class Settings : BaseEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string UserToken { get; set; }

        public string AuthenticationTicket { get; set; }
    }
}
