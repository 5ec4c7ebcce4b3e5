namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// The returned ticket is sent back in the request header on later API calls.
    /// </summary>
    public class TokenResponse
    {
        public string UserId { get; set; }

        /// <summary>
        /// in case mms etc, the id is an email address. this is usually the location id or territory id
        /// token for future api calls. this token just needs to be returned in the header \
        /// </summary>
        public string AuthenticationTicket { get; set; }
    }
}
