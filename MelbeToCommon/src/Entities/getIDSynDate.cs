/*
 * Pairs an id with its synced date and DBCorruption value, all kept as strings.
 */
namespace MelbeTo.Common.Entities
{
    public class getIDSynDate
    {
        public virtual string Id { get; set; }
        public virtual string SynedDate { get; set; }
        public virtual string DBCorruption { get; set; }
    }
}
