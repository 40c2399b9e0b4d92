/*
 * Takes one GPS fix, fetches this user's store fence list from the server and returns the number
 * of the closest store within the radius given by remote settings. The fix is kept in static
 * fields that stay readable after the call. They are zeroed first, so a failed fix leaves zeros.
 * Distances are measured on a sphere by the haversine formula.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Geolocator;

namespace MelleNix
{
    /// <summary>
    /// Finds the store whose geofence holds the current GPS fix.
    /// </summary>
    public class GeoFencing
    {
        public static double latitude, longitude, accuracy;

        public bool IsLocationAvailable()
        {
            return CrossGeolocator.Current.IsGeolocationAvailable && CrossGeolocator.Current.IsGeolocationEnabled;
        }

        /// <summary>
        /// The number of the nearest store within remoteData.geofenceRadius metres of the fix, or 0
        /// when there is none; without a fix latitude and longitude are 0.
        /// </summary>
        public async Task<int> GetStoreByLocation(object sender, EventArgs e)
        {
            latitude = 0;
            longitude = 0;
            accuracy = 0;
            try
            {
                var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(20));
                latitude = position.Latitude;
                longitude = position.Longitude;
                accuracy = position.Accuracy;
            }
            catch (Exception ex)
            {
                MainPage.main.AddDebugLog("(Geo30)" + ex.Message);
                return 0;
            }

            // An empty body, from a failed request or a non-success status, gives store 0.
            string response = await MainPage.main.GetServerResponse(sender, e, "https://shop.example/geonew/geofences.php", "user=" + MainPage.main.userid);
            if (response == "")
                return 0;
            GeofenceModel fences = JsonConvert.DeserializeObject<GeofenceModel>(response);

            int club = 0;
            // Starting at the radius lets only fences inside it win, and <= lets a later fence at
            // an equal distance replace an earlier one. Example: with a radius of 200 and fences
            // at 150 m and 90 m, the 90 m store is returned.
            double nearest = MainPage.main.remoteData.geofenceRadius;
            for (int i = 0; i < fences.clubStringArray.Length; i++)
            {
                double distance = DistanceInMetres(latitude, longitude, fences.clubLatitudeArray[i], fences.clubLongitudeArray[i]);
                if (distance <= nearest)
                {
                    nearest = distance;
                    club = int.Parse(fences.clubStringArray[i]);
                }
            }
            return club;
        }

        static double DistanceInMetres(double lat1, double long1, double lat2, double long2)
        {
            double dLat = (lat2 - lat1) * Math.PI / 180;
            double dLong = (long2 - long1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLong / 2) * Math.Sin(dLong / 2);
            // 6371000 is the earth's radius in metres. Worked number: 0.001 degree of latitude
            // gives 6371000 × 0.001 × π / 180 ≈ 111 m.
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
