// Stand-in for the Xamarin.Forms Android platform: the headless services Xamarin.Forms needs
// (platform services answering "Android", system resources, saved properties, timers, a ticker
// that finishes animations at once), a one-thread main loop, page sizing and alerts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MelleNix.Phone
{
    /// <summary>
    /// The main loop: everything the app does runs on the thread that pumps it.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        public Thread Thread { get; } = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        /// <summary>
        /// Unlike Android's main looper, which runs on its own, posted work here runs only while
        /// the loop's thread is inside PumpUntil, so a Send from another thread blocks until then.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) d(state);
            else { var done = new ManualResetEventSlim(); Post(_ => { d(state); done.Set(); }, null); done.Wait(); }
        }

        /// <summary>
        /// Runs posted work until the condition holds or the time is up; returns the condition.
        /// </summary>
        public bool PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                if (condition()) return true;
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return false;
                if (queue.TryTake(out var item, left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20)))
                    item.Item1(item.Item2);
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        public PlatformServices(MainLoop loop) { this.loop = loop; }

        public List<Uri> OpenedUris { get; } = new List<Uri>();

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => PhoneEnvironment.CurrentTheme == Theme.Dark ? OSAppTheme.Dark : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new InstantTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public void OpenUriAction(Uri uri)
        {
            OpenedUris.Add(uri);
            Console.WriteLine("[open] " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Text is measured at 8 units a character and 20 a line; images are 24 square.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Entry)?.Placeholder;
            // Unlike Android, which measures the native view, sizes come from character counts. A
            // 10-character Label under a 50-wide constraint is 80 wide, so ceil(80/50) gives 2
            // lines, and the result is 50 wide by 40 high.
            double width = view is Switch ? 50 : view is Image || view is BoxView ? 24 : Math.Max(40, (text ?? "").Length * 8 + (view is Button ? 20 : 0));
            double lines = Math.Max(1, Math.Ceiling(width / Math.Max(1, Math.Min(widthConstraint, 10000))));
            width = Math.Min(width, widthConstraint);
            double height = view is Image || view is BoxView ? 24 : view is Button || view is Entry ? 40 : 20 * lines;
            return new SizeRequest(new Size(width, height));
        }

        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// These four throw, where the Android platform computes the hash, downloads the stream and
        /// opens isolated storage.
        /// </summary>
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void QuitApplication() { }
    }

    /// <summary>
    /// With the system ticker off, animations jump to their end at once.
    /// </summary>
    class InstantTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the system styles such as Device.Styles.TitleStyle that Android
        /// supplies are not defined here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Keeps Application.Current.Properties in properties.json in the data folder.
    /// </summary>
    class PropertiesFile : IDeserializer
    {
        static string FilePath => Path.Combine(DeviceSettings.DataFolder, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties, Formatting.Indented));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The OS theme the Android head reports, from the MELLENIX_THEME setting.
    /// </summary>
    public class PhoneEnvironment : IEnvironment
    {
        public static Theme CurrentTheme => Environment.GetEnvironmentVariable("MELLENIX_THEME") == "Dark" ? Theme.Dark : Theme.Light;

        public Task<Theme> GetOperatingSystemTheme() => Task.FromResult(CurrentTheme);
    }
}

namespace MelleNix.Phone
{
    /// <summary>
    /// The stand-in display for Xamarin.Forms (ListView measures rows against it).
    /// </summary>
    class PhoneDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        static readonly Xamarin.Essentials.DisplayInfo Display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
        public override Xamarin.Forms.Size PixelScreenSize => new Xamarin.Forms.Size(Display.Width, Display.Height);
        public override Xamarin.Forms.Size ScaledScreenSize => new Xamarin.Forms.Size(Display.Width / Display.Density, Display.Height / Display.Density);
        public override double ScalingFactor => Display.Density;
    }
}
