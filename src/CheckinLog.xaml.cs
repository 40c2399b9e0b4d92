/*
 * Shows the current user's geofencing log, read from the app's persisted properties, in a
 * scrolling view that loads older entries in batches. The constructor reads the newest log index
 * saved for the current user and loads entries from there down toward zero. OnScrolled extends the
 * text with the next older batch whenever the view reaches the bottom. The lowestLoadedEvent field
 * links the two and marks the oldest index loaded so far.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using MelleNix.Controls;

namespace MelleNix
{
    public partial class CheckinLog: ContentView
    {
        /// <summary>
        /// Oldest log index already shown; 0 means every entry down to the first is loaded and
        /// scrolling adds nothing.
        /// </summary>
        int lowestLoadedEvent;
        /// <summary>
        /// Stays true once a close starts, so repeated taps cannot close the view twice.
        /// </summary>
        bool isTransitioning = false;

        public CheckinLog()
        {
            InitializeComponent();
            ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
            ParentStackLayout.WidthRequest = MainPage.screenWidth;
            string loginName = Application.Current.Properties.TryGetValue("loginusername" + MainPage.main.currentUserIndex.ToString(), out object login) ? login.ToString() : "";
            string text = "Logs for " + loginName + "\n";
            // The saved current log ID is the newest entry, and int.Parse throws if it is not an
            // integer.
            if (Application.Current.Properties.ContainsKey("User" + MainPage.main.currentUserIndex.ToString() + "currentGeofencingLogID"))
            {
                int startLogIndex = int.Parse(Application.Current.Properties["User" + MainPage.main.currentUserIndex.ToString() + "currentGeofencingLogID"].ToString());
                // The first batch runs from the newest index down to 50 below it, clamped at 0
                // (inclusive). For example, 120 loads 120..70, which is 51 entries.
                lowestLoadedEvent = startLogIndex - 50;
                if (lowestLoadedEvent < 0)
                {
                    lowestLoadedEvent = 0;
                }
                for (int i = startLogIndex; i > lowestLoadedEvent - 1; i--)
                {
                    // Missing indexes are skipped, so a batch may show fewer lines than its range.
                    if (Application.Current.Properties.ContainsKey("User" + MainPage.main.currentUserIndex.ToString() + "geofencingLog" + i.ToString()))
                    {
                        text += Application.Current.Properties["User" + MainPage.main.currentUserIndex.ToString() + "geofencingLog" + i.ToString()]?.ToString() + "\n";
                    }
                }
                GeofencingLog.Text = text;
            }
            else
            {
                GeofencingLog.Text = "Nothing has been logged yet for " + loginName;
            }
        }
        
        void OnScrolled(object sender, ScrolledEventArgs e)
        {
            // Fires only once the scroll offset reaches the end of the content and older entries
            // remain.
            if (LogScreen.ContentSize.Height - LogScreen.Height <= e.ScrollY && lowestLoadedEvent > 0)
            {
                // Starts just below the oldest loaded entry so no line repeats. For example,
                // lowest 70 loads 69..20, then 19..0.
                int startLogIndex = lowestLoadedEvent - 1;

                lowestLoadedEvent = lowestLoadedEvent - 50;
                if (lowestLoadedEvent < 0)
                {
                    lowestLoadedEvent = 0;
                }

                // Older entries are appended under the existing text, keeping newest-first order.
                string text = GeofencingLog.Text;

                for (int i = startLogIndex; i > lowestLoadedEvent - 1; i--)
                {
                    if (Application.Current.Properties.ContainsKey("User" + MainPage.main.currentUserIndex.ToString() + "geofencingLog" + i.ToString()))
                    {
                        text += Application.Current.Properties["User" + MainPage.main.currentUserIndex.ToString() + "geofencingLog" + i.ToString()]?.ToString() + "\n";
                    }
                }

                GeofencingLog.Text = text;
            }
        }

        private async void SettingsDoneClicked(object sender, EventArgs args)
        {
            BackButtonClicked(sender, args);
        }

        private async void BackButtonClicked(object sender, EventArgs args)
        {
            if (isTransitioning)
            {
                return;
            }

            isTransitioning = true;
            MainPage.main.CloseLeadView(this, null);
            MainPage.main.SetOverlay(false);
        }
    }
}
