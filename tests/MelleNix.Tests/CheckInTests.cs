/*
 * Drives check-in and check-out through the UI and checks what reaches the backend and the saved
 * properties. Covers GPS check-in near store 4720, refusals for poor accuracy or no nearby store,
 * and manual choice with a remembered store. Also covers the built-in list when the backend is
 * down, refused and accepted check-outs, and paging of the geofencing log.
 */
using System;
using System.Globalization;
using MelleNix.Server;
using Xunit;

namespace MelleNix.Tests
{
    public class CheckInTests : AppTest
    {
        [Fact]
        public void CheckInByLocationIsSubmittedLoggedAndKept()
        {
            // MELLENIX_GPS is latitude, longitude, accuracy. 12 passes; the next test's 80 at the
            // same point is refused.
            Environment.SetEnvironmentVariable("MELLENIX_GPS", "30.3921,-97.7271,12");
            StartLoggedIn();
            // One second back so a visit stamped in the same second as the tap still matches
            // v.Time >= before.
            DateTime before = DateTime.Now.AddSeconds(-1);
            Phone.Tap("Check In");
            Assert.True(Phone.WaitForText("[button CheckInButton] Check Out"), Phone.Screen());
            Visit visit = Assert.Single(Visits("CheckIn", "4720"), v => v.Time >= before);
            Assert.Equal(Login, visit.Login);
            Assert.Contains("CheckIn store #4720 (30.3921, -97.7271)", Property("User0geofencingLog0"));
            // Saved as lowercase "h:mmtt", e.g. "3:07pm".
            Assert.Equal(DateTime.Now.ToString("h:mmtt").ToLowerInvariant(), Property("lastCheckInTime"));
            Assert.Equal("1", Property("isCheckedIn0"));
            Phone.Resume();
            Assert.Contains("[button CheckInButton] Check Out", Phone.Screen());
            Assert.Equal("1", Property("isCheckedIn0"));
        }

        [Fact]
        public void LowAccuracyOrNoStoreNearbyDoesNotCheckIn()
        {
            Environment.SetEnvironmentVariable("MELLENIX_GPS", "30.3921,-97.7271,80");
            StartLoggedIn();
            Phone.Tap("Check In");
            // Low accuracy drops into the store chooser, and cancelling there without a pick gives
            // a second notice.
            Assert.True(Phone.WaitForText("The GPS accuracy is too low"));
            Assert.Equal(MainPage.PageType.ChooseStore, MainPage.main.currentInnerPageType);
            Phone.Answer("Okay");
            Phone.Tap("Cancel");
            Assert.True(Phone.WaitForText("No store was chosen."));
            Phone.Answer("Okay");

            Environment.SetEnvironmentVariable("MELLENIX_GPS", "40.0,-100.0,10");
            Phone.Tap("Check In");
            // With no store at the point, the message names the coordinates and the flag stays
            // "0".
            Assert.True(Phone.WaitForText("No store was found at location 40, -100"));
            Assert.Contains("[button CheckInButton] Check In", Phone.Screen());
            Assert.Equal("0", Property("isCheckedIn0"));
        }

        [Fact]
        public void ManualCheckInChoosesAndRemembersTheStore()
        {
            // de-DE uses a comma as its decimal separator. No MELLENIX_GPS is set here, so the app
            // reports GPS unavailable and the store is chosen by hand.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            StartLoggedIn();
            Phone.Tap("Check In");
            Assert.True(Phone.WaitForText("GPS not available on this platform"));
            Phone.Answer("Okay");
            // The chooser lists states first (row 0 is MN), then the stores of the tapped state,
            // then one store's details.
            Assert.True(Phone.WaitForText("[row StoreListView 0] MN"));
            Phone.Tap("TX");
            Assert.True(Phone.WaitForText("] Austin #6188"));
            Phone.Tap("Austin #6188");
            Assert.True(Phone.WaitForText("label StoreNumberLabel: Store # 6188"));
            // Turning the remember switch on before Done stores both the number and the name with
            // its state.
            Phone.Flip("RememberLocationSwitch");
            Phone.Tap("Done");
            Assert.True(Phone.WaitForText("[button CheckInButton] Check Out"));
            Assert.Single(Visits("CheckIn", "6188"));
            Assert.Equal("6188", Property("rememberStoreNumber"));
            Assert.Equal("Austin #6188, TX", Property("rememberStoreName"));

            // Reopening shows the remembered store, and flipping the switch again leaves
            // rememberStoreName as it was. "Choose a different store" returns to the state list.
            MainPage.main.OpenChooseStorePage(this, null);
            Assert.Contains("label StoreAddressLabel: Austin #6188, TX", Phone.Screen());
            Phone.Flip("RememberLocationSwitch");
            Phone.Tap("Done");
            Assert.Equal("Austin #6188, TX", Property("rememberStoreName"));
            MainPage.main.OpenChooseStorePage(this, null);
            Phone.Tap("Choose a different store");
            Assert.True(Phone.WaitForText("[row StoreListView 1] TX"));
        }

        [Fact]
        public void ChooserFallsBackToTheBuiltInListAndStepsBack()
        {
            StartLoggedIn();
            // With the backend down the chooser warns and uses its built-in list, which includes
            // WV.
            Backend.Down = true;
            MainPage.main.OpenChooseStorePage(this, null);
            Assert.True(Phone.WaitForText("defaulting to built-in store list"));
            Phone.Answer("Okay");
            Assert.Contains("] WV", Phone.Screen());
            Phone.Tap("TX");
            Assert.True(Phone.WaitForText("] Amarillo #7676"));
            Phone.Tap("Amarillo #7676");
            Assert.True(Phone.WaitForText("Store # 7676"));
            // BackArrow from a store's details returns to that state's store list.
            Phone.Tap("BackArrow");
            Assert.True(Phone.WaitForText("] Amarillo #7676"));
        }

        [Fact]
        public void CheckOutIsSubmittedAndARefusedOneKeepsTheFlag()
        {
            // A saved check-in dated today's day of year makes the app start checked in.
            StartLoggedIn(("isCheckedIn0", "1"), ("lastCheckInDay0", DateTime.Now.DayOfYear.ToString()));
            Assert.Contains("[button CheckInButton] Check Out", Phone.Screen());
            // With a bad token the check-out is refused and the flag stays "1".
            MainPage.main.apiToken = "not-a-token";
            Phone.Tap("Check Out");
            Assert.True(Phone.WaitForText("Check-out could not be submitted"));
            Phone.Answer("Okay");
            Assert.Equal("1", Property("isCheckedIn0"));

            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // A second start on the same data folder, now under de-DE, where the check-out goes
            // through.
            StartLoggedIn(("isCheckedIn0", "1"), ("lastCheckInDay0", DateTime.Now.DayOfYear.ToString()));
            Phone.Tap("Check Out");
            Assert.True(Phone.WaitForText("label StatusLabel: Checked out"));
            Assert.NotEmpty(Visits("CheckOut", "4720"));
            Assert.Equal("0", Property("isCheckedIn0"));
        }

        [Fact]
        public void LogPageShowsNewestFirstAndLoadsOlderAtTheBottom()
        {
            StartLoggedIn();
            // Sixty entries, keys 0 to 59, with 59 as the current id.
            for (int i = 0; i < 60; i++)
                Properties["User0geofencingLog" + i] = "line " + i;
            Properties["User0currentGeofencingLogID"] = "59";
            OpenAfterSettings(9);
            string log = Phone.Find<Xamarin.Forms.Label>("GeofencingLog").Text;
            // Page 9 shows newest first and at first reaches entry 9 but not 8; scrolling
            // LogScreen loads the rest, ending with 1 then 0.
            Assert.True(log.IndexOf("line 59") < log.IndexOf("line 58"));
            Assert.Contains("line 9\n", log);
            Assert.DoesNotContain("line 8\n", log);
            Phone.Scroll("LogScreen");
            log = Phone.Find<Xamarin.Forms.Label>("GeofencingLog").Text;
            Assert.EndsWith("line 1\nline 0\n", log);
        }
    }
}
