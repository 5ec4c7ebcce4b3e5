using System.Collections.Generic;
using MelbeTo.Common;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls UserCategoryDetails objects from the database
    /// </summary>
    public interface IUserCategoryRepository
    {
        /// <summary>
        /// Deletes the UserCategoryDetails list from the database
        /// </summary>
        void DeleteCategoryListData(string userId);

        /// <summary>
        /// Saves the UserCategoryDetails list to the database
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="response"></param>
        /// <param name="type"></param>
        void SaveCategoryListData(string userId, IList<UserCategoryDetails> response, Common.JsonObjectType type);

        /// <summary>
        /// Gets the UserCategories list from the database
        /// </summary>
        /// <returns></returns>
        IList<UserCategoryDetails> GetCategoryList(string userId);

        /// <summary>
        /// Gets a user's category for one survey id.
        /// </summary>
        UserCategoryDetails GetCategory(string userId, long surveyId); 
    }
}
