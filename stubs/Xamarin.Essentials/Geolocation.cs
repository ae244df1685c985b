// Stands in for Xamarin.Essentials.Geolocation: the phone's position is $MELRONEX_POSITION ("latitude,longitude",
// read at each call), else the centre of Milan; "none" means the phone has no fix (null).
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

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

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Posizione());

        /// <summary>
        /// The request's accuracy and timeout are ignored here, where Xamarin.Essentials uses them
        /// when it asks the device for a fix.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Posizione());

        private static Location Posizione()
        {
            string testo = Environment.GetEnvironmentVariable("MELRONEX_POSITION");
            if (string.IsNullOrWhiteSpace(testo)) return new Location(45.4642, 9.1900);
            var parti = testo.Split(',');
            // A value with one part, such as "45.4", also gives null.
            return parti.Length == 2
                && double.TryParse(parti[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(parti[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon)
                ? new Location(lat, lon) : null;
        }
    }
}
