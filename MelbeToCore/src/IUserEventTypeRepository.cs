using System.Collections.Generic;
using MelbeTo.Common;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls UserEventType objects from the database
    /// </summary>
    public interface IUserEventTypeRepository
    {
        /// <summary>
        /// Deletes the UserEventTypes list from the database
        /// </summary>
        void DeleteUserEventTypeListData(string userId);

        /// <summary>
        /// Saves the UserEventTypes list to the database
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="response"></param>
        /// <param name="type"></param>
        void SaveUserEventTypeListData(string userId, IList<EventType> response, Common.JsonObjectType type);

        /// <summary>
        /// Gets the UserEventTypes list from the database
        /// </summary>
        /// <returns></returns>
        IList<EventType> GetUserEventTypes(string userId);
    }
}
