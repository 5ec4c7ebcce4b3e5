/*
 * A named event type whose equality compares only EventTypeId and whose text form is its Name.
 */
namespace MelbeTo.Common.Entities
{
    public class EventType
    {
        public virtual long EventTypeId { get; set; }

        public virtual string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            return obj is EventType && ((EventType)obj).EventTypeId == this.EventTypeId;
        }
    }
}
