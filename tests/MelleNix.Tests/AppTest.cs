/*
 * Shared base for the app tests. One Backend is started for the whole run, and HttpClients that
 * use the default proxy are pointed at it. Each test instance gets its own temporary data folder.
 * The constructor resets process-wide state: environment variables, backend switches, remote
 * settings, culture, permission and email answers, and static page flags. That shared state is why
 * the assembly attribute turns off parallel runs. The helpers write a completed-setup properties
 * file, start or log in the phone, and read back properties, saved passwords and what the backend
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using MelleNix.Phone;
using MelleNix.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelleNix.Tests
{
    /// <summary>
    /// Each test starts the real app on the stand-in phone, with a data folder of its own, against
    /// the one backend stand-in of the run (reached through HttpClient.DefaultProxy).
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected const string Login = "pat@mail.example", Password = "tile-1234";
        protected static readonly Backend Backend = StartBackend();
        /// <summary>
        /// Snapshot taken right after the backend starts. Each constructor restores remoteSettings
        /// from a fresh clone of it, so a SetRemote in one test doesn't reach the next.
        /// </summary>
        static readonly JObject Settings = (JObject)Backend.RemoteSettings.DeepClone();
        static readonly CultureInfo Culture = CultureInfo.CurrentCulture;
        /// <summary>
        /// A new GUID per instance, and xUnit builds a new instance for each test, so no two tests
        /// share a data folder.
        /// </summary>
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "mellenix-test-" + Guid.NewGuid().ToString("N"));
        protected Phone.Phone Phone;

        static Backend StartBackend()
        {
            var backend = new Backend(Path.Combine(Path.GetTempPath(), "mellenix-test-server"));
            backend.StartAsync(0).GetAwaiter().GetResult();
            // Sends requests from HttpClients that use the default proxy to the backend's port.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + backend.Port);
            return backend;
        }

        protected AppTest()
        {
            // Points the app at this test's folder. Setting the other variables to null removes
            // them, so GPS, camera and theme start unset unless a test sets them.
            Environment.SetEnvironmentVariable("MELLENIX_DATA", DataFolder);
            foreach (string setting in new[] { "MELLENIX_GPS", "MELLENIX_CAMERA", "MELLENIX_THEME" })
                Environment.SetEnvironmentVariable(setting, null);
            Backend.Data["remoteSettings"] = Settings.DeepClone();
            Backend.Down = Backend.Unreachable = false;
            Backend.Reply = null;
            CultureInfo.CurrentCulture = Culture;
            // These defaults can be overridden by a test. The MainPage and SetupPage statics would
            // otherwise keep whatever the previous test left.
            CrossPermissions.Current.Answer = PermissionStatus.Granted;
            ((EmailTask)CrossMessaging.Current.EmailMessenger).CanSendEmail = true;
            MainPage.goToPage = 0;
            MainPage.onOpenLoginSwitchUsers = false;
            SetupPage.addFenceFromSettings = false;
            CoreAppData.appCurrentProgram = CoreAppData.appProgramType.ElroTo;
        }

        public void Dispose()
        {
            if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
        }

        protected IDictionary<string, object> Properties => Application.Current.Properties;

        /// <summary>
        /// Null when the key is missing or holds null; otherwise the value's string form, so tests
        /// compare against "1" or "true".
        /// </summary>
        protected string Property(string key) => Properties.TryGetValue(key, out object value) ? value?.ToString() : null;

        protected static string SavedPassword(int user) => SecureStorage.GetAsync("loginpassword" + user).Result;

        /// <summary>
        /// What a phone that went through setup has saved, plus the given keys.
        /// </summary>
        protected void Saved(params (string Key, object Value)[] extra)
        {
            var properties = new Dictionary<string, object>
            {
                ["SetupComplete"] = "true", ["loginusername"] = Login, ["loginusername0"] = Login,
                ["loginpassword0"] = Password, ["loginsavepassword0"] = "true", ["username"] = "Pat Rivera",
                ["companyname"] = "Lone Star Baths", ["clubnumber"] = "4720", ["clubname"] = "Austin, TX #4720"
            };
            // Extra pairs add or override keys, e.g. ("loginpassword0", "wrong") replaces
            // Password.
            foreach (var (key, value) in extra) properties[key] = value;
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, "properties.json"), JsonConvert.SerializeObject(properties));
        }

        /// <summary>
        /// Each call builds a new Phone over the same data folder, so a second Start in one test
        /// acts as a restart on what the first run saved.
        /// </summary>
        protected Phone.Phone Start()
        {
            Phone = new Phone.Phone().Start();
            return Phone;
        }

        /// <summary>
        /// Starts a set-up phone and logs in from the login view, as a returning user does.
        /// </summary>
        protected Phone.Phone StartLoggedIn(params (string Key, object Value)[] extra)
        {
            Saved(extra);
            Start();
            Assert.True(Phone.WaitForText("[entry UsernameField] " + Login));
            Phone.Tap("Log in");
            Assert.True(Phone.WaitForText("Log in complete"), Phone.Screen());
            Phone.Tap("Continue");
            // After Continue the app may land on no inner page or on the promoter-promise page;
            // both count as logged in.
            Assert.True(Phone.WaitFor(() => MainPage.main.currentInnerPageType == MainPage.PageType.None || MainPage.main.currentInnerPageType == MainPage.PageType.PromoterPromise));
            return Phone;
        }

        /// <summary>
        /// Opens the page that goToPage names the way Settings does: set it, then close Settings.
        /// </summary>
        protected void OpenAfterSettings(int page)
        {
            // goToPage must be set before Done, since closing Settings is what opens it;
            // CheckInTests passes 9 for the log page.
            MainPage.goToPage = page;
            Phone.Tap("Settings");
            Phone.Tap("Done");
        }

        protected List<Visit> Visits(string type, string store) { lock (Backend.Visits) return Backend.Visits.Where(v => v.Type == type && v.Store == store).ToList(); }

        protected int Records(string path) { lock (Backend.Records) return Backend.Records.Count(r => r.Path == path); }

        protected void SetRemote(string key, JToken value) => Backend.RemoteSettings[key] = value;
    }
}
