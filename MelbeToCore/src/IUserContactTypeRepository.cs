using System.Collections.Generic;
using MelbeTo.Common;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls UserContactType objects from the database
    /// </summary>
    public interface IUserContactTypeRepository
    {
        /// <summary>
        /// Deletes the UserContactTypes list from the database
        /// </summary>
        void DeleteUserContactTypeListData(string userId);

        /// <summary>
        /// Saves the UserContactTypes list to the database
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="response"></param>
        /// <param name="type"></param>
        void SaveUserContactTypeListData(string userId, IList<ContactType> response, Common.JsonObjectType type);

        /// <summary>
        /// Gets the UserContactTypes list from the database
        /// </summary>
        /// <returns></returns>
        IList<ContactType> GetUserContactTypes(string userId);
    }
}
