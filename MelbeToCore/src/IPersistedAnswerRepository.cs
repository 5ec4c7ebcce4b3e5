using System.Collections.Generic;
using MelbeTo.Common;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls PersistedAnswer objects from the database
    /// </summary>
    public interface IPersistedAnswerRepository
    {
        /// <summary>
        /// Returns PersistedAnswer objects for a survey
        /// </summary>
        /// <param name="LocationId"></param>
        /// <param name="TerritoryId"></param>
        /// <param name="SurveyId"></param>
        /// <returns></returns>
        IList<PersistedAnswer> PersistedAnswersBySurveyId(long LocationId, long TerritoryId, string SurveyId);

        /// <summary>
        /// Saves a persisted answer.
        /// </summary>
        void Save(PersistedAnswer data);

        /// <summary>
        /// Deletes a persisted answer.
        /// </summary>
        void Delete(PersistedAnswer data);
        
    }
}
