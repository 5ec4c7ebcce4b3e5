/*
 * Says whether a queued location item is a note or a contact.
 */
namespace MelbeTo.Common
{
    public enum LocationAccountItemType
    {
        Note = 0,
        Contact = 1
    }
}
