/*
 * Code-behind for a login view that keeps several user accounts in numbered slots and signs the
 * current one in. Each slot's settings live in Application.Current.Properties under keys ending in
 * the slot index, and its password lives in SecureStorage. The slot in use comes from
 * MainPage.main.currentUserIndex. Switch-user, add-user and status overlays change that index,
 * fill the login fields, and write the slot's keys back. SetupNext1B checks the credentials
 * against one or both remote services named by the remoteData flags. SetupNext1D then passes
 * control back to MainPage.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using static System.Net.Mime.MediaTypeNames;
using Application = Xamarin.Forms.Application;

namespace MelleNix
{
    public partial class LoginPage : ContentView
    {
        /// <summary>
        /// View model for the user list. It is set as BindingContext, and its PropertyChanged event
        /// drives SwitchUserSelected.
        /// </summary>
        UserListViewModel userListViewData;
        /// <summary>
        /// KeyboardOpened stores the scroll offset and view that were in place before the keyboard
        /// appeared, and KeyboardClosed scrolls back to them.
        /// </summary>
        double lastScrollPosition;
        ScrollView lastScrollView;
        /// <summary>
        /// Set while a login or screen fade runs, so a second tap during that time returns at once
        /// instead of starting an overlapping run.
        /// </summary>
        bool isTransitioning = false;
        /// <summary>
        /// Counts automatic login retries after a failure when the password is remembered. It also
        /// stops a second spinner timer from being started on each retry.
        /// </summary>
        int loginAttempts = 0;
        public LoginPage()
        {
            InitializeComponent();
            System.Console.Write("CONSTRUCTING LOGIN PAGE");
            // The outer layout takes 85% of the screen height and the full screen width.
            this.ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
            this.ParentStackLayout.WidthRequest = MainPage.screenWidth;


            System.Console.WriteLine("Width: " + Application.Current.MainPage.Width.ToString());
            // On screens wider than MainPage.tabletWidth, each content block is limited to half
            // the page width.
            if (Application.Current.MainPage.Width > MainPage.tabletWidth)
            {
                this.LoginFirstPageContentParent.WidthRequest = Application.Current.MainPage.Width * 0.5;
                this.AddUserOverlayContentParent.WidthRequest = Application.Current.MainPage.Width * 0.5;
                this.NoUsernameOverlayContentParent.WidthRequest = Application.Current.MainPage.Width * 0.5;
                this.LoginOverlayContentParent.WidthRequest = Application.Current.MainPage.Width * 0.5;
            }

            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            // Dividing raw pixels by density gives device-independent units. For example, 1920
            // pixels at density 3 is 640 units, which is just outside the small-screen case below.
            var width = displayInfo.Width / displayInfo.Density;
            var height = displayInfo.Height / displayInfo.Density;

            // Heights under 640 units shrink the switch-user buttons and label. The lower bound of
            // 5 keeps a zero or near-zero reported height from counting as a small screen.
            if (height < 640 && height > 5)
            {
                this.SwitchUsersRemoveButton.WidthRequest = 30f;
                this.SwitchUsersRemoveButton.HeightRequest = 30f;
                this.SwitchUsersAddButton.WidthRequest = 30;
                this.SwitchUsersAddButton.HeightRequest = 20;
                this.SwitchUsersLabel.FontSize = 24f;
            }

            // Defaults to "true", so the remember-password switch is on when no saved setting is
            // found.
            string rememberPassword = "true";
            // A phone from before several users has only the User1* keys, so slot 0 is filled
            // from them before the user list is read.
            if (Application.Current.Properties.ContainsKey("loginusername" + MainPage.main.currentUserIndex.ToString()))
            {
                System.Console.Write("MainPage.main.currentUserIndex:" + MainPage.main.currentUserIndex.ToString());
                this.UsernameField.Text = Application.Current.Properties["loginusername" + MainPage.main.currentUserIndex.ToString()].ToString();
                // Reads the saved password for the same slot as the username. An empty value
                // results when the user chose not to remember it.
                this.PasswordField.Text = SecureStorage.GetAsync("loginpassword" + MainPage.main.currentUserIndex.ToString()).Result;
                rememberPassword = Application.Current.Properties["loginsavepassword" + MainPage.main.currentUserIndex.ToString()].ToString();
            }
            else if (Application.Current.Properties.ContainsKey("User1SavePassword"))
            {
                System.Console.Write("Using legacy multi-user variables");
                // The legacy copy runs only while slot 0 has no remember setting of its own, so a
                // slot already filled is not overwritten.
                if (Application.Current.Properties.ContainsKey("loginsavepassword0") == false)
                {
                    Application.Current.Properties["loginusername0"] = Application.Current.Properties["User1Username"];
                    SecureStorage.SetAsync("loginpassword0", Application.Current.Properties["User1Password"].ToString());
                    Application.Current.Properties["loginsavepassword0"] = Application.Current.Properties["User1SavePassword"];
                    this.UsernameField.Text = Application.Current.Properties["loginusername0"].ToString();
                    // Fills the field from the legacy plain value directly rather than reading
                    // back the SecureStorage entry that was just written.
                    this.PasswordField.Text = Application.Current.Properties["User1Password"].ToString();
                    rememberPassword = Application.Current.Properties["loginsavepassword0"].ToString();
                    // Only the legacy password key is removed. The legacy username and remember
                    // keys stay behind.
                    Application.Current.Properties.Remove("User1Password");
                    Application.Current.SavePropertiesAsync();
                }
            }

            userListViewData = new UserListViewModel();
            userListViewData.PropertyChanged += new PropertyChangedEventHandler(SwitchUserSelected);
            this.BindingContext = userListViewData;

            // With more than one slot, the username entry is locked. The account is then chosen
            // through the switch-user list rather than typed.
            if (MainPage.main.maxUserIndex > 0)
            {
                this.UsernameField.IsEnabled = false;
            }

            // Quote characters are stripped so a stored value like "\"false\"" still matches. Any
            // value other than false, including an empty one, leaves the switch on.
            rememberPassword = rememberPassword.Replace("\"", "");
            if (rememberPassword == "false")
            {
                rememberPasswordSwitch.IsToggled = false;
            }
            else
            {
                rememberPasswordSwitch.IsToggled = true;
            }

            // KeyboardFlags.None turns off capitalisation, spellcheck and suggestions for the
            // username entry.
            Keyboard keyboard = Keyboard.Create(KeyboardFlags.None);
            this.UsernameField.Keyboard = keyboard;


            // When MainPage asks for it, the view opens straight on the switch-user overlay.
            if (MainPage.onOpenLoginSwitchUsers == true)
            {
                this.GoToSwitchUserScreen(this, null);
            }
        }
        async void GoToSwitchUserScreen(object sender, EventArgs args)
        {
            // Clearing the selection first means the next tap on any user, even the one picked
            // last time, counts as a new selection.
            this.UsersListView.SelectedItem = null;
            this.SwitchUserOverlay.IsVisible = true;

        }

        /// <summary>
        /// Runs on every property change of the view model, not only on selection. The two null
        /// checks below skip the changes caused by resetting the selection to null.
        /// </summary>
        async void SwitchUserSelected(object sender, PropertyChangedEventArgs args)
        {
            if (this.UsersListView.SelectedItem == null)
            {
                return;
            }

            if (userListViewData.SelectedUser == null)
            {
                return;
            }

            System.Console.WriteLine("Received item selected : " + userListViewData.SelectedUser.UserId.ToString() + " " + this.SwitchUsersRemoveStackLayout.IsVisible.ToString());

            // The remove panel being visible decides whether a tap removes a user or switches to
            // that user.
            if (this.SwitchUsersRemoveStackLayout.IsVisible == true)
            {
                int userid = userListViewData.SelectedUser.UserId;
                string username = Application.Current.Properties["loginusername" + userid.ToString()].ToString();
                // The name in the confirmation text is read from the slot's loginusername key, not
                // from the list item.
                var answer = await MainPage.main.DisplayAlert("Remove User", "Are you sure you want to remove user " + username + "? This cannot be undone.", "Yes", "No");
                if (answer == true)
                {
                    this.SwitchUsersRemoveStackLayout.IsVisible = false;
                    userListViewData.RemoveUser(userListViewData.SelectedUser);
                    // The slot's keys are blanked rather than deleted, and the check-in flag and
                    // check-in day go back to "0". maxUserIndex is not lowered, so a removed slot
                    // number is not handed out again.
                    Application.Current.Properties["loginusername" + userid.ToString()] = "";
                    SecureStorage.SetAsync("loginpassword" + userid.ToString(), "");
                    Application.Current.Properties["loginsavepassword" + userid.ToString()] = "";
                    Application.Current.Properties["username" + userid.ToString()] = "";
                    Application.Current.Properties["companyname" + userid.ToString()] = "";
                    Application.Current.Properties["isCheckedIn" + userid.ToString()] = "0";
                    Application.Current.Properties["lastCheckInUpdateTime" + userid.ToString()] = "";
                    Application.Current.Properties["lastCheckOutTime" + userid.ToString()] = "";
                    Application.Current.Properties["lastCheckOutReason" + userid.ToString()] = "";
                    Application.Current.Properties["lastCheckInDay" + userid.ToString()] = "0";
                    Application.Current.Properties["lastCheckOutDay" + userid.ToString()] = "";
                    Application.Current.Properties["lastCheckOutWarning" + userid.ToString()] = "";
                    Application.Current.SavePropertiesAsync();
                }
                else
                {
                    this.SwitchUsersRemoveStackLayout.IsVisible = false;
                }

                // Clearing the list selection here lets the same row be tapped again. The
                // SelectedUser checks above then skip the change events this causes.
                this.UsersListView.SelectedItem = null;
            }

            else
            {
                System.Console.WriteLine("Received item selected " + userListViewData.SelectedUser.UserId.ToString());
                this.SwitchUserOverlay.IsVisible = false;
                // The chosen slot becomes current both in memory and in the saved currentUserIndex
                // key, stored as a string. Later logins save the password under this slot.
                MainPage.main.currentUserIndex = userListViewData.SelectedUser.UserId;
                Application.Current.Properties["currentUserIndex"] = userListViewData.SelectedUser.UserId.ToString();
                Application.Current.SavePropertiesAsync();
                this.UsernameField.Text = Application.Current.Properties["loginusername" + userListViewData.SelectedUser.UserId.ToString()].ToString();
                this.PasswordField.Text = SecureStorage.GetAsync("loginpassword" + userListViewData.SelectedUser.UserId.ToString()).Result;

                // Same quote stripping and "anything but false means on" rule as in the
                // constructor.
                string rememberPassword = Application.Current.Properties["loginsavepassword" + userListViewData.SelectedUser.UserId.ToString()].ToString();
                rememberPassword = rememberPassword.Replace("\"", "");
                if (rememberPassword == "false")
                {
                    rememberPasswordSwitch.IsToggled = false;
                }
                else
                {
                    rememberPasswordSwitch.IsToggled = true;
                }
            }

           

            this.UsersListView.SelectedItem = null;
        }

        /// <summary>
        /// Only the add-user password entry is affected. The main password field keeps its own
        /// masking.
        /// </summary>
        async void ShowPasswordToggled(object sender, EventArgs args)
        {
            if (showPasswordSwitch.IsToggled == true)
            {
                AddUserPasswordField.IsPassword = false;
            }
            else
            {
                AddUserPasswordField.IsPassword = true;
            }
        }
        public void SwitchUsersRemove(object sender, System.EventArgs args)
        {
            this.SwitchUsersRemoveStackLayout.IsVisible = true;
        }
        public void SwitchUsersRemoveCancel(object sender, System.EventArgs args)
        {
            this.SwitchUsersRemoveStackLayout.IsVisible = false;
        }
        public void SwitchUsersAdd(object sender, System.EventArgs args)
        {
            this.AddUserOverlay.IsVisible = true;
            // Closing the remove panel means a removal that was started does not carry over after
            // the add-user form closes.
            this.SwitchUsersRemoveStackLayout.IsVisible = false;
        }
        /// <summary>
        /// Resets the form to its defaults (empty fields, remember on), but unlike
        /// AddUserCancelClicked it leaves the switch-user overlay as it was.
        /// </summary>
        public void AddUserBackButtonClicked(object sender, System.EventArgs args)
        {
            this.AddUserOverlay.IsVisible = false;
            this.SwitchUsersRemoveStackLayout.IsVisible = false;
            this.AddUserUsernameField.Text = "";
            this.AddUserRememberPasswordSwitch.IsToggled = true;
            this.AddUserPasswordField.Text = "";
        }
        public void AddUserSubmitClicked(object sender, System.EventArgs args)
        {
            System.Console.WriteLine("Add User Submit");
            this.SwitchUserOverlay.IsVisible =false;

            // The new slot is the saved maxUserIndex plus one. For example, "2" gives slot 3 and
            // keys such as loginusername3. The key must hold an integer string, because
            // Int32.Parse throws otherwise.
            int newUserIndex = Int32.Parse(Application.Current.Properties["maxUserIndex"].ToString()) + 1;
            System.Console.WriteLine("newUserIndex:" + newUserIndex.ToString());
            MainPage.main.maxUserIndex = newUserIndex;
            MainPage.main.currentUserIndex = newUserIndex;
            Application.Current.Properties["currentUserIndex"] = newUserIndex.ToString();
            Application.Current.Properties["maxUserIndex"] = newUserIndex.ToString();
            Application.Current.Properties["loginusername" + newUserIndex.ToString()] = this.AddUserUsernameField.Text;
            Application.Current.Properties["username" + newUserIndex.ToString()] = "";
            Application.Current.Properties["companyname" + newUserIndex.ToString()] = "";
            if (AddUserRememberPasswordSwitch.IsToggled == true)
            {
                // With remember off, an empty password is stored so the slot never keeps an old
                // secret.
                SecureStorage.SetAsync("loginpassword" + newUserIndex.ToString(), this.AddUserPasswordField.Text);
                Application.Current.Properties["loginsavepassword" + newUserIndex.ToString()] = "true";
            }
            else
            {
                SecureStorage.SetAsync("loginpassword" + newUserIndex.ToString(), "");
                Application.Current.Properties["loginsavepassword" + newUserIndex.ToString()] = "false";
            }

            // A new slot starts with "0" in every check-in field. Removal instead writes empty
            // strings to most of these.
            Application.Current.Properties["isCheckedIn" + newUserIndex.ToString()] = "0";
            Application.Current.Properties["lastCheckInUpdateTime" + newUserIndex.ToString()] = "0";
            Application.Current.Properties["lastCheckOutTime" + newUserIndex.ToString()] = "0";
            Application.Current.Properties["lastCheckOutReason" + newUserIndex.ToString()] = "0";
            Application.Current.Properties["lastCheckInDay" + newUserIndex.ToString()] = "0";
            Application.Current.Properties["lastCheckOutDay" + newUserIndex.ToString()] = "0";
            Application.Current.Properties["lastCheckOutWarning" + newUserIndex.ToString()] = "0";
            Application.Current.SavePropertiesAsync();

            // The entered credentials are copied into the main login fields. The next login
            // attempt therefore uses the new account without a reload.
            userListViewData.AddUser(this.AddUserUsernameField.Text, newUserIndex);
            this.UsernameField.Text = this.AddUserUsernameField.Text;
            this.PasswordField.Text = this.AddUserPasswordField.Text;
            this.rememberPasswordSwitch.IsToggled = this.AddUserRememberPasswordSwitch.IsToggled;
            this.AddUserUsernameField.Text = "";
            this.AddUserRememberPasswordSwitch.IsToggled = true;
            this.AddUserPasswordField.Text = "";

            this.SwitchUserOverlay.IsVisible = false;
            this.AddUserOverlay.IsVisible = false;
            LoginFirstPage.IsVisible = true;
        }
        /// <summary>
        /// Returns to the switch-user overlay with the form reset. The cleared selection makes the
        /// next tap count as new.
        /// </summary>
        public void AddUserCancelClicked(object sender, System.EventArgs args)
        {
            System.Console.WriteLine("Add User Cancel");
            this.AddUserUsernameField.Text = "";
            this.AddUserRememberPasswordSwitch.IsToggled = true;
            this.AddUserPasswordField.Text = "";
            this.AddUserOverlay.IsVisible = false;
            this.SwitchUserOverlay.IsVisible = true;
            this.UsersListView.SelectedItem = null;
        }
        /// <summary>
        /// Only on Android screens up to 630 units tall does the view scroll the focused entry
        /// above the keyboard.
        /// </summary>
        async void KeyboardOpened(object sender, System.EventArgs args)
        {
            if (Xamarin.Forms.Device.RuntimePlatform != "Android")
            {
                return;
            }

            if (MainPage.screenHeight > 630)
            {
                return;
            }

            var entry = sender as Entry;
            if (entry == null) { return; }

            View prevEntryFrame = null;
            // The entry's wrapping frame is found by climbing two, three or four parents to the
            // first one whose ClassId is "OuterEntryFrame". If none matches, nothing scrolls.
            if (entry.Parent.Parent.ClassId == "OuterEntryFrame")
            {
                prevEntryFrame = entry.Parent.Parent as View;
            }
            else if (entry.Parent.Parent.Parent.ClassId == "OuterEntryFrame")
            {
                prevEntryFrame = entry.Parent.Parent.Parent as View;
            }
            else if (entry.Parent.Parent.Parent.Parent.ClassId == "OuterEntryFrame")
            {
                prevEntryFrame = entry.Parent.Parent.Parent.Parent as View;
            }
            if (prevEntryFrame == null) { return; }

            // The frame is expected to sit two levels below the ScrollView. Any other layout
            // leaves the scroll untouched.
            var scrollView = prevEntryFrame.Parent.Parent as ScrollView;
            if (scrollView == null) { return; }

            lastScrollPosition = scrollView.ScrollY;
            lastScrollView = scrollView;
            // Scrolls so the frame sits 50 units below the top. For example, a frame at Y 400
            // scrolls to 350.
            scrollView.ScrollToAsync(0, (prevEntryFrame.Y - 50), true);
        }

        async void KeyboardClosed(object sender, System.EventArgs args)
        {
            if (Xamarin.Forms.Device.RuntimePlatform != "Android")
            {
                return;
            }

            if (MainPage.screenHeight > 630)
            {
                return;
            }

            // Only restores a position if KeyboardOpened saved a view. Otherwise closing the
            // keyboard does nothing.
            if (lastScrollView != null)
            {
                lastScrollView.ScrollToAsync(0, lastScrollPosition, true);
            }
                


        }

        async void SetupCallRENVOLOR(object sender, System.EventArgs args)
        {
            MainPage.main.OnCallRENVOLORSupportTapped(sender, args);
        }
        async void SetupNoLogin(object sender, System.EventArgs args)
        {
            this.NoUsernameOverlay.IsVisible = true;
        }
        async void SetupBack1C(object sender, System.EventArgs args)
        {
            this.LoginOverlay.IsVisible = false;
            this.NoUsernameOverlay.IsVisible = false;
        }
        /// <summary>
        /// Signs the current slot in. It shows a status overlay, asks each enabled remote service
        /// in turn, and leaves one of three buttons visible: continue on success, back for wrong
        /// credentials, and retry for technical or connection errors.
        /// </summary>
        async void SetupNext1B(object sender, System.EventArgs args)
        {
            if (isTransitioning == true)
            {
                return;
            }
            isTransitioning = true;

            string userField = this.UsernameField.Text;
            string password= this.PasswordField.Text;
            // Two fixed usernames are swapped for a demo account address and a password from
            // remoteData. This swap only affects the first service below, since the second one
            // posts the field text itself.
            if (this.UsernameField.Text == "Apple" || this.UsernameField.Text == "Google")
            {
                userField = "demo.reviewer@mail.example";
                password = MainPage.main.remoteData.demoAccountPassword;
            }

            this.SubmitLeadIcon.Source = "checkinbuttoncircledark.png";
            this.SetupNext1ButtonC.IsVisible = false;
            this.SetupBack1ButtonC.IsVisible = false;
            this.SetupRetry1ButtonC.IsVisible = false;
            this.LoginStatus.Text = "Logging in...";
            this.LoginOverlay.IsVisible = true;
            this.SubmitLoginLoadingCircle.IsVisible = true;
            // The spinner timer starts only on the first attempt. It adds 6 degrees per tick and
            // wraps past 360 (357 becomes 3). It stops once the status overlay is hidden, because
            // the callback returns that overlay's visibility.
            if (this.loginAttempts == 0)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(5), () =>
                {
                    double rotation = this.SubmitLoginLoadingCircle.Rotation;
                    rotation += 6;
                    if (rotation > 360)
                    {
                        rotation = rotation - 360;
                    }
                    this.SubmitLoginLoadingCircle.Rotation = rotation;
                    return this.LoginOverlay.IsVisible;
                });
            }
            await this.LoginOverlay.FadeTo(100, 250);
            string result = "";




            System.Console.WriteLine("Logging in " + MainPage.main.remoteData.useLANRINIAAuthentification.ToString());
            // AuthenticateServer signals failure with the literal "Error". Any other string is
            // treated as a token and counts as success.
            if (MainPage.main.remoteData.useLANRINIAAuthentification == true)
            {
                string authResult = await MainPage.main.AuthenticateServer(userField, password);
                System.Console.WriteLine("result: " + (authResult == "Error" ? authResult : "token received"));
                this.SubmitLoginLoadingCircle.IsVisible = false;
                if (authResult != "Error")
                {
                    if (this.rememberPasswordSwitch.IsToggled == true)
                    {
                        // On success the password is stored or blanked for the current slot
                        // according to the switch. The null fallback keeps SecureStorage from
                        // getting a null value.
                        SecureStorage.SetAsync("loginpassword" + MainPage.main.currentUserIndex.ToString(), this.PasswordField.Text ?? "");
                        Application.Current.Properties["loginsavepassword" + MainPage.main.currentUserIndex.ToString()] = "true";
                    }
                    else
                    {
                        SecureStorage.SetAsync("loginpassword" + MainPage.main.currentUserIndex.ToString(), "");
                        Application.Current.Properties["loginsavepassword" + MainPage.main.currentUserIndex.ToString()] = "false";
                    }
                    // With only slot 0 in use, the username is also written to the unsuffixed
                    // loginusername key alongside loginusername0.
                    if (MainPage.main.maxUserIndex == 0)
                    {
                        Application.Current.Properties["loginusername"] = this.UsernameField.Text;
                        Application.Current.Properties["loginusername0"] = this.UsernameField.Text;
                    }
                    Application.Current.SavePropertiesAsync();
                    this.LoginStatus.Text = "Log in complete";
                    this.SubmitLeadIcon.Source = "checkinbuttoncheckeddark.png";
                    this.SetupNext1ButtonC.IsVisible = true;

                }
                else
                {
                    // With remember on, a failure is retried automatically. The first two failures
                    // retry, and the third resets the counter to 0 and shows the not-found
                    // message, so three attempts are made in all.
                    if (this.rememberPasswordSwitch.IsToggled == true)
                    {
                        this.loginAttempts++;
                        if (this.loginAttempts > 2)
                        {
                            this.loginAttempts = 0;
                            this.LoginStatus.Text = "Log in username or password not found.";
                            this.SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                            this.SetupBack1ButtonC.IsVisible = true;
                        }
                        else
                        {
                            // The flag is cleared so the nested call passes the guard. That call
                            // is not awaited, and this one returns at once.
                            isTransitioning = false;
                            this.SetupNext1B(sender, args);
                            return;
                        }
                    }
                    else
                    {
                        this.LoginStatus.Text = "Log in username or password not found.";
                        this.SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                        this.SetupBack1ButtonC.IsVisible = true;
                    }
                }


            }


            // This check is separate from the one above, so when both remoteData flags are set,
            // both services are asked in turn.
            if (MainPage.main.remoteData.useRENVOLORAuthentification == true)
            {

                // The username and password are escaped with Uri.EscapeDataString for the
                // form-encoded body, and a null field is sent as an empty value.
                string post_data = "user=" + MainPage.main.userid + "&loginusername=" + Uri.EscapeDataString(this.UsernameField.Text ?? "") + "&loginpassword=" + Uri.EscapeDataString(this.PasswordField.Text ?? "") + "&appversion=" + MainPage.main.appVersion + "&platform=" + Device.RuntimePlatform.ToString();
                try
                {
                    result = await MainPage.main.GetServerResponse(this, null, "https://shop.leadsservice.example/geoapplogin.php", post_data);
                }
                catch (Exception ex)
                {
                    // Any exception becomes "error". This is not empty, splits into one part and
                    // is not "notfound", so it ends in the technical error message with a retry
                    // button.
                    result = "error";
                }
                this.SubmitLoginLoadingCircle.IsVisible = false;
                // An empty reply is treated as no connection and offers a retry.
                if (result != "")
                {
                    string[] delimiters = { "/x/" };
                    // The reply is split on "/x/". For example, "complete/x/abc" gives two parts
                    // with "complete" first, which counts as success. A reply with two or more
                    // parts and any other first part is a technical error.
                    string[] items = result.Split(delimiters, StringSplitOptions.None);
                    if (items.Length > 1)
                    {
                        if (items[0] == "complete")
                        {
                            if (this.rememberPasswordSwitch.IsToggled == true)
                            {
                                SecureStorage.SetAsync("loginpassword" + MainPage.main.currentUserIndex.ToString(), this.PasswordField.Text);
                                Application.Current.Properties["loginsavepassword" + MainPage.main.currentUserIndex.ToString()] = "true";
                            }
                            else
                            {
                                SecureStorage.SetAsync("loginpassword" + MainPage.main.currentUserIndex.ToString(), "");
                                Application.Current.Properties["loginsavepassword" + MainPage.main.currentUserIndex.ToString()] = "false";

                            }
                            if (MainPage.main.maxUserIndex == 0)
                            {
                                Application.Current.Properties["loginusername"] = this.UsernameField.Text;
                                Application.Current.Properties["loginusername0"] = this.UsernameField.Text;
                            }
                            Application.Current.SavePropertiesAsync();
                            this.LoginStatus.Text = "Log in complete";
                            this.SubmitLeadIcon.Source = "checkinbuttoncheckeddark.png";
                            this.SetupNext1ButtonC.IsVisible = true;
                        }
                        else
                        {
                            this.LoginStatus.Text = "A technical error has occurred (8A)";
                            this.SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                            this.SetupRetry1ButtonC.IsVisible = true;
                        }
                    }
                    else
                    {
                        // A single-part reply of exactly "notfound" means wrong credentials and
                        // shows the back button. Every other single-part reply offers a retry.
                        if (result == "notfound")
                        {
                            this.LoginStatus.Text = "Log in username or password not found.";
                            this.SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                            this.SetupBack1ButtonC.IsVisible = true;
                        }
                        else
                        {
                            this.LoginStatus.Text = "A technical error has occurred (8A)";
                            this.SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                            this.SetupRetry1ButtonC.IsVisible = true;
                        }

                    }
                }
                else
                {
                    this.LoginStatus.Text = "Could not connect to server, make sure you have an internet connection and try again.";
                    this.SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                    this.SetupRetry1ButtonC.IsVisible = true;
                }
            }

            // Cleared after every outcome that reaches this point, so the back or retry buttons
            // can start a new attempt.
            isTransitioning = false;
        }

        /// <summary>
        /// The setup screen fades out and is hidden before MainPage is told the login completed,
        /// then closes this view and drops its overlay. The flag stays set, so further taps here
        /// return at once.
        /// </summary>
        async void SetupNext1D(object sender, System.EventArgs args)
        {
            if (isTransitioning == true)
            {
                return;
            }
            isTransitioning = true;
            await SetupScreen1.FadeTo(0, 250);
            this.SetupScreen1.IsVisible = false;
            MainPage.main.LoginDidComplete();
            MainPage.main.CloseLeadView(this, null);
            MainPage.main.SetOverlay(false);
        }
        async void PrivacyPolicyClicked(object sender, System.EventArgs args)
        {
            MainPage.main.PrivacyPolicyClicked(this, null);
        }
        /// <summary>
        /// The screen is made visible before the fade starts, so the fade is seen. The flag blocks
        /// other transitions until the fade ends.
        /// </summary>
        async void SetupBack2(object sender, System.EventArgs args)
        {
            if (isTransitioning == true)
            {
                return;
            }
            isTransitioning = true;
            this.SetupScreen1.IsVisible = true;
            await SetupScreen1.FadeTo(100, 250);
            isTransitioning = false;
        }

        /// <summary>
        /// Only hides the switch-user overlay. The list selection and remove panel are left as they
        /// are.
        /// </summary>
        async void SwitchUsersBackButtonClicked(object sender, System.EventArgs args)
        {
            this.SwitchUserOverlay.IsVisible = false;



        }
    }
}
