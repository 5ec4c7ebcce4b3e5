/*
 * A contact category owned by a company. Equality compares only ContactTypeId, and the text form
 * is the name in upper case, so names differing only by case print the same.
 */
using System;

namespace MelbeTo.Common.Entities
{
    public class ContactType
    {
        public virtual long ContactTypeId { get; set; }

        public virtual string Name { get; set; }

        public virtual long CompanyId { get; set; }

        public virtual bool DeleteFlag { get; set; }

        public override string ToString()
        {
            return Name.ToUpper();
        }

        public override bool Equals(object obj)
        {
            return obj is ContactType && ((ContactType)obj).ContactTypeId == this.ContactTypeId;
        }
    }
}
