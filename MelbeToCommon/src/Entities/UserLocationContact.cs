/*
 * A contact at a location, with contact type, author, company and timestamps. FullName joins the
 * names, CreateDateShort formats the creation date, and Equals matches by ContactId or by creation
 * time.
 */
using System;

namespace MelbeTo.Common.Entities
{
    public class UserLocationContact
    {
        public virtual long ContactId { get; set; }

        public virtual string FirstName { get; set; }

        public virtual string LastName { get; set; }

        public virtual string Phone { get; set; }

        public virtual string Email { get; set; }

        public virtual string Comment { get; set; }

        public virtual string CustomFields { get; set; }

        public virtual long ContactTypeId { get; set; }

        public virtual ContactType ContactType { get; set; }

        public virtual long UserId { get; set; }

        public virtual string UserName { get; set; }

        public virtual DateTime CreatedDateTime { get; set; }

        public virtual DateTime ModifiedDateTime { get; set; }

        public virtual long LocationId { get; set; }

        public virtual long CompanyId { get; set; }

        public virtual bool DeleteFlag { get; set; }

        public string FullName { get { return this.ToString(); } }

        /// <summary>
        /// "d" is the current culture's short date pattern, so this text differs by locale.
        /// </summary>
        public string CreateDateShort
        {
            get { return CreatedDateTime.ToString("d"); }
        }

        public override string ToString()
        {
            // A null name part becomes empty in concatenation, so a missing LastName leaves a
            // trailing space.
            return FirstName + " " + LastName;
        }

        public override bool Equals(object obj)
        {
            if (obj is UserLocationContact)
            {
                UserLocationContact source = (UserLocationContact)obj;

                // When the argument's ContactId is 0, contacts match on exact CreatedDateTime
                // instead. Only the argument's id is tested here, not this object's.
                if (source.ContactId == 0)
                    return source.CreatedDateTime == this.CreatedDateTime;

                return source.ContactId == ContactId;
            }
            else
                return obj == this;
        }
    }
}
