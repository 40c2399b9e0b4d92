// Stand-in for the phone itself: where the stand-in device keeps what it writes (saved properties,
// taken photos, sent mail, shown notifications), read from the MELLENIX_DATA setting.
using System;
using System.IO;

namespace StandIn
{
    public static class DeviceSettings
    {
        public static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("MELLENIX_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelleNix");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string SubFolder(string name)
        {
            string folder = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
