using System.Collections.Generic;
using MelbeTo.Common;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls UserLocation objects from the database
    /// </summary>
    public interface IUserLocationRepository
    {
        /// <summary>
        /// Deletes the UserLocations list from the database
        /// </summary>
        void DeleteUserLocationListData(string userId);

        /// <summary>
        /// Saves the UserLocations list to the database
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="response"></param>
        /// <param name="type"></param>
        void SaveUserLocationListData(string userId, IList<UserLocation> response, Common.JsonObjectType type);

        /// <summary>
        /// Gets the UserLocations list from the database
        /// </summary>
        /// <returns></returns>
        IList<UserLocation> GetUserLocations(string userId);

        /// <summary>
        /// Load the UserLocations list from the database
        /// </summary>
        /// <returns></returns>
        void LoadUserLocations(string userId);

        /// <summary>
        /// Gets the company id for a user.
        /// </summary>
        long GetUserCompanyID(string userId);
    }
}
