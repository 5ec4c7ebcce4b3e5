using MelbeTo.Common.Entities;
using System.Collections.Generic;

namespace MelbeTo.Core.Services
{
	/// <summary>
	/// Location features of the device.
	/// </summary>
	public interface ILocationService
	{
        /// <summary>
        /// Generates a List of UserLocationGPS from a List of UserLocations
        /// </summary>
        /// <returns>A List of UserLocationGPS objects</returns>
        /// <param name="items">A List of UserLocation objects </param>
        /// <param name="currentLat">The current latitude of the device</param>
        /// <param name="currentLng">The current longitude of the device</param>
        IList<UserLocationGPS> BuildLocationList(IList<UserLocation> items, double currentLat, double currentLng);

		/// <summary>
		/// Checks to see if the device has the ability to give the current location of the device
		/// </summary>
		/// <returns><c>true</c>, if location services are enabled, <c>false</c> otherwise.</returns>
		bool IsLocationServicesEnabled();

		/// <summary>
		/// Requests permission to use the location of the device while the app is in use
		/// </summary>
		void RequestWhenInUseAuthorization();
	}
}
