namespace MelbeTo.Core.Services
{
	/// <summary>
	/// Interface used to define services for ping testing
	/// </summary>
	public interface IReachabilityService
	{
		/// <summary>
		/// Pings the host.
		/// </summary>
		/// <returns><c>true</c>, if host is reachable, <c>false</c> otherwise.</returns>
		/// <param name="host">Host.</param>
		bool IsHostReachable(string host);
	}
}
