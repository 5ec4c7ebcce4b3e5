using System.Collections.Generic;
using MelbeTo.Common;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls UserSurvey objects from the database
    /// </summary>
    public interface IUserSurveyRepository
    {
        /// <summary>
        /// Deletes the list of available Surveys from the database
        /// </summary>
        void DeleteSurveyListData(string userId);

        /// <summary>
        /// Saves the UserSurvey list to the database
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="response"></param>
        /// <param name="type"></param>
		void SaveSurveyListData(string userId, IList<UserSurveyDetails> response, Common.JsonObjectType type);

        /// <summary>
        /// Gets the UserSurveys list from the database
        /// </summary>
        /// <returns></returns>
        IList<UserSurveyDetails> GetSurveys(string userId);

		/// <summary>
		/// Overload that also takes the user's HierarchySettings.
		/// </summary>
		IList<UserSurveyDetails> GetSurveys(string userId, HierarchySettings hs);

		/// <summary>
		/// Gets one survey for a user by survey id.
		/// </summary>
		UserSurveyDetails GetSurvey(string userId, long surveyId);
    }
}
