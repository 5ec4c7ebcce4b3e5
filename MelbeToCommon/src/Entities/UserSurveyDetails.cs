/*
 * A survey with its active dates, sort order, tags, location links, questions and schedule. Its
 * membership tests work like those in UserProductDetails, and equality is by SurveyId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelbeTo.Common.Entities
{
    public class UserSurveyDetails
    {
        public virtual long SurveyId { get; set; }

        public virtual string SurveyName { get; set; }

        public virtual DateTime FromDate { get; set; }

        public virtual DateTime ToDate { get; set; }

        public virtual int SortOrder { get; set; }

        public List<UserSurveyHasTag> Tags { get; set; }

        public List<UserSurveyHasLocation> Locations { get; set; }

        public List<Question> Questions { get; set; }

        public List<UserSurveySchedule> Schedule { get; set; }

        /// <summary>
        /// Both the id and the type must match on the same tag, with the type compared
        /// case-sensitively.
        /// </summary>
        public bool IsSurveyInTags(long tagId, string tagType)
        {
            if (Tags != null && Tags.FirstOrDefault(s => s.TagId == tagId && s.TagType == tagType) != null)
                return true;

            return false;
        }

        /// <summary>
        /// An empty locationId searches for location 0. Every link field must match: a link (12, 3,
        /// 2, 1) needs locationId "12" with territory 3, team 2 and division 1.
        /// </summary>
        public bool IsSurveyInLocation(string locationId, long territoryId, long teamId, long divisionId)
        {
            if (Locations != null)
            {
                long locationIdLng = 0;

                if (!String.IsNullOrEmpty(locationId))
                    locationIdLng = Convert.ToInt64(locationId);
                if (Locations.FirstOrDefault(s => s.LocationId == locationIdLng && s.TerritoryTagId == territoryId && s.TeamTagId == teamId && s.DivisionTagId == divisionId) != null)
                    return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is UserSurveyDetails && ((UserSurveyDetails)obj).SurveyId == SurveyId;
        }
    }
}
