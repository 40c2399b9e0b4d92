/*
 * Hosts the app's main page and drives its flow. On start it loads saved properties and remote
 * settings, then opens setup, login or the main view. Screens sit in three holders, a lead view
 * over an overlay, an inner page and a PDF page. SetPageType records which one is current, and
 * innerPageType is remembered so closing the lead view or PDF falls back to it. The static
 * goToPage queues one page to open after a close. Check-in work goes to a CheckIn object and comes
 * back through SetCheckInButtonState and the completion callbacks. Logs persist in
 * Application.Current.Properties.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace MelleNix
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// The values double as isInInnerPage and goToPage numbers (2 products, 5 setup, 8 photo, 9 log).
        /// </summary>
        public enum PageType { None = 0, Documents = 1, Products = 2, PromoterPromise = 3, Login = 4, Setup = 5, Settings = 6, TimeCorrection = 7, Photo = 8, CheckinLog = 9, GPS = 10, ChooseStore = 11, PDF = 12 }
        /// <summary>
        /// Only CheckedIn makes a button press run a check-out; every other state, including the
        /// in-progress ones, runs check-in logic.
        /// </summary>
        public enum checkInButtonState { AwaitingCheckIn, CheckingIn, CheckedIn, CheckingOut, CheckedOut, Error }

        /// <summary>
        /// Set by the constructor to the last MainPage built; other classes, such as GeoFencing,
        /// reach the page through it.
        /// </summary>
        public static MainPage main;
        public static double screenWidth, screenHeight;
        public static double tabletWidth = 700;
        /// <summary>
        /// A PageType number to open once the next lead view or inner page closes. OpenGoToPage
        /// reads it, resets it to 0 and acts only on 2, 5, 8 and 9.
        /// </summary>
        public static int goToPage = 0;
        /// <summary>
        /// When true, LogOut first checks out the current user if that user is checked in, then
        /// clears this flag.
        /// </summary>
        public static bool onOpenLoginSwitchUsers = false;

        public int currentUserIndex = 0;
        public int maxUserIndex = 0;
        public string apiToken = "";
        public RemoteSettingsData remoteData = new RemoteSettingsData();
        public HttpClient sharedClient;
        public PageType currentInnerPageType = PageType.None;
        /// <summary>
        /// Holds the same page as currentInnerPageType, as its number.
        /// </summary>
        public int isInInnerPage = 0;
        public string appVersion = "1.0";
        public string userid = "";
        public double lastLat, lastLong, lastAccuracy;
        public bool isSettingUp = false;
        public bool demoMode = false;
        public bool submitFence = false;
        public string OnStartUpdateType = "";

        CheckIn checkIn = new CheckIn();
        checkInButtonState buttonState = checkInButtonState.AwaitingCheckIn;

        public MainPage()
        {
            InitializeComponent();
            main = this;
            screenWidth = App.DisplayScreenWidth;
            screenHeight = App.DisplayScreenHeight;
            // Lets a view close the lead view by sending a "CloseLeadView" message with a MainPage
            // sender.
            MessagingCenter.Subscribe<MainPage>(this, "CloseLeadView", (sender) => CloseLeadView(sender, null));
        }

        public async void OnStart()
        {
            // The DemoMode read below indexes the key without a check, so it must already be
            // present or the indexer throws.
            CoreAppData.InitializeApplicationProperties();
            // The id is created once as a 32-character hex GUID and kept in saved properties from
            // then on.
            if (!Application.Current.Properties.ContainsKey("userid"))
                Application.Current.Properties["userid"] = Guid.NewGuid().ToString("N");
            userid = Application.Current.Properties["userid"].ToString();
            demoMode = Application.Current.Properties["DemoMode"].ToString() == "true";
            SetCheckInButtonState(checkIn.IsCheckedIn() ? checkInButtonState.CheckedIn : checkInButtonState.AwaitingCheckIn);

            // GetServerResponse gives "" on any failure, so the remote settings then keep the
            // defaults of RemoteSettingsData.
            string settings = await GetServerResponse(this, null, "https://shop.example/geonew/remotesettings.php", "user=" + userid + "&appversion=" + appVersion);
            try
            {
                if (settings != "")
                    JsonConvert.PopulateObject(settings, remoteData);
            }
            catch (Exception ex)
            {
                AddDebugLog("(Main52)" + ex.Message);
            }
            // Set only after the settings load, so the server's allowCheckinCorrection decides
            // whether the button shows.
            TimeCorrectionButton.IsVisible = remoteData.allowCheckinCorrection;

            // Setup is shown unless SetupComplete is exactly "true"; otherwise login opens when a
            // saved username or saved password key exists.
            if (!Application.Current.Properties.ContainsKey("SetupComplete") || Application.Current.Properties["SetupComplete"].ToString() != "true")
            {
                isSettingUp = true;
                OpenLeadView(new SetupPage(), PageType.Setup);
            }
            else if (Application.Current.Properties.ContainsKey("loginusername0") || Application.Current.Properties.ContainsKey("User1SavePassword"))
            {
                OpenLeadView(new LoginPage(), PageType.Login);
            }
            else
            {
                // A setup without a login: nothing to log in with, so the main page stays open.
                LoginDidComplete();
            }
        }

        public void OnSleep()
        {
            // Not awaited, so the app may sleep before the write finishes.
            Application.Current.SavePropertiesAsync();
        }

        public void OnResume()
        {
            SetCheckInButtonState(checkIn.IsCheckedIn() ? checkInButtonState.CheckedIn : checkInButtonState.AwaitingCheckIn);
        }

        void CheckInButtonClicked(object sender, EventArgs e)
        {
            if (buttonState == checkInButtonState.CheckedIn)
                checkIn.RunCheckOut(CheckIn.checkInContext.ButtonPressed, sender, e);
            else
                checkIn.RunCheckInLogic(CheckIn.checkInContext.ButtonPressed, sender, e);
        }

        /// <summary>
        /// Only records the state and updates the text; the CheckIn object is not called from here.
        /// </summary>
        public void SetCheckInButtonState(checkInButtonState state)
        {
            buttonState = state;
            switch (state)
            {
                case checkInButtonState.CheckingIn:
                    CheckInButton.Text = "Checking In...";
                    StatusLabel.Text = "Checking in...";
                    break;
                case checkInButtonState.CheckedIn:
                    CheckInButton.Text = "Check Out";
                    // Reads clubnumber without a check, so the key must exist whenever CheckedIn
                    // is set.
                    StatusLabel.Text = "Checked in at store #" + Application.Current.Properties["clubnumber"];
                    break;
                case checkInButtonState.CheckingOut:
                    CheckInButton.Text = "Checking Out...";
                    StatusLabel.Text = "Checking out...";
                    break;
                case checkInButtonState.CheckedOut:
                    CheckInButton.Text = "Check In";
                    StatusLabel.Text = "Checked out";
                    break;
                case checkInButtonState.Error:
                    CheckInButton.Text = "Check In";
                    StatusLabel.Text = "Check-in error";
                    break;
                default:
                    CheckInButton.Text = "Check In";
                    StatusLabel.Text = "Not checked in";
                    break;
            }
        }

        public void SetOverlay(bool visible)
        {
            Overlay.IsVisible = visible;
        }

        /// <summary>
        /// Replaces whatever lead view was showing; the overlay goes up with it.
        /// </summary>
        void OpenLeadView(View view, PageType type)
        {
            LeadViewHolder.Content = view;
            LeadViewHolder.IsVisible = true;
            SetOverlay(true);
            SetPageType(type);
        }

        /// <summary>
        /// The open page, read by CheckIn (its type) and PhotoPage (its number).
        /// </summary>
        void SetPageType(PageType type)
        {
            currentInnerPageType = type;
            isInInnerPage = (int)type;
        }

        public void CloseLeadView(object sender, EventArgs e)
        {
            // Makes a second close harmless, so OpenGoToPage is not queued twice.
            if (LeadViewHolder.Content == null)
                return;
            LeadViewHolder.Content = null;
            LeadViewHolder.IsVisible = false;
            SetOverlay(false);
            // If an inner page lies under the lead view, the page type returns to it; otherwise it
            // becomes None.
            SetPageType(InnerPageContent.Content == null ? PageType.None : innerPageType);
            // The caller may still be closing (SetOverlay after this call), so the next page opens
            // after it.
            Device.BeginInvokeOnMainThread(OpenGoToPage);
        }

        PageType innerPageType = PageType.None;

        /// <summary>
        /// innerPageType is kept so that closing a lead view or the PDF page restores this page's
        /// type.
        /// </summary>
        void OpenInnerPage(View view, PageType type)
        {
            InnerPageContent.Content = view;
            InnerPageHolder.IsVisible = true;
            innerPageType = type;
            SetPageType(type);
        }

        public void CloseInnerPage(object sender, EventArgs e)
        {
            if (InnerPageContent.Content == null)
                return;
            InnerPageContent.Content = null;
            InnerPageHolder.IsVisible = false;
            innerPageType = PageType.None;
            SetPageType(PageType.None);
            Device.BeginInvokeOnMainThread(OpenGoToPage);
        }

        public void OpenPDFView(object sender, EventArgs e)
        {
            PDFPageHolder.Content = new PDFPage();
            PDFPageHolder.IsVisible = true;
            SetPageType(PageType.PDF);
        }

        /// <summary>
        /// No guard, since the home button calls this whether or not a PDF is open; it then only
        /// resets the page type to innerPageType.
        /// </summary>
        public void ClosePDFPage(object sender, EventArgs e)
        {
            PDFPageHolder.Content = null;
            PDFPageHolder.IsVisible = false;
            SetPageType(innerPageType);
        }

        void OpenGoToPage()
        {
            // Cleared before opening, so a page opened here that later closes does not reopen
            // itself. Example: goToPage 8 opens PhotoPage as a lead view and leaves goToPage at 0.
            int page = goToPage;
            goToPage = 0;
            if (page == (int)PageType.Products)
                OpenInnerPage(new ProductViewPage(), PageType.Products);
            else if (page == (int)PageType.Setup)
                OpenLeadView(new SetupPage(), PageType.Setup);
            else if (page == (int)PageType.Photo)
                OpenLeadView(new PhotoPage(), PageType.Photo);
            else if (page == (int)PageType.CheckinLog)
                OpenLeadView(new CheckinLog(), PageType.CheckinLog);
        }

        void HomeButtonClicked(object sender, EventArgs e)
        {
            ClosePDFPage(sender, e);
            // The products view handles the home button itself through the message; any other
            // inner page is closed here.
            if (currentInnerPageType == PageType.Products)
                MessagingCenter.Send(this, "HomeMenuButtonClickedProductView");
            else
                CloseInnerPage(sender, e);
        }

        void SettingsButtonClicked(object sender, EventArgs e)
        {
            OpenLeadView(new SettingsPage(), PageType.Settings);
        }

        void DocumentsButtonClicked(object sender, EventArgs e)
        {
            OpenInnerPage(new DocumentsPage(), PageType.Documents);
        }

        void GPSButtonClicked(object sender, EventArgs e)
        {
            OpenLeadView(new GPSPage(), PageType.GPS);
        }

        void TimeCorrectionButtonClicked(object sender, EventArgs e)
        {
            OpenLeadView(new TimeCorrectionPage(), PageType.TimeCorrection);
        }

        public void OpenChooseStorePage(object sender, EventArgs e)
        {
            OpenLeadView(new ChooseStorePage(), PageType.ChooseStore);
        }

        public void StoreSelectionDidComplete()
        {
            // Closing first queues OpenGoToPage, and only then does CheckIn continue with the
            // chosen store.
            CloseLeadView(this, null);
            checkIn.StoreSelectionDidComplete(this, null);
        }

        public void StoreSelectionWasCancelled()
        {
            CloseLeadView(this, null);
            checkIn.StoreSelectionWasCancelled();
        }

        /// <summary>
        /// Keeps the check-in time in the form TimeCorrectionPage writes ("1:05pm"), refreshes the
        /// product cache and asks for a photo when one is due.
        /// </summary>
        public void CheckInDidComplete(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // The am/pm part comes from the current culture and is then lowercased.
            Application.Current.Properties["lastCheckInTime"] = now.ToString("h:mmtt").ToLowerInvariant();
            Application.Current.SavePropertiesAsync();
            new RenovationProducts().SetCachedProductList(sender, e);
            // A photo is asked for only when the server names a photo request and
            // photoRequestResetDays have passed since lastPhotoTakenDay.
            if (!string.IsNullOrEmpty(remoteData.requestTakePhoto) && DaysHavePassed("lastPhotoTakenDay", remoteData.photoRequestResetDays))
                OpenLeadView(new PhotoPage(), PageType.Photo);
        }

        /// <summary>
        /// True when the day of the year stored under key is 0, from an earlier year, or at least
        /// days ago.
        /// </summary>
        bool DaysHavePassed(string key, int days)
        {
            // The key must exist and hold an integer, or this throws. Examples: lastDay 360 and
            // today 5 gives true, since today < lastDay; lastDay 100, today 103 and days 7 gives
            // false, since 3 < 7.
            int lastDay = int.Parse(Application.Current.Properties[key].ToString());
            int today = DateTime.Today.DayOfYear;
            return lastDay == 0 || today < lastDay || today - lastDay >= days;
        }

        public void LoginDidComplete()
        {
            // Runs after setup or login, so the button reflects the saved check-in state of
            // whichever user is now active.
            SetCheckInButtonState(checkIn.IsCheckedIn() ? checkInButtonState.CheckedIn : checkInButtonState.AwaitingCheckIn);
            CheckForUnreadDocuments(this, null);
            if (remoteData.showPromotorPromise && DaysHavePassed("lastPromotorPromiseAnsweredDay", remoteData.promotorPromiseResetDays))
                OpenInnerPage(new PromoterPromisePage(), PageType.PromoterPromise);
        }

        public void LogOut()
        {
            // When switching users, the key isCheckedIn plus the user index must exist; "1" means
            // that user is still checked in and is checked out first.
            if (onOpenLoginSwitchUsers && Application.Current.Properties["isCheckedIn" + currentUserIndex.ToString()].ToString() == "1")
                checkIn.RunCheckOut(CheckIn.checkInContext.UserSwitchLogIn, this, null);
            apiToken = "";
            OpenLeadView(new LoginPage(), PageType.Login);
            onOpenLoginSwitchUsers = false;
        }

        public async void CheckForUnreadDocuments(object sender, EventArgs e)
        {
            // The unread dot shows when the documents check returns false.
            DocumentsUnreadDot.IsVisible = !await new DocumentsFunctions().CheckForUnreadDocuments(sender, e);
        }

        public void LogGeofencingEvent(string type, string club, string latitude, string longitude)
        {
            // Entries are kept per user under a "User<n>" prefix. The first id is 0, and each
            // later one is one above the stored currentGeofencingLogID; for example, a stored "4"
            // writes geofencingLog5. Nothing here removes entries.
            string prefix = "User" + currentUserIndex.ToString();
            int id = 0;
            if (Application.Current.Properties.ContainsKey(prefix + "currentGeofencingLogID"))
                id = int.Parse(Application.Current.Properties[prefix + "currentGeofencingLogID"].ToString()) + 1;
            Application.Current.Properties[prefix + "geofencingLog" + id.ToString()] = DateTime.Now.ToString("MM/dd/yyyy h:mmtt") + " " + type + " store #" + club + " (" + latitude + ", " + longitude + ")";
            Application.Current.Properties[prefix + "currentGeofencingLogID"] = id.ToString();
            Application.Current.SavePropertiesAsync();
        }

        public void AddDebugLog(string text)
        {
            string log = Application.Current.Properties.ContainsKey("debugLog") ? Application.Current.Properties["debugLog"].ToString() : "";
            // Appends one timestamped line per call, so the debug log only grows.
            Application.Current.Properties["debugLog"] = log + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + " " + text + "\n";
            Application.Current.SavePropertiesAsync();
        }

        public async Task<string> GetServerResponse(object sender, EventArgs e, string url, string postData)
        {
            // Callers test the result for "" to detect a failed request.
            return await ReadBody(await ConnectionHandler.PostAsync(sender, e, url, postData));
        }

        public async Task<string> GetServerResponseWithAuthorization(object sender, EventArgs e, string url)
        {
            // apiToken holds the raw body from AuthenticateServer; any double quotes in it are
            // removed before it is sent.
            return await ReadBody(await ConnectionHandler.PostAsyncWithAuthentication(sender, e, url, "", apiToken.Replace("\"", "")));
        }

        static async Task<string> ReadBody(HttpResponseMessage response)
        {
            if (response == null || !response.IsSuccessStatusCode)
                return "";
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> AuthenticateServer(string user, string password)
        {
            // User and password are URL-escaped, and null is sent as an empty value.
            HttpResponseMessage response = await ConnectionHandler.PostAsync(this, null, CoreAppData.LANRINIABaseURL + "api/Authenticate", "username=" + Uri.EscapeDataString(user ?? "") + "&password=" + Uri.EscapeDataString(password ?? ""));
            // On failure "Error" is returned and apiToken keeps its earlier value.
            if (response == null || response.StatusCode != HttpStatusCode.OK)
                return "Error";
            apiToken = await response.Content.ReadAsStringAsync();
            return apiToken;
        }

        /// <summary>
        /// Asks on a pool thread, so the main loop is not waiting on itself.
        /// </summary>
        public string CheckServer()
        {
            // Result blocks the calling thread until the check finishes; any reply other than
            // "true" becomes "false".
            return Task.Run(ConnectionHandler.CheckLANRINIAServer).Result == "true" ? "true" : "false";
        }

        public void PrivacyPolicyClicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://shop.example/privacy.php"));
        }

        public void OnCallRENVOLORSupportTapped(object sender, EventArgs e)
        {
            // The phone number comes from remote settings, so it is empty until they load.
            Device.OpenUri(new Uri("tel:" + remoteData.leadPhoneNumber));
        }
    }
}
