using System.Collections.Generic;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls Survey objects from the database
    /// </summary>
    public interface ISurveyRepository
    {
        /// <summary>
        /// Deletes Survey list from the database
        /// </summary>
        void DeleteSurveyListData();

        /// <summary>
        /// Save Surveys list to the database
        /// </summary>
        /// <param name="response"></param>
        /// <param name="type"></param>
        void SaveSurveyListData(IList<Survey> response, Common.JsonObjectType type);

        /// <summary>
        /// Gets the Surveys list from the database
        /// </summary>
        /// <returns></returns>
        IList<Survey> GetSurveys();

		/// <summary>
		/// Gets only the surveys whose ids are listed.
		/// </summary>
		IList<Survey> GetSurveys(IList<long> surveyIds);

        /// <summary>
        /// Gets one survey by id.
        /// </summary>
        Survey GetSurvey(long surveyId);

    }
}
