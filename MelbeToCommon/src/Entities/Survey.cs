/*
 * A survey's id and name, with its date range kept as strings rather than DateTime.
 */
namespace MelbeTo.Common.Entities
{
    public class Survey
    {
        public virtual long SurveyID { get; set; }

        public virtual string SurveyName { get; set; }

        public virtual string FromDate { get; set; }

        public virtual string ToDate { get; set; }
    }
}
