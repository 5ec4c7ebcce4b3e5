using System.Collections.Generic;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface for the CompletedSurvey repository
    /// </summary>
    public interface ICompletedSurveyRepository
    {
        /// <summary>
        /// Deletes the completed survey for a survey and location.
        /// </summary>
        void DeleteCompletedSurvey(long surveyId, string locationId);

        /// <summary>
        /// Completed surveys for a location, keyed by survey id.
        /// </summary>
        IDictionary<long, CompletedSurvey> GetCompletedSurveys(string locationId);

		/// <summary>
		/// Gets one completed survey.
		/// </summary>
		CompletedSurvey GetCompletedSurvey(long surveyId, string locationId);

        /// <summary>
        /// Saves the completed survey.
        /// </summary>
        /// <param name="surveyObject">Survey object.</param>
        void SaveCompletedSurvey(CompletedSurvey surveyObject);
    }
}
