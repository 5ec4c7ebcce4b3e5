/*
 * Stores the packets answered for one survey question at one location and territory as a SQLite
 * row with an auto-incremented ID.
 */
using System.Collections.Generic;
using SQLite;
using MelbeTo.Common.Entities;

namespace MelbeTo.Common
{
    public class PersistedAnswer : BaseEntity
    {
        public PersistedAnswer()
        {
            Answer = new List<Packet>();
        }

        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        public string SurveyId { get; set; }

        public string QuestionId { get; set; }

        /// <summary>
        /// used to store the pos_no
        /// </summary>
        public long LocationId { get; set; }

        /// <summary>
        /// used to store the store id
        /// </summary>
        public long TerritoryId { get; set; }

        public IList<Packet> Answer { get; set; }

        /// <summary>
        /// Equality ignores ID and the Answer packets: two records match when LocationId,
        /// TerritoryId, SurveyId and QuestionId are all equal, so a stored record equals a newly
        /// built one for the same question.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PersistedAnswer)
            {
                var compare = (PersistedAnswer)obj;
                return compare.LocationId == LocationId && compare.TerritoryId == TerritoryId &&
                       compare.SurveyId == SurveyId && compare.QuestionId == QuestionId;
            }
            return false;
        }

    }
}
