/*
 * Carries the server's current date and time as an unparsed string.
 */
namespace MelbeTo.Common.Entities
{
    public class ServerCurrentDateTimeResponse
    {
        public string current_date_time { get; set; }
    }
}
