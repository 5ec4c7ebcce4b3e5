using MelbeTo.Core.ViewModels;

namespace MelbeTo.Core.Services
{
    /// <summary>
    /// Init data service.
    /// </summary>
    public interface IInitDataService
    {
		/// <summary>
		/// Loads user data for the given name and token.
		/// </summary>
		void GetUserData(string userName, string userToken, BaseViewModel viewModel);
    }
}
