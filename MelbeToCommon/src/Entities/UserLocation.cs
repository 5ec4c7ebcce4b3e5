/*
 * A location with its address, coordinates as strings, and lists of tag groups, notes and
 * contacts. GetCompanyId reads the company tag from the first tag group, and equality is by
 * LocationId.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelbeTo.Common.Entities
{
    public class UserLocation
    {
        public virtual long LocationId { get; set; }

        public virtual string Name { get; set; }

        public virtual string StoreNumber { get; set; }

        public virtual string Address1 { get; set; }

        public virtual string Address2 { get; set; }

        public virtual string Address3 { get; set; }

        public virtual string City { get; set; }

        public virtual string State { get; set; }

        public virtual string Zip { get; set; }

        public virtual string Country { get; set; }

        public virtual string Location_Latitude { get; set; }

        public virtual string Location_Longitude { get; set; }

        public IList<UserLocationHasTagList> TagList { get; set; }

        public IList<UserLocationNote> NoteList { get; set; }

        public IList<UserLocationContact> ContactList { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only the first tag group is searched. For example, TagList [{Tags: [DIVISION 5, COMPANY
        /// 12]}] gives 12, while a COMPANY tag in a later group is never seen.
        /// </summary>
        public long GetCompanyId()
        {
            // A first list with no COMPANY tag, or with no tags, also gives 0.
            if (TagList != null && TagList.Count > 0)
                return TagList.FirstOrDefault().Tags?.FirstOrDefault(s => s.TagType == TagType.COMPANY)?.TagId ?? 0;

            return 0;
        }

        public override bool Equals(object obj)
        {
            if (obj is UserLocation)
                return ((UserLocation)obj).LocationId == LocationId;

            // Any other object falls back to reference comparison, which is false for null and for
            // every non-UserLocation.
            return obj == this;
        }
    }
}
