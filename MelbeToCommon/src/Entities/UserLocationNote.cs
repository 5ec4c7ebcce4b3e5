/*
 * A note on a location, with event type, author, company, PicHeaderId and packet URL. It prints as
 * title and description and matches by NoteId or creation time.
 */
using System;

namespace MelbeTo.Common.Entities
{
    public class UserLocationNote
    {
        public virtual long NoteId { get; set; }

        public virtual string Title { get; set; }

        public virtual string Description { get; set; }

        public virtual long EventTypeId { get; set; }

        public virtual string EventType { get; set; }

        public virtual long UserId { get; set; }

        public virtual string UserName { get; set; }

        public virtual DateTime CreatedDateTime { get; set; }

        public virtual DateTime ModifiedDateTime { get; set; }

        public virtual long LocationId { get; set; }

        public virtual long CompanyId { get; set; }

        public virtual long PicHeaderId { get; set; }

        public virtual string PacketURL { get; set; }

        public string CreateDateShort
        {
            // Uses the current culture's short date pattern.
            get { return CreatedDateTime.ToString("d"); }
        }

        public override string ToString()
        {
            return Title + " - " + Description;
        }

        public override bool Equals(object obj)
        {
            UserLocationNote source = (UserLocationNote)obj;
            // When the argument's NoteId is 0, notes match on exact CreatedDateTime, as in
            // UserLocationContact; otherwise they match on NoteId.
            if (source.NoteId == 0)
                return source.CreatedDateTime == this.CreatedDateTime;

            return source.NoteId == this.NoteId;
        }
    }
}
