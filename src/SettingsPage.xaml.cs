/*
 * Code-behind for a settings view sized from MainPage's screen dimensions. It shows the stored
 * club number and, when a remote flag allows it and a debug log exists, a button to upload that
 * log. The photo, log, done and new-fence buttons record a target or flag, then leave through
 * BackButtonClicked, which saves application properties before closing the view. The log upload
 * posts a form body with user and club details and offers an e-mail draft when it fails. On small
 * Android screens the keyboard handlers scroll the focused entry's frame into view and later
 * restore the earlier offset.
 */
#pragma warning disable 1591

using System;
using Plugin.Messaging;
using Xamarin.Forms;
using View = Xamarin.Forms.View;

namespace MelleNix
{
    public partial class SettingsPage : ContentView
    {

        /// <summary>
        /// Set on the first close and not reset here, so repeat taps during the save are ignored.
        /// </summary>
        bool isTransitioning = false;

        /// <summary>
        /// Saved by KeyboardOpened and read by KeyboardClosed to put the scroll view back where it
        /// was.
        /// </summary>
        double lastScrollPosition;
        ScrollView lastScrollView;

        public SettingsPage()
        {

            InitializeComponent();

            Console.WriteLine("SettingsPage InitializeComponent");

            ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
            ParentStackLayout.WidthRequest = MainPage.screenWidth;

            // The "clubnumber" property must exist, or the indexer throws before the view finishes
            // building.
            string clubNumber = Application.Current.Properties["clubnumber"].ToString();

            // Both an empty value and "1234" are shown as "None selected".
            if (clubNumber == "" || clubNumber == "1234")
            {
                clubNumber = "None selected";
            }

            ClubNumber.Text = "Current store number: " + clubNumber;

            WidthHeight.Text = "";

            Console.WriteLine("Width: " + Application.Current.MainPage.Width.ToString());

            // When the page is wider than MainPage.tabletWidth, the content takes half the page: a
            // 1000-wide page gives a 500-wide column.
            if (Application.Current.MainPage.Width > MainPage.tabletWidth)
            {
                SettingsContentParent.WidthRequest = Application.Current.MainPage.Width * 0.5;
            }


            // logs 

            if (Application.Current.Properties.ContainsKey("debugLog") && Application.Current.Properties["debugLog"].ToString() != "" && MainPage.main.remoteData.showSendLogsButton)
            {
                SubmitLogsButton.IsVisible = true;
            }
        }

        async void SubmitLogs(object sender, EventArgs args)
        {

            // The button is disabled and recoloured first, so a second tap cannot start another
            // upload while this one runs.
            SubmitLogsButton.IsEnabled = false;
            SubmitLogsButton.BackgroundColor = Color.FromHex("2180AA");

            try
            {

                var data = "";
                string strLoc = String.Format("{0},{1}", MainPage.main.lastLat, MainPage.main.lastLong);
                // The body needs the "userid", "username", "companyname", "clubnumber", "clubname"
                // and "loginusername" properties. Any missing key throws and lands in the catch
                // below. The free-text values are URL-encoded so an '&', '=' or '+' stays in its field.
                var requestContent = "data=" + strLoc + "&user=" + Application.Current.Properties["userid"].ToString() + "&username=" + Uri.EscapeDataString(Application.Current.Properties["username"].ToString()) + "&companyname=" + Uri.EscapeDataString(Application.Current.Properties["companyname"].ToString()) + "&clubnumber=" + Application.Current.Properties["clubnumber"].ToString() + "&clubname=" + Uri.EscapeDataString(Application.Current.Properties["clubname"].ToString()) + "&appversion=" + MainPage.main.appVersion + "&platform=" + Device.RuntimePlatform.ToString() + "&loginusername=" + Uri.EscapeDataString(Application.Current.Properties["loginusername"].ToString()) + "&debuglog=" + Uri.EscapeDataString(Application.Current.Properties["debugLog"].ToString());

                // The upload counts as sent only when the reply is exactly "complete". Any other
                // text goes to the error branch and is shown to the user.
                data = await MainPage.main.GetServerResponse(this, null, "https://shop.example/geonew/geoappsubmitlog.php", requestContent);

                if (data == "complete")
                {
                    
                    MainPage.main.DisplayAlert("Sent", "The log has been sent.", "Okay");
                    // The stored log is cleared and the button hidden, so the same log is not
                    // offered again.
                    Application.Current.Properties["debugLog"] = "";
                    Application.Current.SavePropertiesAsync();
                    SubmitLogsButton.IsVisible = false;

                }
                else
                {

                    // The "(C)" marker is added to the logged code and the alert when
                    // CheckServer's result, as text, is not "true".
                    string serverAvailable = MainPage.main.CheckServer().ToString();
                    string extraError = "";

                    if (serverAvailable != "true")
                    {
                        extraError = "(C)";
                    }

                    MainPage.main.AddDebugLog("(S96)" + extraError);

                    await MainPage.main.DisplayAlert("Error", "Sorry, sending the log failed. (S96) Error:" + extraError + " " + data, "Continue");


                    // If the upload fails, the same form body, decoded, is offered by e-mail when
                    // the device can send mail.
                    IEmailTask emailMessenger = CrossMessaging.Current.EmailMessenger;

                    // Without a mail account the failure ends at the alert, and the log stays
                    // stored for a later try.
                    if (emailMessenger.CanSendEmail)
                    {

                        emailMessenger.SendEmail("support@mail.example", "Debug Log", Uri.UnescapeDataString(requestContent));

                    }
                }
                    
            }
            catch (Exception e)
            {

                string serverAvailable = MainPage.main.CheckServer().ToString();
                string extraError = "";

                if (serverAvailable != "true")
                {
                    extraError = "(C)";
                }

                // Unlike the failed-reply branch, this logs the exception message, and the "(C)"
                // marker goes only into the alert.
                MainPage.main.AddDebugLog("(S111)" + e.Message);

                await MainPage.main.DisplayAlert("Error", "Sorry, sending the log failed. (S111) Error:" + extraError + " " + e.Message, "Continue");


                string strLoc = String.Format("{0},{1}", MainPage.main.lastLat, MainPage.main.lastLong);
                // The body is built again here because the try block's variable is out of scope in
                // the catch. A missing key may be what failed above, so it is written as "".
                string Value(string key) => Application.Current.Properties.TryGetValue(key, out object value) ? value.ToString() : "";
                var requestContent = "data=" + strLoc + "&user=" + Value("userid") + "&username=" + Value("username") + "&companyname=" + Value("companyname") + "&clubnumber=" + Value("clubnumber") + "&clubname=" + Value("clubname") + "&appversion=" + MainPage.main.appVersion + "&platform=" + Device.RuntimePlatform.ToString() + "&loginusername=" + Value("loginusername") + "&debuglog=" + Value("debugLog");

                IEmailTask emailMessenger = CrossMessaging.Current.EmailMessenger;

                if (emailMessenger.CanSendEmail)
                {

                    // Nothing in this body was escaped, so it is mailed as built, with no decoding
                    // step.
                    emailMessenger.SendEmail("support@mail.example", "Debug Log", requestContent);

                }
            }
        }

        async void SettingsPhotoClicked(object sender, EventArgs args)
        {
            // Like the other navigation handlers, it stores the destination, then closes through
            // BackButtonClicked.
            MainPage.goToPage = (int)MainPage.PageType.Photo;
            BackButtonClicked(sender, args);
        }

        async void GoToLogPage(object sender, EventArgs args)
        {
            MainPage.goToPage = (int)MainPage.PageType.CheckinLog;
            BackButtonClicked(sender, args);
        }

        async void SettingsDoneClicked(object sender, EventArgs args)
        {
            BackButtonClicked(sender, args);
        }

        async void BackButtonClicked(object sender, EventArgs args)
        {

            if (isTransitioning) return;

            isTransitioning = true;

            // The save is awaited before the close calls, so it completes before MainPage is asked
            // to close the view.
            await Application.Current.SavePropertiesAsync();

            MainPage.main.CloseLeadView(this, null);

            MainPage.main.SetOverlay(false);
        }


        async void SetNewFenceButtonClicked(object sender, EventArgs args)
        {
            // A static SetupPage flag is raised along with the Setup destination before closing.
            SetupPage.addFenceFromSettings = true;
            MainPage.goToPage = (int)MainPage.PageType.Setup;
            BackButtonClicked(sender, args);
        }

        



        async void SwitchUsersButtonClicked(object sender, EventArgs args)
        {
            // TryGetValue keeps a missing login name from throwing; the prompt then shows an empty
            // name.
            string loginName = Application.Current.Properties.TryGetValue("loginusername", out object login) ? login.ToString() : "";

            if (await MainPage.main.DisplayAlert("Log out?", "You are currently logged into the app as " + loginName + " do you wish to log out?", "Yes", "No"))
            {
                // This flag, set before LogOut runs, is the only difference from
                // LogOutUserButtonClicked.
                MainPage.onOpenLoginSwitchUsers = true;
                MainPage.main.LogOut();
            }
        }

        async void LogOutUserButtonClicked(object sender, EventArgs args)
        {

            string loginName = Application.Current.Properties.TryGetValue("loginusername", out object login) ? login.ToString() : "";

            if (await MainPage.main.DisplayAlert("Log out?", "You are currently logged into the app as " + loginName + " do you wish to log out?", "Yes", "No"))
            {

                MainPage.main.LogOut();

            }
        }

        async void KeyboardOpened(object sender, EventArgs args)
        {

            // Only Android screens 630 high or less are adjusted; everywhere else the handler does
            // nothing.
            if (Device.RuntimePlatform != "Android") return;
            if (MainPage.screenHeight > 630) return;

            Entry entry = sender as Entry;
            if (entry == null) return;


            View parentView = null;


            // The frame marked "OuterEntryFrame" is looked for two, three, then four parents up,
            // and the first match wins. If there is no match, nothing scrolls.
            if (entry.Parent.Parent.ClassId == "OuterEntryFrame")
            {
                parentView = entry.Parent.Parent as View;
            }
            else if (entry.Parent.Parent.Parent.ClassId == "OuterEntryFrame")
            {
                parentView = entry.Parent.Parent.Parent as View;
            }
            else if (entry.Parent.Parent.Parent.Parent.ClassId == "OuterEntryFrame")
            {
                parentView = entry.Parent.Parent.Parent.Parent as View;
            }

            if (parentView == null) return;


            // The frame's grandparent must be the ScrollView, or the handler stops.
            ScrollView parentScrollView = parentView.Parent.Parent as ScrollView;
            if (parentScrollView == null) return;


            // The offset and view are remembered before scrolling so KeyboardClosed can return to
            // them. The frame is placed 50 units below the top: a frame at Y 400 scrolls to 350.
            lastScrollPosition = parentScrollView.ScrollY;
            lastScrollView = parentScrollView;
            parentScrollView.ScrollToAsync(0, parentView.Y - 50, true);

        }

        async void KeyboardClosed(object sender, EventArgs args)
        {

            if (Device.RuntimePlatform != "Android") return;
            if (MainPage.screenHeight > 630) return;


            // lastScrollView is never cleared, so each close returns to the most recently
            // remembered position, even if no entry opened since.
            if (lastScrollView != null)
            {
                lastScrollView.ScrollToAsync(0, lastScrollPosition, true);
            }

        }
    }

}
