using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Locations;
using MvvmCross.Platform.Platform;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Services;

namespace MelbeTo.Droid.Services
{
    /// <summary>
    /// The device's location features: distances from the device to the user's locations and
    /// whether a location provider is on.
    /// </summary>
    public class LocationService : ILocationService
    {
        private const double EarthRadiusMiles = 3958.8;

        public LocationService()
        {
            MvxTrace.Trace("LocationService()");
        }

        /// <summary>
        /// Nearest first; DistanceAway is in miles. Locations whose coordinates do not parse are
        /// left out.
        /// </summary>
        public IList<UserLocationGPS> BuildLocationList(IList<UserLocation> items, double currentLat, double currentLng)
        {
            var list = new List<UserLocationGPS>();
            foreach (var item in items)
            {
                double lat, lng;
                if (!double.TryParse(item.Location_Latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                    || !double.TryParse(item.Location_Longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
                    continue;

                list.Add(new UserLocationGPS(item) { DistanceAway = Distance(currentLat, currentLng, lat, lng) });
            }
            return list.OrderBy(l => l.DistanceAway).ToList();
        }

        public bool IsLocationServicesEnabled()
        {
            var locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            return locationManager.IsProviderEnabled(LocationManager.GpsProvider) || locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
        }

        /// <summary>
        /// Android grants the location permission the manifest declares; there is nothing to ask.
        /// </summary>
        public void RequestWhenInUseAuthorization()
        {
        }

        /// <summary>
        /// Great-circle distance in miles (haversine).
        /// </summary>
        private static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            var dLat = ToRadians(lat2 - lat1);
            var dLng = ToRadians(lng2 - lng1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadiusMiles * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
