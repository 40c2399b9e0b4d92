// Stand-in for Xamarin.Essentials' DeviceDisplay and SecureStorage (the served package throws for
// them off-device): the stand-in phone's display, 1080 x 2160 pixels at density 2.7 (400 x 800
// units), and its key store, a file of its own in the device's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using StandIn;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2160, 2.7);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class SecureStorage
    {
        static string StoreFile => Path.Combine(DeviceSettings.DataFolder, "secure-storage.json");

        static Dictionary<string, string> Read() =>
            File.Exists(StoreFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(StoreFile)) : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key) => Task.FromResult(Read().TryGetValue(key, out string value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Dictionary<string, string> values = Read();
            values[key] = value;
            File.WriteAllText(StoreFile, JsonSerializer.Serialize(values));
            return Task.CompletedTask;
        }
    }
}
