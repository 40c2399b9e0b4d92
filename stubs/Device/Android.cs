// Stand-in for the Android OS types that App.ShowNotification, src/Droid and MySwitchRendererd
// call: the application context, the notification manager (it keeps and prints the notification
// shown under each id, one at a time as on Android), resource ids, and the native switch with its
// tinted drawables.
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace Android.Content
{
    public class Context
    {
        readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            { "notification", new Android.App.NotificationManager() }
        };

        public object GetSystemService(string name) => services.TryGetValue(name, out object service) ? service : null;
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    public class Notification
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int SmallIcon { get; set; }
    }

    public class NotificationManager
    {
        public Dictionary<int, Notification> Shown { get; } = new Dictionary<int, Notification>();

        /// <summary>
        /// Unlike Android, which posts the notification to the status bar, this stub stores it in
        /// Shown, writes its title and text to a file in the notifications data folder and prints
        /// the same line to the console.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Shown[id] = notification;
            string text = "[notification " + id + "] " + notification.Title + ": " + notification.Text;
            File.WriteAllText(Path.Combine(DeviceSettings.SubFolder("notifications"), id + ".txt"), text);
            Console.WriteLine(text);
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Android.App.Notification notification = new Android.App.Notification();

            public Builder(Android.Content.Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }

            public Builder SetContentText(string text) { notification.Text = text; return this; }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }

            public Android.App.Notification Build() => notification;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBean = 16, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 33, unlike Android, which reports the running device's
            /// level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public static class PorterDuff
    {
        public enum Mode { Multiply, SrcIn }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public Android.Graphics.Color? ColorFilter { get; private set; }
        public Android.Graphics.PorterDuff.Mode FilterMode { get; private set; }

        public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode)
        {
            ColorFilter = color;
            FilterMode = mode;
        }
    }
}

namespace Android.Widget
{
    public class Switch
    {
        public Switch(Android.Content.Context context) { }
        public Android.Graphics.Drawables.Drawable ThumbDrawable { get; } = new Android.Graphics.Drawables.Drawable();
        public Android.Graphics.Drawables.Drawable TrackDrawable { get; } = new Android.Graphics.Drawables.Drawable();
        public int ThumbResource { get; private set; }
        public void SetThumbResource(int resId) { ThumbResource = resId; }
    }
}
