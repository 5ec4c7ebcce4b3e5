/*
 * Groups a location's tags, and UserLocation.GetCompanyId reads only the first group.
 */
using System.Collections.Generic;

namespace MelbeTo.Common.Entities
{
    public class UserLocationHasTagList
    {
        public List<UserLocationHasTag> Tags { get; set; }
    }
}
