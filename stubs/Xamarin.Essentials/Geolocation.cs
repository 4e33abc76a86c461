// Stand-in for Xamarin.Essentials' Geolocation and Location (package Xamarin.Essentials).
// The phone's last known position is the setting DEVICE_LOCATION, "latitude,longitude" in
// invariant culture (e.g. "52.37,4.89"); unset, empty or not a valid position, there is none.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        private const string LocationVariable = "DEVICE_LOCATION";

        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult(Parse(Environment.GetEnvironmentVariable(LocationVariable)));
        }

        private static Location Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var parts = text.Split(',');
            if (parts.Length != 2)
            {
                return null;
            }

            double latitude, longitude;
            var style = NumberStyles.Float;
            if (!double.TryParse(parts[0].Trim(), style, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(parts[1].Trim(), style, CultureInfo.InvariantCulture, out longitude))
            {
                return null;
            }

            if (latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
            {
                return null;
            }

            return new Location(latitude, longitude);
        }
    }

    /// <summary>
    /// Location here carries only a latitude and a longitude; the Essentials class also has
    /// altitude, accuracy and a timestamp, among other members.
    /// </summary>
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
