// Stand-in for the Plugin.Geolocator plugin: the fix is the MELLENIX_GPS setting
// ("lat,long,accuracy"), read at each request; unset means no location service.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation
    {
        static string Fix => Environment.GetEnvironmentVariable("MELLENIX_GPS");

        public bool IsGeolocationAvailable => !string.IsNullOrEmpty(Fix);

        public bool IsGeolocationEnabled => !string.IsNullOrEmpty(Fix);

        /// <summary>
        /// The timeout and token are ignored. The real plugin waits up to the timeout for a fix,
        /// while this returns the parsed MELLENIX_GPS setting at once.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            if (!IsGeolocationAvailable)
                throw new InvalidOperationException("No location service.");
            string[] parts = Fix.Split(',');
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Accuracy = parts.Length > 2 ? double.Parse(parts[2], CultureInfo.InvariantCulture) : 10
            });
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
    }
}
