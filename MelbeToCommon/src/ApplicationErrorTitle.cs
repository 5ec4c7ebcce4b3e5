/*
 * Holds one title string for each AlertLevel member, with Validation and Network getting their own
 * wording.
 */
namespace MelbeTo.Common
{
     /// <summary>
    /// Application error titles
    /// </summary>
    public static class ApplicationErrorTitle
    {
        /// <summary>
        /// Critical, Debug, Diagnostic, Information and Warning all share the same text, so a title
        /// alone cannot tell these levels apart.
        /// </summary>
        public const string APP_ERROR_CRITICAL = "Application Error";
        public const string APP_ERROR_DEBUG = "Application Error";
        public const string APP_ERROR_DIAGNOSTIC = "Application Error";
        public const string APP_ERROR_INFORMATION = "Application Error";
        public const string APP_ERROR_WARNING = "Application Error";
        public const string APP_ERROR_VALIDATION = "Validation";
        public const string APP_ERROR_NETWORK = "Network Communication";       
    }
}
