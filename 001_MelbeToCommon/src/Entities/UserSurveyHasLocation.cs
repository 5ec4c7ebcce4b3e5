namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// Survey-to-location link, matched on location, territory, team and division.
    /// </summary>
    public class UserSurveyHasLocation : BaseUserObjectHasLocation
    {
        public override bool Equals(object obj)
        {
            // The cast throws when obj is not of this type, and a null obj throws on member
            // access.
            UserSurveyHasLocation source = (UserSurveyHasLocation)obj;
            return (source.LocationId == this.LocationId && source.TerritoryTagId == this.TerritoryTagId && source.TeamTagId == TeamTagId && source.DivisionTagId == DivisionTagId);
        }
    }
}
