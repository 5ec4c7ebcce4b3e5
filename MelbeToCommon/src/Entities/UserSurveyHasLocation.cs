namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// Survey-to-location link, matched on location, territory, team and division.
    /// </summary>
    public class UserSurveyHasLocation : BaseUserObjectHasLocation
    {
        public override bool Equals(object obj)
        {
            // A null obj or one of another type is not equal.
            UserSurveyHasLocation source = obj as UserSurveyHasLocation;
            return source != null && (source.LocationId == this.LocationId && source.TerritoryTagId == this.TerritoryTagId && source.TeamTagId == TeamTagId && source.DivisionTagId == DivisionTagId);
        }
    }
}
