/*
 * Lets the user correct the time of their last check-in: it shows the stored check-in time, then
 * posts the picked hour and minute with the user, club and check-in identifiers to the server. On
 * an OK reply it stores the corrected time in 12-hour form and today's day of year, saves the
 * properties, shows a check mark and closes the view after one second. On any other status it logs
 * the reply and shows an alert. For failures other than 400, including no response at all, it
 * opens an email with the same details instead.
 */
using System;
using System.Net.Http;
using Plugin.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleNix
{
    public partial class TimeCorrectionPage : ContentView
    {
        public TimeCorrectionPage()
        {
            InitializeComponent();

            //set screen size
            ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
            ParentStackLayout.WidthRequest = MainPage.screenWidth;

            // The Properties indexer throws if "lastCheckInTime" was never stored, so a check-in
            // must have been saved before this view is built.
            string localcheckInTime = Application.Current.Properties["lastCheckInTime"].ToString();
            checkInTime.Text = "Check-in time: " + localcheckInTime;
        }

        async void SubmitClicked(object sender, EventArgs args)
        {

            // The overlay and status stay visible until the reply arrives and are hidden again
            // only on failure.
            submissionOverlay.IsVisible = true;
            submissionStatus.IsVisible = true;

            // TimeSpan gives Hours in 0–23 and Minutes in 0–59, which the 12-hour formatting below
            // relies on.
            int hours = timePicker.Time.Hours;
            int minutes = timePicker.Time.Minutes;

            // Only the two username values are escaped. The other values are appended as they are,
            // and the type is always "start".
            string requestContent = "type=start&user=" + Application.Current.Properties["userid"].ToString()
                + "&username=" + Uri.EscapeDataString(Application.Current.Properties["username"].ToString())
                + "&clubnumber=" + Application.Current.Properties["clubnumber"].ToString()
                + "&appversion=" + MainPage.main.appVersion
                + "&loginusername=" + Uri.EscapeDataString(Application.Current.Properties["loginusername"].ToString())
                + "&timehour=" + hours.ToString() + "&timeminute=" + minutes.ToString()
                + "&checkinid=" + Application.Current.Properties["lastCheckInID"].ToString() + "&token=" + MainPage.main.apiToken;

            // No response (no connection) is a failure that is not a 400, so the mail is sent.
            HttpResponseMessage response = await ConnectionHandler.PostAsync(this, null, "https://www.reports-portal.example/reports/geoappcorrectionsubmit.php", requestContent)
                ?? new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable) { Content = new StringContent("") };
            // The body is read before branching so the log and a 400 alert can show it. For the
            // substitute response it is empty.
            string data = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string isAmorPm = "am";

                string minutesString = minutes.ToString();
                // Example: 13:05 is past 11, so "pm"; past 12, so the hour becomes 1; minutes
                // under 10 get a leading zero, giving "1:05pm". 12:00 stays 12 and gives
                // "12:00pm".
                if (hours > 11)
                {
                    isAmorPm = "pm";
                }
                if (hours > 12)
                {
                    hours = hours - 12;
                }
                // The hour after midnight reads 12, e.g. 00:30 becomes "12:30am".
                if (hours == 0)
                {
                    hours = 12;
                }
                if (minutes < 10)
                {
                    minutesString = "0" + minutesString;
                }

                string localcheckInTime = hours.ToString() + ":" + minutesString + isAmorPm;

                // Only the day number is stored, for example 32 for 1 February, with no year.
                int doy = DateTime.Today.DayOfYear;
                string doyString = doy.ToString();
                Application.Current.Properties["lastCheckInCorrectionDay"] = doyString;

                Application.Current.Properties["lastCheckInTime"] = localcheckInTime;

                // Not awaited, so the save runs while the check mark is shown.
                Application.Current.SavePropertiesAsync();

                loadingIndicator.ShowCheckMark();
                SubmitStatusLabel.Text = "Done";

                // Returning false makes the timer fire once, closing the view one second after the
                // check mark appears.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    MainPage.main.CloseLeadView(this, null);
                    return false;
                });


            }
            else
            {
                MainPage.main.AddDebugLog("(Correction69)" + response.StatusCode.ToString() + " " + data);
                string customMessage = "";
                if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    // Only a 400 reply puts the server's text into the alert. Other failures show
                    // the generic message.
                    customMessage = ": " + data;
                }

                await MainPage.main.DisplayAlert("Error", "An error occurred while submitting " + customMessage, "Okay");

                // This runs after the alert is dismissed, so the user can edit the time and submit
                // again.
                submissionOverlay.IsVisible = false;
                submissionStatus.IsVisible = false;

                if (response.StatusCode != System.Net.HttpStatusCode.BadRequest)
                {
                    //API call failed, so build and send an email instead

                    string isAmorPm = "am";

                    string minutesString = minutes.ToString();
                    // The hours value is still the picker's 0–23 value here, because the success
                    // branch's changes never ran.
                    if (hours > 11)
                    {
                        isAmorPm = "pm";
                    }
                    if (hours > 12)
                    {
                        hours = hours - 12;
                    }
                    if (hours == 0)
                    {
                        hours = 12;
                    }
                    if (minutes < 10)
                    {
                        minutesString = "0" + minutesString;
                    }

                    string localcheckInTime = hours.ToString() + ":" + minutesString + isAmorPm;

                    // This also reads "companyname", which the request does not use, so that key
                    // must be stored too or this line throws.
                    string fullMessage = "Due to an error, a correction could not be sent.\n\nType: " + "Start Time" + "\n\nName: " + Application.Current.Properties["username"].ToString()
                        + "\nCompany: " + Application.Current.Properties["companyname"].ToString()
                        + "\nClub number: " + Application.Current.Properties["clubnumber"].ToString()
                        + "\nLocal Time: " + localcheckInTime
                        + "\n\n\nUser ID: " + Application.Current.Properties["userid"].ToString()
                + "\nUsername: " + Application.Current.Properties["loginusername"].ToString() + "\nCheck-in ID: " + Application.Current.Properties["lastCheckInID"].ToString();

                    var emailMessenger = CrossMessaging.Current.EmailMessenger;
                    // If the device cannot send email, nothing further happens after the alert.
                    if (emailMessenger.CanSendEmail)
                    {
                        // Send simple e-mail to single receiver without attachments, bcc, cc etc.
                        emailMessenger.SendEmail("support@reports-portal.example", "Correction for Club#" + Application.Current.Properties["clubnumber"].ToString(), fullMessage);

                    }
                }


            }
        }

        async void CancelClicked(object sender, EventArgs args)
        {
            // Closes the view without sending anything or changing the stored check-in time.
            MainPage.main.CloseLeadView(this, null);
        }
    }


}
