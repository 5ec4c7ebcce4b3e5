using System.Threading.Tasks;
using MelbeTo.Common.Entities;

namespace MelbeTo.Core.Services
{
    /// <summary>
    /// Interface that used to define service for authentication operation
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Logs the user in
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
		Task<User> Login(string userName, string password, IReachabilityService reachabilityService);
    }
}
