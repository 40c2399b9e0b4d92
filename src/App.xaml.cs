/*
 * Acts as the Xamarin.Forms application object. It builds the main page and fills the shared
 * resource dictionary with font sizes and a light or dark palette, chosen from the theme the
 * IEnvironment dependency service reports. It also forwards lifecycle events to
 * MelleNix.MainPage.main when that static instance exists. The theme is reapplied on both start
 * and resume, and each time it is applied before the main page is notified. It can also post an
 * Android notification.
 */
using System;
using AndroidX.Core.App;
using Xamarin.Forms;
using MelleNix.Droid;

namespace MelleNix
{
    public partial class App : Application
    {
        public static double DisplayScreenWidth, DisplayScreenHeight;
        Theme mainTheme;
        /// <summary>
        /// Stays empty unless set elsewhere; on resume it is copied onto the main page before that
        /// page's OnResume runs.
        /// </summary>
        public string OnStartUpdateType = "";
        public App()
        {
            InitializeComponent();

            MainPage = new MainPage();

            // Guarantees a dictionary exists, so the indexer writes in SetTheme and OnStart have
            // somewhere to go.
            if (Application.Current.Resources == null)
            {
                Application.Current.Resources = new ResourceDictionary();
            }

        }

        /// <summary>
        /// Both branches write the same seventeen keys, so switching themes overwrites every value
        /// the other theme set. Values are plain strings, either hex colours or image file names.
        /// Any Theme other than Dark gets the light palette.
        /// </summary>
        private void SetTheme(Theme theme)
        {
            mainTheme = theme;

            if (theme == Theme.Dark)
            {
                Application.Current.Resources["MainThemeBlueText"] = "#FFF";
                Application.Current.Resources["DarkThemeWhiteText"] = "#FFF";
                Application.Current.Resources["MainThemeBlueBackground"] = "#394853";
                Application.Current.Resources["MainThemeWhiteBackground"] = "#232627";
                Application.Current.Resources["MainThemeBlueButton"] = "#475763";
                Application.Current.Resources["MainThemeWhiteButton"] = "#49697A";
                Application.Current.Resources["BottomChin"] = "bottomchindark.png";
                Application.Current.Resources["ButtonRightEdge"] = "buttonrightedgedark.png";
                Application.Current.Resources["ButtonLeftEdge"] = "buttonleftedgedark.png";
                Application.Current.Resources["PageButtonSelectedColor"] = "#384042";
                Application.Current.Resources["ListItemSelectedColor"] = "#394043";
                Application.Current.Resources["SwitchBackgroundColor"] = "#627784";
                Application.Current.Resources["SwitchOnColor"] = "#627784";
                Application.Current.Resources["SwitchOffColor"] = "#111";
                Application.Current.Resources["SwitchThumbColor"] = "#4e5e69";
                Application.Current.Resources["InputTextColor"] = "#FFF";
                Application.Current.Resources["MainThemeBlackText"] = "#FFF";
            }
            else
            {
                Application.Current.Resources["MainThemeBlueText"] = "#2A83BA";
                Application.Current.Resources["DarkThemeWhiteText"] = "#2A83BA";
                Application.Current.Resources["MainThemeBlueBackground"] = "#3f96d4";
                Application.Current.Resources["MainThemeWhiteBackground"] = "#FFF";
                Application.Current.Resources["MainThemeBlueButton"] = "#4da8db";
                Application.Current.Resources["MainThemeWhiteButton"] = "#FFF";
                Application.Current.Resources["BottomChin"] = "bottomchin.png";
                Application.Current.Resources["ButtonRightEdge"] = "buttonrightedge.png";
                Application.Current.Resources["ButtonLeftEdge"] = "buttonleftedge.png";
                Application.Current.Resources["PageButtonSelectedColor"] = "#b5bad0";
                Application.Current.Resources["ListItemSelectedColor"] = "#9ec2e1";
                Application.Current.Resources["SwitchBackgroundColor"] = "#64BCE2";
                Application.Current.Resources["SwitchOnColor"] = "#64BCE2";
                Application.Current.Resources["SwitchOffColor"] = "#3697D8";
                Application.Current.Resources["SwitchThumbColor"] = "#3697D8";
                Application.Current.Resources["InputTextColor"] = "#000";
                Application.Current.Resources["MainThemeBlackText"] = "#000";

            }
        }

        /// <summary>
        /// Builds the notification on the Android application context under a fixed channel id. It
        /// always posts with id 0, so each call replaces the notification shown by the previous
        /// one.
        /// </summary>
        public void ShowNotification(string title, string body)
        {
            var notification = new NotificationCompat.Builder(
                    Android.App.Application.Context, "com.mellenix.notifications")
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(Resource.Drawable.icon)
                .Build();
            var notificationManager = Android.App.Application.Context.GetSystemService(
                "notification") as Android.App.NotificationManager;
            notificationManager.Notify(0, notification);
        }

        public static double Size1 { get; private set; }
        public static double Size2 { get; private set; }
        public static double Size3 { get; private set; }

        /// <summary>
        /// The font sizes are stored before the first await, so they are in the dictionary as soon
        /// as startup code reads it. The main page's OnStart only runs after the awaited theme has
        /// been applied.
        /// </summary>
        protected override async void OnStart()
        {
            //Would normally do this as a Dynamic Resource in XAML, but C# runs off the ResourceDictionary values before the Dynamic types are fully populated
            Application.Current.Resources["SmallFont"] = Device.GetNamedSize(NamedSize.Small, typeof(Label)) * 1.00;
            Application.Current.Resources["MediumFont"] = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 1.00;
            Application.Current.Resources["LargeFont"] = Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 1.00;
            // Awaiting here defers the rest of the method until the OS theme is known. Resources
            // for the current palette are therefore in place before the main page is started.
            SetTheme(await DependencyService.Get<IEnvironment>().GetOperatingSystemTheme());

            if (MelleNix.MainPage.main != null)
                MelleNix.MainPage.main.OnStart();
        }

        /// <summary>
        /// Nothing is done on sleep beyond passing the event on when a main page instance exists.
        /// </summary>
        protected override void OnSleep()
        {
            if (MelleNix.MainPage.main != null)
                MelleNix.MainPage.main.OnSleep();
        }

        protected override async void OnResume()
        {
            // Re-reads the OS theme on every resume, so a light/dark change made while the app was
            // in the background takes effect.
            SetTheme(await DependencyService.Get<IEnvironment>().GetOperatingSystemTheme());

            if (MelleNix.MainPage.main != null)
            {
                // Copied before calling OnResume so the page sees the current value during its
                // resume handling.
                MelleNix.MainPage.main.OnStartUpdateType = OnStartUpdateType;
                MelleNix.MainPage.main.OnResume();
            }
        }
    }
}
