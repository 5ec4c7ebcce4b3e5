/*
 * One tag on a location with its type and name. It prints as TagName and equals another tag when
 * the TagId values match.
 */
namespace MelbeTo.Common.Entities
{
    public class UserLocationHasTag
    {
        public virtual long TagId { get; set; }

        public virtual string TagType { get; set; }

        public virtual string TagName { get; set; }

        public override string ToString()
        {
            return TagName;
        }

        public override bool Equals(object obj)
        {
            return ((UserLocationHasTag)obj).TagId == TagId;
        }
    }
}
