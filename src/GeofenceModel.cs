/*
 * Carries named points as three separate arrays of names, latitudes and longitudes, and has no
 * logic of its own.
 */
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;

namespace MelleNix
{
    public class GeofenceModel
    {
        public string[] clubStringArray { get; set; }
        public double[] clubLatitudeArray { get; set; }
        public double[] clubLongitudeArray { get; set; }
    }
}
