using MelbeTo.Common;

namespace MelbeTo.Core
{
    /// <summary>
    /// Interface that pulls UserSessionState objects from the database
    /// </summary>
    public interface IUserSessionStateRepository
    {
        /// <summary>
        /// Deletes User sesstion from the database
        /// </summary>
        /// <param name="userSessionState"></param>
        void DeleteUserSessionState(UserSessionState userSessionState);

		/// <summary>
		/// Saves the user's session state.
		/// </summary>
		void SaveUserSessionState(UserSessionState response, Common.JsonObjectType type);      

        /// <summary>
        /// Gets the user's session state from the database
        /// </summary>
        /// <returns></returns>
		UserSessionState GetUserSessionState(string userId);
    }
}
