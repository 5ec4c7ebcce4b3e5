namespace MelbeTo.Common.Entities
{
    /// <summary>
    /// Assigns a survey to an organizational scope. According to the property comments, a zero id
    /// means that level is not supplied, and the survey applies at the non-zero level when the
    /// others are not supplied.
    /// </summary>
    public class SurveyMappingNode
    {
        /// <summary>
        /// The id of the survey.
        /// </summary>
        public virtual long SurveyID { get; set; }

        /// <summary>
        /// The id of the company to which this survey should be applied.
        /// If non-zero, and other id's are not supplied this survey should be applied to the entire company
        /// </summary>
        public virtual long CompanyId { get; set; }

        /// <summary>
        /// The id of the division to which this survey should be applied.
        /// If non-zero, and other id's are not supplied this survey should be applied to the entire division
        /// </summary>
        public virtual long DivisionId { get; set; }

        /// <summary>
        /// The id of the team to which this survey should be applied.
        /// If non-zero, and other id's are not supplied this survey should be applied to the entire team
        /// </summary>
        public virtual long TeamId { get; set; }

        /// <summary>
        /// The id of the territory to which this survey should be applied.
        /// If non-zero, and other id's are not supplied this survey should be applied to the entire territory
        /// </summary>
        public virtual long TerritoryId { get; set; }

        /// <summary>
        /// The id of the location to which this survey should be applied.
        /// If non-zero, and other id's are not supplied this survey should be applied to the given location
        /// </summary>
        public virtual long LocationId { get; set; }
    }
}
