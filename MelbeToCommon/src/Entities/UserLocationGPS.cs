/*
 * A UserLocation copy that adds a distance value. The constructor copies every UserLocation
 * property from a source, and the distance setter rounds to one decimal place.
 */
using System;

namespace MelbeTo.Common.Entities
{
    public class UserLocationGPS : UserLocation
    {
        private double _distanceAway;

        public double DistanceAway
        {
            get { return _distanceAway; }
            // Math.Round with no mode rounds halves to even: 1.25 stores 1.2, and 1.75 stores 1.8.
            set { _distanceAway = Math.Round(value, 1); }
        }

        public override string ToString()
        {
            return Name;
        }

        public UserLocationGPS(UserLocation userLocation)
        {
            Clone(userLocation);
        }

        /// <summary>
        /// Copies each UserLocation property one by one. The tag, note and contact lists are
        /// assigned by reference, so the copy and the source share them and edits show in both.
        /// </summary>
        public void Clone(UserLocation userLocation)
        {
            Address1 = userLocation.Address1;
            Address2 = userLocation.Address2;
            Address3 = userLocation.Address3;
            City = userLocation.City;
            Country = userLocation.Country;
            LocationId = userLocation.LocationId;
            Location_Latitude = userLocation.Location_Latitude;
            Location_Longitude = userLocation.Location_Longitude;
            Name = userLocation.Name;
            State = userLocation.State;
            StoreNumber = userLocation.StoreNumber;
            TagList = userLocation.TagList;
            Zip = userLocation.Zip;
            NoteList = userLocation.NoteList;
            ContactList = userLocation.ContactList;
        }
    }
}
