/*
 * Lists kinds of alert; with no explicit values, Diagnostic is 0 and Network is 6.
 */
namespace MelbeTo.Common
{
    public enum AlertLevel
    {
        Diagnostic,
        Debug,
        Information,
        Warning,
        Critical,
        Validation,
        Network
    }
}
